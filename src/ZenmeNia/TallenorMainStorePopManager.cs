using Game;
using strange.extensions.signal.impl;

namespace ZenmeNia
{
    /// <summary>
    /// What the main store popup shows and how other store popups are told to close.
    /// </summary>
    public class TallenorMainStorePopManager
    {
        /// <summary>
        /// The item the next store popup offers.
        /// </summary>
        public static TallenorStoreID MiniStoreID { get; set; }

        /// <summary>
        /// Sent when the main store closed, so store popups still open close without animating.
        /// </summary>
        public static Signal closePopupDirectlySignal = new Signal();
    }
}
