using strange.extensions.signal.impl;

/// <summary>
/// Debug buttons of the sprite scene ("hidemesh", "drawarea", "drawarea_random").
/// </summary>
public static class DebugSignals
{
    public static Signal<string> ButtonSingal = new Signal<string>();
}
