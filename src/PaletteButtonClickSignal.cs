/*
 * Defines a signal that passes a clicked PaletteButton to every listener added to it.
 */
using strange.extensions.signal.impl;

public class PaletteButtonClickSignal : Signal<PaletteButton>
{
    /// <summary>
    /// Does nothing itself; dispatching and listening come from the base Signal class.
    /// </summary>
    public PaletteButtonClickSignal()
    {

    }
}
