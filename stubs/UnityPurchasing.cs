// Stand-in for Unity IAP (a billing service): the calls that the shops make. Products are priced from
// catalogue.txt beside the program, or from the file that the IAP_CATALOGUE setting names; every answer comes
// on a later frame, as a device's store does. Payments are declined unless a test sets approvePayments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete }

    public enum PurchaseFailureReason { PaymentDeclined }

    public enum InitializationFailureReason { NoProductsAvailable }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class IDs : IEnumerable
    {
        internal readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        /// <summary>
        /// In Unity IAP this method takes a params array of store names, so one ID can be
        /// registered for several stores at once; this stub takes a single store, and a later call
        /// for the same store replaces the earlier ID.
        /// </summary>
        public void Add(string id, string store)
        {
            byStore[store] = id;
        }

        public IEnumerator GetEnumerator()
        {
            return byStore.GetEnumerator();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The module argument is ignored here, whereas Unity's builder takes its store setup from
        /// the modules it is given.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, new IDs());
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            bool apple = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer;
            storeIDs.byStore.TryGetValue(apple ? AppleAppStore.Name : GooglePlay.Name, out string storeSpecificId);
            products.Add(new ProductDefinition { id = id, type = type, storeSpecificId = storeSpecificId ?? id });
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class ProductMetadata
    {
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public static class UnityPurchasing
    {
        // The stand-in's own: whether the store approves payments; only a test's own call sets it.
        public static bool approvePayments;
        // The non-consumables that the player owns, which an Apple restore hands back.
        internal static readonly HashSet<string> owned = new HashSet<string>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            EngineLoop.Later(() =>
            {
                var store = new Store(listener, builder.products);
                if (store.products.all.Any(p => p.availableToPurchase))
                    listener.OnInitialized(store, store);
                else
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            });
        }
    }

    class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;

        public Store(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            string file = Environment.GetEnvironmentVariable("IAP_CATALOGUE") ?? Path.Combine(AppContext.BaseDirectory, "catalogue.txt");
            Dictionary<string, string[]> catalogue = File.ReadAllLines(file)
                .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(f => f.Length == 3).ToDictionary(f => f[0]);
            products = new ProductCollection
            {
                all = definitions.Select(d => new Product
                {
                    definition = d,
                    availableToPurchase = catalogue.TryGetValue(d.id, out string[] f),
                    metadata = f == null ? new ProductMetadata()
                        : new ProductMetadata { localizedPrice = decimal.Parse(f[1], CultureInfo.InvariantCulture), isoCurrencyCode = f[2] },
                }).ToArray(),
            };
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            EngineLoop.Later(() =>
            {
                if (!UnityPurchasing.approvePayments)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                if (product.definition.type == ProductType.NonConsumable)
                    UnityPurchasing.owned.Add(product.definition.id);
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            });
        }

        public T GetExtension<T>()
        {
            return (T)(object)this;
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            EngineLoop.Later(() =>
            {
                foreach (Product p in products.all.Where(p => UnityPurchasing.owned.Contains(p.definition.id)))
                    listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
                callback(true);
            });
        }
    }
}
