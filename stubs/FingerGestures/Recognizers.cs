// Stands in for FingerGestures' recognizers, fed from the engine stand-in's finger list (EngineHost.Fingers).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the recognizers: each Update (so only while enabled) it reads the fingers that are
/// down and tracks the current touch — from the first finger down until all are up: where it
/// started, how long it has lasted, whether it ever had a second finger, and whether its finger
/// moved more than MoveTolerance pixels from the start.
/// </summary>
public abstract class GestureRecognizerTS<T> : MonoBehaviour where T : Gesture
{
    protected const float MoveTolerance = 10f;
    protected const float LongPressDuration = 0.5f;

    public event GestureEventHandler<T> OnGesture;

    protected readonly List<Vector2> m_Prev = new List<Vector2>();
    protected Vector2 m_Start;
    protected float m_Held;
    protected bool m_Single;
    protected bool m_Moved;

    protected virtual void Update()
    {
        List<Vector2> fingers = EngineHost.Fingers;
        if (m_Prev.Count == 0 && fingers.Count > 0)
        {
            m_Start = fingers[0];
            m_Held = 0f;
            m_Single = true;
            m_Moved = false;
        }
        else
        {
            m_Held += Time.deltaTime;
        }
        m_Single &= fingers.Count < 2;
        m_Moved |= fingers.Count == 1 && (fingers[0] - m_Start).magnitude > MoveTolerance;
        Recognize(fingers);
        m_Prev.Clear();
        m_Prev.AddRange(fingers);
    }

    protected abstract void Recognize(List<Vector2> fingers);

    protected void Raise(T gesture)
    {
        gesture.StartPosition = m_Start;
        gesture.ElapsedTime = m_Held;
        OnGesture?.Invoke(gesture);
    }
}

/// <summary>One finger down and up again within LongPressDuration, moving at most
/// MoveTolerance; fires on the frame the finger is lifted, at its last position.</summary>
public class TapRecognizer : GestureRecognizerTS<TapGesture>
{
    protected override void Recognize(List<Vector2> fingers)
    {
        if (fingers.Count == 0 && m_Prev.Count == 1 && m_Single && !m_Moved && m_Held <= LongPressDuration)
        {
            Raise(new TapGesture { Position = m_Prev[0] });
        }
    }
}

/// <summary>One finger held for LongPressDuration without moving beyond MoveTolerance; fires
/// once per touch. Moving the finger afterwards is seen by the DragRecognizer.</summary>
public class LongPressRecognizer : GestureRecognizerTS<LongPressGesture>
{
    private bool m_Fired;

    protected override void Recognize(List<Vector2> fingers)
    {
        if (m_Prev.Count == 0)
        {
            m_Fired = false;
        }
        if (fingers.Count == 1 && m_Single && !m_Moved && !m_Fired && m_Held >= LongPressDuration)
        {
            m_Fired = true;
            Raise(new LongPressGesture { Position = fingers[0] });
        }
    }
}

/// <summary>One finger (never two in this touch) moved beyond MoveTolerance: Started there,
/// Updated on each frame it moves, Ended when it is lifted or a second finger lands.</summary>
public class DragRecognizer : GestureRecognizerTS<DragGesture>
{
    private DragGesture m_Drag;

    protected override void Recognize(List<Vector2> fingers)
    {
        if (m_Drag != null && fingers.Count != 1)
        {
            m_Drag.Phase = ContinuousGesturePhase.Ended;
            m_Drag.DeltaMove = Vector2.zero;
            Raise(m_Drag);
            m_Drag = null;
        }
        else if (m_Drag == null && fingers.Count == 1 && m_Single && m_Moved)
        {
            m_Drag = new DragGesture { Phase = ContinuousGesturePhase.Started, Position = fingers[0], DeltaMove = fingers[0] - m_Start };
            Raise(m_Drag);
        }
        else if (m_Drag != null && fingers[0] != m_Drag.Position)
        {
            m_Drag.Phase = ContinuousGesturePhase.Updated;
            m_Drag.DeltaMove = fingers[0] - m_Drag.Position;
            m_Drag.Position = fingers[0];
            Raise(m_Drag);
        }
    }
}

/// <summary>Two fingers whose gap changed by more than MoveTolerance since the second one
/// landed: Started, then Updated on each frame the gap changes, Ended when the count is no
/// longer two.</summary>
public class PinchRecognizer : GestureRecognizerTS<PinchGesture>
{
    private PinchGesture m_Pinch;
    private float m_StartGap;

    protected override void Recognize(List<Vector2> fingers)
    {
        if (fingers.Count != 2)
        {
            if (m_Pinch != null)
            {
                m_Pinch.Phase = ContinuousGesturePhase.Ended;
                m_Pinch.Delta = 0f;
                Raise(m_Pinch);
                m_Pinch = null;
            }
            return;
        }
        float gap = Vector2.Distance(fingers[0], fingers[1]);
        if (m_Prev.Count != 2)
        {
            m_StartGap = gap;
            return;
        }
        if (m_Pinch == null)
        {
            if (Mathf.Abs(gap - m_StartGap) <= MoveTolerance)
            {
                return;
            }
            m_Pinch = new PinchGesture { Phase = ContinuousGesturePhase.Started, Gap = m_StartGap };
        }
        else if (gap == m_Pinch.Gap)
        {
            return;
        }
        else
        {
            m_Pinch.Phase = ContinuousGesturePhase.Updated;
        }
        m_Pinch.Delta = gap - m_Pinch.Gap;
        m_Pinch.Gap = gap;
        m_Pinch.Position = (fingers[0] + fingers[1]) * 0.5f;
        Raise(m_Pinch);
    }
}

/// <summary>Raises OnFingerUp for each finger lifted since the previous frame, at its last
/// position (the host's list drops lifted fingers from its end).</summary>
public class FingerUpDetector : MonoBehaviour
{
    public event Action<FingerUpEvent> OnFingerUp;

    private readonly List<Vector2> m_Prev = new List<Vector2>();

    private void Update()
    {
        List<Vector2> fingers = EngineHost.Fingers;
        for (int i = fingers.Count; i < m_Prev.Count; i++)
        {
            OnFingerUp?.Invoke(new FingerUpEvent { Position = m_Prev[i] });
        }
        m_Prev.Clear();
        m_Prev.AddRange(fingers);
    }
}
