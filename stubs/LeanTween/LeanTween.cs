// Stands in for LeanTween (tweens driven by a hidden runner object's Update).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
    linear,
    easeOutQuad,
    easeInQuad,
}

/// <summary>
/// The static calls start tweens; the one LeanTween component (on a hidden object kept across
/// scenes, made on first use) advances them each frame.
/// </summary>
public class LeanTween : MonoBehaviour
{
    private static LeanTween s_Runner;
    internal static readonly List<LTDescr> s_Tweens = new List<LTDescr>();

    private static LTDescr Add(GameObject target, float time, Func<LTDescr, Action<float>> start)
    {
        if (s_Runner == null)
        {
            s_Tweens.Clear();
            GameObject go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            s_Runner = go.AddComponent<LeanTween>();
        }
        LTDescr d = new LTDescr(target, time, start);
        s_Tweens.Add(d);
        return d;
    }

    private void Update()
    {
        foreach (LTDescr d in s_Tweens.ToArray())
        {
            if (s_Tweens.Contains(d) && d.Step())
            {
                s_Tweens.Remove(d);
            }
        }
    }

    private void OnDestroy()
    {
        if (s_Runner == this)
        {
            s_Tweens.Clear();
        }
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return delayedCall(null, delayTime, callback);
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        return Add(gameObject, delayTime, null).setOnComplete(callback);
    }

    /// <summary>Passes the eased value to setOnUpdate each frame.</summary>
    public static LTDescr value(float from, float to, float time)
    {
        return value(null, from, to, time);
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(gameObject, time, d => k => d.m_OnUpdate?.Invoke(Mathf.Lerp(from, to, k)));
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return Add(gameObject, time, d =>
        {
            Transform t = gameObject.transform;
            Vector3 from = t.position;
            return k => t.position = Vector3.Lerp(from, to, k);
        });
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return MoveLocal(gameObject, false, to, time);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return MoveLocal(gameObject, true, to, time);
    }

    /// <summary>Moves the local x (or y) only; the other components stay as they are.</summary>
    private static LTDescr MoveLocal(GameObject gameObject, bool y, float to, float time)
    {
        return Add(gameObject, time, d =>
        {
            Transform t = gameObject.transform;
            float from = y ? t.localPosition.y : t.localPosition.x;
            return k =>
            {
                Vector3 p = t.localPosition;
                float v = Mathf.Lerp(from, to, k);
                t.localPosition = y ? new Vector3(p.x, v, p.z) : new Vector3(v, p.y, p.z);
            };
        });
    }

    /// <summary>Tweens the colour of the object's UI graphic, if any, from its current colour
    /// (white without one), and passes each colour to setOnUpdateColor.</summary>
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        return Add(gameObject, time, d =>
        {
            Graphic graphic = gameObject.GetComponent<Graphic>();
            Color from = graphic != null ? graphic.color : Color.white;
            return k =>
            {
                Color c = Color.Lerp(from, to, k);
                if (graphic != null)
                {
                    graphic.color = c;
                }
                d.m_OnUpdateColor?.Invoke(c);
            };
        });
    }

    public static void cancel(GameObject gameObject)
    {
        s_Tweens.RemoveAll(d => d.m_Target == gameObject);
    }

    public static void cancel(int uniqueId)
    {
        s_Tweens.RemoveAll(d => d.id == uniqueId);
    }
}

/// <summary>One running tween; the set… calls configure it and return it for chaining.</summary>
public class LTDescr
{
    private static int s_NextId;

    public Action onComplete;

    internal readonly GameObject m_Target;
    internal Action<float> m_OnUpdate;
    internal Action<Color> m_OnUpdateColor;
    private readonly bool m_HasTarget;
    private readonly float m_Time;
    private readonly Func<LTDescr, Action<float>> m_Start;
    private Action<float> m_Apply;
    private float m_Passed;
    private bool m_Started;
    private LeanTweenType m_Ease = LeanTweenType.linear;
    private bool m_IgnoreTimeScale;

    internal LTDescr(GameObject target, float time, Func<LTDescr, Action<float>> start)
    {
        id = ++s_NextId;
        m_Target = target;
        m_HasTarget = target != null;
        m_Time = time;
        m_Start = start;
    }

    public int id { get; private set; }

    public LTDescr setEase(LeanTweenType easeType)
    {
        m_Ease = easeType;
        return this;
    }

    public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
    {
        m_IgnoreTimeScale = useUnScaledTime;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        m_OnUpdate = onUpdate;
        return this;
    }

    public LTDescr setOnUpdateColor(Action<Color> onUpdate)
    {
        m_OnUpdateColor = onUpdate;
        return this;
    }

    /// <summary>Advances one frame; true when the tween is over (finished, or its object was
    /// destroyed, which drops it without onComplete).</summary>
    internal bool Step()
    {
        if (m_HasTarget && m_Target == null)
        {
            return true;
        }
        if (!m_Started)
        {
            m_Started = true;
            m_Apply = m_Start?.Invoke(this);
        }
        m_Passed += m_IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float k = m_Time > 0f ? Mathf.Clamp01(m_Passed / m_Time) : 1f;
        switch (m_Ease)
        {
            case LeanTweenType.easeOutQuad: m_Apply?.Invoke(1f - (1f - k) * (1f - k)); break;
            case LeanTweenType.easeInQuad: m_Apply?.Invoke(k * k); break;
            default: m_Apply?.Invoke(k); break;
        }
        if (k < 1f)
        {
            return false;
        }
        // Dropped before the callback, so a callback that throws is not called again next frame.
        LeanTween.s_Tweens.Remove(this);
        onComplete?.Invoke();
        return true;
    }
}
