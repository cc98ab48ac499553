using System.Collections.Generic;
using Game;

namespace ZenmeNia
{
    /// <summary>
    /// Store IDs and their product identifiers; the game's subclass adds the items.
    /// </summary>
    public abstract class TallenorStoreConfigData
    {
        private readonly Dictionary<TallenorStoreID, string> m_ProductIds = new Dictionary<TallenorStoreID, string>();

        public TallenorStoreConfigData()
        {
        }

        protected void AddItem(TallenorStoreID storeId, string productId)
        {
            m_ProductIds[storeId] = productId;
        }

        /// <summary>
        /// The product identifier of storeId, or null when it has none.
        /// </summary>
        public string GetProductId(TallenorStoreID storeId)
        {
            string tId;
            return m_ProductIds.TryGetValue(storeId, out tId) ? tId : null;
        }
    }
}
