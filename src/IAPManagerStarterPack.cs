using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Sells only the starter pack. It is a separate store listener, and its static controller fields
/// belong to this class, not to IAPManagerGem.
/// </summary>
public class IAPManagerStarterPack : MonoBehaviour, IStoreListener
{
    public static IAPManagerStarterPack instance
    {
        get;
        set;
    }

    void Awake()
    {
        instance = this;
    }

    public static string kProductIDConsumable = "consumable";
    public static string kProductIDNonConsumable = "nonconsumable";
    public static string kProductIDSubscription = "subscription";

    private static string kProductNameAppleSubscription = "com.cook.cookinggamesmarch2";
    private static string kProductNameGooglePlaySubscription = "com.cook.cookinggamesmarch2";

    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    public Text startPackPrice;

    void Start()
    {
        if (startPackPrice)
        {
            // Reads index 9, so GameSetting.localPriceArray needs at least ten entries.
            // OnInitialized replaces this text with the store price.
            startPackPrice.text = GameSetting.IAP_Currency + " " + GameSetting.localPriceArray[9];
        }
    }

    void OnEnable()
    {
        // Clearing the controller forces a new initialization every time this object is enabled.
        m_StoreController = null;
        InitializePurchasing();
    }

    ///////////////////////////////////////////////////////////////////////

    public void InitializePurchasing()
    {
        // Skips the setup when a controller and extension provider already exist.
        if (IsInitialized())
        { return; }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier, associating the general identifier
        // with its store-specific identifiers.
        builder.AddProduct("com.cook.cookinggamesmarch2.beginnerpack", ProductType.NonConsumable);

        builder.AddProduct(kProductIDSubscription, ProductType.Subscription, new IDs()
        { {kProductNameAppleSubscription, AppleAppStore.Name},
            {kProductNameGooglePlaySubscription, GooglePlay.Name},
        });


        UnityPurchasing.Initialize(this, builder);

    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void buyIAPs()
    {
        BuyProductID("com.cook.cookinggamesmarch2.beginnerpack");
    }

    public void addCoinGem()
    {
        GameConstan.AddCoin(4000);
        GameConstan.AddGem(25);
        // IAPManagerGem sets the same key, so the starter pack counts as bought whichever manager
        // processed it.
        PlayerPrefs.SetInt("is_buy_starter_pack", 1);
        // Destroy takes effect at the end of the frame, so the sound call below still runs. The
        // static instance keeps pointing at the destroyed object.
        Destroy(gameObject);
        SoundManager.instance.Sound_BuyIAP();

    }

    public void BuyProductWithID(string id)
    {
        BuyProductID(id);
    }
    void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product id : '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            Debug.Log("BuyProductID FAIL. Not initialized.");

        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            // Ignore - RestorePurchases failed
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((result) => {

                // "If no further messages, no purchases are available to restore." - from Apple Dev FAQ Section 2.4
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });

        }
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    //  
    // --- IStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // "Store Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        foreach (var product in controller.products.all)
        {
            if (product.availableToPurchase)
            {

                // The label is rewritten for every available product, so it ends with the price of
                // the last available product in the list.
                if (startPackPrice)
                {
                    startPackPrice.text = product.metadata.isoCurrencyCode + " " + product.metadata.localizedPrice.ToString();
                }
            }
        }
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Only the beginnerpack id grants a reward. Every path returns Complete, so the store will not
    /// report the purchase again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // The starter pack has been purchased by this user.
        if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.beginnerpack", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
            addCoinGem();
        }

        // Or ... an unknown product has been purchased by this user.
        else
        {
            Debug.Log("Error no product !");
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. 
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }

}
