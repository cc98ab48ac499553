// Stands in for the Unity engine (UnityEngine.Purchasing and .Security: no store; the Apple receipt is empty, nothing is bought).
using System;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public interface IStoreConfiguration { }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        string appReceipt { get; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; }
        public ProductType type { get; }
    }

    /// <summary>A product as the store reports it: no receipt unless the store stand-in gives one.</summary>
    public class Product
    {
        public Product(ProductDefinition definition, string receipt = null) { this.definition = definition; this.receipt = receipt; }
        public Product(string id, string receipt) : this(new ProductDefinition(id, ProductType.NonConsumable), receipt) { }
        public ProductDefinition definition { get; }
        public string receipt { get; set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
        public string transactionID { get; set; }
    }

    public class ProductCollection
    {
        public ProductCollection(Product[] products) { all = products ?? new Product[0]; }
        public Product[] all { get; }
    }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => s_Instance;
    }

    public class ConfigurationBuilder
    {
        class AppleConfiguration : IAppleConfiguration
        {
            public string appReceipt => "";
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule first) => new ConfigurationBuilder();

        /// <summary>The Apple configuration has an empty app receipt (nothing paid).</summary>
        public T Configure<T>() where T : IStoreConfiguration => (T)(object)new AppleConfiguration();
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class AppleInAppPurchaseReceipt
    {
        public string productID { get; set; }
        public DateTime purchaseDate { get; set; }
        public DateTime subscriptionExpirationDate { get; set; }
    }

    public class AppleReceipt
    {
        public AppleInAppPurchaseReceipt[] inAppPurchaseReceipts = new AppleInAppPurchaseReceipt[0];
    }

    public static class AppleTangle
    {
        public static byte[] Data() => new byte[0];
    }

    /// <summary>No Apple root certificate here: every receipt validates to no purchases.</summary>
    public class AppleValidator
    {
        public AppleValidator(byte[] appleRootCertificate) { }
        public AppleReceipt Validate(byte[] receiptData) => new AppleReceipt();
    }
}
