/*
 * Maps each store ID to the product string it is sold under and holds shared string keys for store
 * text and popup names.
 */
using ZenmeNia;

namespace Game
{
    public class StoreConfigData : TallenorStoreConfigData
    {
        /// <summary>
        /// The base constructor runs first, then six ID-to-product pairs are registered, one per
        /// ID.
        /// </summary>
        public StoreConfigData() : base ()
        {
            AddItem( TallenorStoreID.Weekly, "com.norsano.voxelcoloring.weekly" );
			AddItem( TallenorStoreID.Monthly, "com.norsano.voxelcoloring.monthly" );
			AddItem( TallenorStoreID.Yearly, "com.norsano.voxelcoloring.yearly" );

			// These IDs each get their own product string, separate from the Weekly, Monthly and
			// Yearly ones above.
			AddItem( TallenorStoreID.WeeklyBTest, "com.norsano.voxelcoloring.weeklyb" );
			AddItem( TallenorStoreID.MonthlyBTest, "com.norsano.voxelcoloring.monthlysubscription" );
			AddItem( TallenorStoreID.SpecialOffer, "com.norsano.voxelcoloring.weekly1" );

        }
    }

    /// <summary>
    /// Every field is static and not readonly, so any code can reassign a key and every later
    /// reader sees the new value.
    /// </summary>
    public class TallenorStoreKey
    {
        public static string Store_Name_Ads_Removed = "txt_store_no_ads";
        public static string Store_Name_NoAds = "txt_store_remove_ads";
		
		public static string Store_txt_Unlocked = "txt_store_product_unlocked";

        public static string MainStorePopupPath = "Store_Main";
        public static string MiniStorePopupPath = "Store_Mini";

	    public static string SceneLockPopupPath = "Store_SceneLock";

        public static string NoInternetPopupPath = "Popup_NoInternet";
    }

}
