using strange.extensions.signal.impl;
using UnityEngine;

namespace ZenmeNia
{
    /// <summary>
    /// Signals that are reached statically rather than injected.
    /// </summary>
    public static class TallenorSignals
    {
        /// <summary>
        /// The number of buckets (or the subscription behind them) changed.
        /// </summary>
        public static Signal BucketUpdateSingal = new Signal();

        /// <summary>
        /// A rewarded video was used, so every RV icon refreshes.
        /// </summary>
        public static Signal refreshButtonRvSignal = new Signal();

        public static Signal<PalettePixelButtonData> OnSelectColor = new Signal<PalettePixelButtonData>();
    }

    /// <summary>
    /// false when a painting scene starts loading its picture, true once it is ready.
    /// </summary>
    public class TallenorSceneInitFinishSignal : Signal<bool> { }

    /// <summary>
    /// Closes the popup on top (TallenorMainController listens).
    /// </summary>
    public class TallenorRemovePopupSignal : Signal { }

    /// <summary>
    /// Something was bought, so lock states must be read again (TallenorStoreControl sends it).
    /// </summary>
    public class TallenorStoreUpdateStateSignal : Signal { }

    public class TallenorUIButtonClickSignal : Signal<TallenorUINormalButton> { }

    /// <summary>
    /// The finger gestures, sent by TallenorMainController while finger input is enabled.
    /// </summary>
    public class TapGestureSignal : Signal<TapGesture> { }

    public class PinchGestureSignal : Signal<PinchGesture> { }

    public class DragGestureSignal : Signal<DragGesture> { }

    public class UpEventSignal : Signal<FingerUpEvent> { }
}
