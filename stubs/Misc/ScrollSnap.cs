// Stands in for the UI scroll-snap component (global namespace).
using UnityEngine;
using UnityEngine.Events;

/// <summary>onRelease carries the page the view settled on when the finger was released.</summary>
public class ScrollSnap : MonoBehaviour
{
    public UnityEvent<int> onRelease = new UnityEvent<int>();
}
