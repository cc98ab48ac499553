// Stands in for the UI scroll-snap component (global namespace).
using UnityEngine;
using UnityEngine.Events;

/// <summary>onRelease carries the page the view settled on when the finger was released. Its pages are
/// its children; a release after a sideways move of more than a tenth of the screen width settles one
/// page on (a move to the left shows the next page), any other release stays on the page.</summary>
public class ScrollSnap : MonoBehaviour
{
    public UnityEvent<int> onRelease = new UnityEvent<int>();

    int m_Page;
    float m_StartX;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            m_StartX = Input.mousePosition.x;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            float tMove = Input.mousePosition.x - m_StartX;
            if (Mathf.Abs(tMove) > Screen.width * 0.1f)
            {
                m_Page = Mathf.Clamp(m_Page + (tMove < 0 ? 1 : -1), 0, System.Math.Max(0, transform.childCount - 1));
            }
            onRelease.Invoke(m_Page);
        }
    }
}
