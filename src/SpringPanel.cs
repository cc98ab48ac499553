/*
 * Eases a GameObject's local position toward a target each frame and snaps to it once it is within
 * 0.1 units, then disables itself. Begin reuses or adds the component, resets its settings and
 * re-enables it, so a callback has to be assigned after Begin returns. While onFinished runs, the
 * static current points to the panel that finished.
 */
using UnityEngine;

[AddComponentMenu("ZenmeNia/Tools/UIHelper/Spring Panel")]
public class SpringPanel : MonoBehaviour
{
    public static SpringPanel current;
    public delegate void OnFinished();
    public SpringPanel.OnFinished onFinished;
    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    private Transform mTrans;

    void Start()
    {
        mTrans = transform;
    }

    private void Update()
    {
        AdvanceTowardsPosition();
    }

    protected virtual void AdvanceTowardsPosition()
    {
        float deltaTime = Time.deltaTime;
        bool atTarget = false;
        Vector3 before = mTrans.localPosition;
        // Covers strength times deltaTime of the remaining gap each frame, so 10 × 0.016 moves it
        // about 16% closer.
        Vector3 after = Vector3.Lerp(mTrans.localPosition, target, strength * deltaTime);
        // A squared distance of 0.01 means the panel is within 0.1 units of the target.
        if ((after - target).sqrMagnitude < 0.01f)
        {
            after = target;
            enabled = false;
            atTarget = true;
        }
        mTrans.localPosition = after;
        Vector3 force = after - before;
        if (atTarget && onFinished != null)
        {
            current = this;
            onFinished();
            current = null;
        }
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel springPanel = go.GetComponent<SpringPanel>();

        if (springPanel == null)
            springPanel = go.AddComponent<SpringPanel>();

        springPanel.target = pos;
        springPanel.strength = strength;
        // Clears any handler left by an earlier call, so it does not fire for the new target.
        springPanel.onFinished = null;
        springPanel.enabled = true;

        return springPanel;
    }
}
