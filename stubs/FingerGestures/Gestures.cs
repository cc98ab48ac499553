// Stands in for FingerGestures' gesture data types (global namespace).
using UnityEngine;

public enum ContinuousGesturePhase
{
    None,
    Started,
    Updated,
    Ended,
}

public delegate void GestureEventHandler<T>(T gesture) where T : Gesture;

/// <summary>Screen positions in pixels; ElapsedTime is seconds since the first finger went down.</summary>
public class Gesture
{
    public Vector2 Position { get; set; }
    public Vector2 StartPosition { get; set; }
    public float ElapsedTime { get; set; }
}

public class ContinuousGesture : Gesture
{
    public ContinuousGesturePhase Phase { get; set; }
}

public class TapGesture : Gesture
{
}

public class LongPressGesture : Gesture
{
}

/// <summary>DeltaMove: movement since the previous event of this drag.</summary>
public class DragGesture : ContinuousGesture
{
    public Vector2 DeltaMove { get; set; }
}

/// <summary>Gap: distance between the two fingers; Delta: its change since the previous event
/// (positive when they move apart). Position is the midpoint.</summary>
public class PinchGesture : ContinuousGesture
{
    public float Delta { get; set; }
    public float Gap { get; set; }
}

public class FingerUpEvent
{
    public Vector2 Position { get; set; }
}
