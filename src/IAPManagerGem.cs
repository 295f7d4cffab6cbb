/*
 * Sells gem bundles and coin-and-gem packs through Unity IAP and grants their rewards. OnEnable
 * clears the shared store controller and calls InitializePurchasing, which registers each product
 * ID and hands this component to UnityPurchasing.Initialize as its listener. OnInitialized then
 * keeps the controller and extension provider and replaces the cached prices that Start showed
 * with live localized ones. A button press reaches buyIAPs, which maps the clicked object's name
 * to a product ID and starts the purchase. The store later answers through ProcessPurchase, which
 * routes the ID to addCoinGem for the reward, or through OnPurchaseFailed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Implements IStoreListener so the purchasing system can report initialization and purchase
/// outcomes back to this object.
/// </summary>
public class IAPManagerGem : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Awake overwrites this on every instance, so with several live copies only the last one
    /// awakened is reachable here.
    /// </summary>
    public static IAPManagerGem instance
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
    /// <summary>
    /// The subscription ID is the general identifier that InitializePurchasing maps the
    /// store-specific subscription names onto.
    /// </summary>
    public static string kProductIDSubscription = "subscription";

    /// <summary>
    /// Both stores map to the same store-specific name for the subscription.
    /// </summary>
    private static string kProductNameAppleSubscription = "com.cook.cookinggamesmarch2";
    private static string kProductNameGooglePlaySubscription = "com.cook.cookinggamesmarch2";


    /// <summary>
    /// Static, so the controller and provider are shared by every instance of this class;
    /// IsInitialized treats both being set as the ready state.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.


    #region #Prices

    /// <summary>
    /// Start and OnInitialized both write indexes 0 to 5, so each array needs at least six Text
    /// entries assigned in the Inspector.
    /// </summary>
    public Text[] arrayCurrencyText;
    public Text[] arrayPriceText;
    private string[] arrayCurrency;

    #endregion


    /// <summary>
    /// Ends up holding the ISO currency code of the last available product seen in OnInitialized.
    /// </summary>
    private string _Currency;

    /// <summary>
    /// Fills the labels from GameSetting's cached values so prices show before the store reports;
    /// OnInitialized overwrites them later. Label 3 takes cached entry 6, and labels 4 and 5 both
    /// take entry 7.
    /// </summary>
    void Start()
    {
        for(int i = 0; i < 6; i++)
        {
            arrayCurrencyText[i].text = GameSetting.IAP_Currency;
        }
        arrayPriceText[0].text = GameSetting.localPriceArray[0];//yellow bag
        arrayPriceText[1].text = GameSetting.localPriceArray[1];//Green bag
        arrayPriceText[2].text = GameSetting.localPriceArray[2];//Red bag
        arrayPriceText[3].text = GameSetting.localPriceArray[6];//junior pack
        arrayPriceText[4].text = GameSetting.localPriceArray[7];//master pack
        arrayPriceText[5].text = GameSetting.localPriceArray[7];//soulspack
    }

    /// <summary>
    /// Clearing the static controller makes IsInitialized false, so every enable runs store
    /// initialization again instead of reusing the earlier session.
    /// </summary>
    void OnEnable()
    {
        m_StoreController = null;
        InitializePurchasing();
    }

    /// <summary>
    /// Collects localized prices in the order the store lists its available products; OnInitialized
    /// reads positions 0 to 5 from it.
    /// </summary>
    private List<string> localPriceArray = new List<string>();

    ///////////////////////////////////////////////////////////////////////

    public void InitializePurchasing()
    {
        // Returns early only when a controller from an earlier OnInitialized is still held, which
        // OnEnable prevents by nulling it first.
        if (IsInitialized())
        { return; }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier, associating the general identifier
        // with its store-specific identifiers.

        builder.AddProduct("com.cook.cookinggamesmarch2.5gems", ProductType.Consumable);
        // These IDs must match the strings in buyIAPs, ProcessPurchase and addCoinGem exactly,
        // because the lookups and comparisons are ordinal.
        builder.AddProduct("com.cook.cookinggamesmarch2.45gems", ProductType.Consumable);
        builder.AddProduct("com.cook.cookinggamesmarch2.100gems", ProductType.Consumable);

        builder.AddProduct("com.cook.cookinggamesmarch2.kitchenpack", ProductType.Consumable);
        builder.AddProduct("com.cook.cookinggamesmarch2.restaurantpack", ProductType.Consumable);
        builder.AddProduct("com.cook.cookinggamesmarch2.megachefpack", ProductType.Consumable);
        // The beginner pack is registered as non-consumable, unlike the other packs.
        builder.AddProduct("com.cook.cookinggamesmarch2.beginnerpack", ProductType.NonConsumable);

        // Registers the subscription under its general ID, with one store-specific name for each
        // store.
        builder.AddProduct(kProductIDSubscription, ProductType.Subscription, new IDs()
            { {kProductNameAppleSubscription, AppleAppStore.Name},
                {kProductNameGooglePlaySubscription, GooglePlay.Name},
            });


        // Initialization is asynchronous and finishes later through OnInitialized or
        // OnInitializeFailed; buy calls made before then only log a failure in BuyProductID.
        UnityPurchasing.Initialize(this, builder);

    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// The product is chosen from the name of the GameObject the EventSystem currently has
    /// selected, so this must run from a button click. A name with no matching case buys nothing,
    /// although the click sound has already played.
    /// </summary>
    public void buyIAPs(string name)
    {
        SoundManager.instance.SoundButtonClick();
        // For example, a button named "30Gems" buys the 45-gem product, and "juniorpack" buys the
        // kitchen pack.
        switch (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name)
        {
            #region #IAPGems

            case "5Gems":
                BuyProductID("com.cook.cookinggamesmarch2.5gems");
                break;

            case "30Gems":
                BuyProductID("com.cook.cookinggamesmarch2.45gems");
                break;

            case "60Gems":
                BuyProductID("com.cook.cookinggamesmarch2.100gems");
                break;

            #endregion

            #region #IAPPack

            case "juniorpack":
                BuyProductID("com.cook.cookinggamesmarch2.kitchenpack");
                break;

            case "masterpack":
                BuyProductID("com.cook.cookinggamesmarch2.restaurantpack");
                break;

            case "sounspack":
                BuyProductID("com.cook.cookinggamesmarch2.megachefpack");
                break;

            case "btnBuyStarterPack":
                BuyProductID("com.cook.cookinggamesmarch2.beginnerpack");
                break;

                #endregion
        }
    }

    ///////////////////////////////////////////////////////////////////////
    public void addCoinGem(string name)
    {
        // Grants the reward for a purchased product ID through GameConstan. For example, the
        // restaurant pack adds 100000 coins and 1000 gems. An ID with no matching case grants
        // nothing but still sets the flag below.
        switch (name)
        {
            #region Gems
            case "com.cook.cookinggamesmarch2.5gems":
                GameConstan.AddGem(5);
                SoundManager.instance.Sound_BuyIAP();
                break;
            case "com.cook.cookinggamesmarch2.45gems":
                GameConstan.AddGem(45);
                SoundManager.instance.Sound_BuyIAP();
                break;
            case "com.cook.cookinggamesmarch2.100gems":
                GameConstan.AddGem(100);
                SoundManager.instance.Sound_BuyIAP();
                break;
            #endregion
            #region PackKitchenAndRestAndMegaChef
            case "com.cook.cookinggamesmarch2.kitchenpack":
                //reward 50000 coins + 500 Gems
                GameConstan.AddCoin(50000);
                GameConstan.AddGem(500);
                SoundManager.instance.Sound_BuyIAP();
                break;
            case "com.cook.cookinggamesmarch2.restaurantpack":
                //reward 100000 coins + 1000 Gems
                GameConstan.AddCoin(100000);
                GameConstan.AddGem(1000);
                SoundManager.instance.Sound_BuyIAP();
                break;
            case "com.cook.cookinggamesmarch2.megachefpack":
                //reward 200000 coins + 1000 Gems
                GameConstan.AddCoin(200000);
                GameConstan.AddGem(1000);
                SoundManager.instance.Sound_BuyIAP();
                break;
            // Besides its coins and gems, the beginner pack saves is_buy_starter_pack = 1 to
            // PlayerPrefs.
            case "com.cook.cookinggamesmarch2.beginnerpack":
                GameConstan.AddCoin(4000);
                GameConstan.AddGem(25);
                PlayerPrefs.SetInt("is_buy_starter_pack", 1);
                SoundManager.instance.Sound_BuyIAP();
                break;
                #endregion
        }
        // Runs for every ID, matched or not, and records that the player has bought something.
        PlayerPrefs.SetInt("buyAnyThing", 1);
    }

    /// <summary>
    /// Entry point for callers that already know the product ID, bypassing the button-name mapping
    /// in buyIAPs.
    /// </summary>
    public void BuyProductWithID(string id)
    {
        BuyProductID(id);
    }
    /// <summary>
    /// Does nothing but log when the store is not ready or the ID is unknown or unavailable, so a
    /// caller gets no error back in those cases.
    /// </summary>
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
                Debug.Log("Product failed");

            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            Debug.Log("Product init failed.");

        }
    }

    /// <summary>
    /// Restores only on iPhone and macOS players, through the Apple extension; the callback just
    /// logs the result, and every other platform or an uninitialized store only logs.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            // Ignore - RestorePurchases failed
            Debug.Log("RestorePurchases failed.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases starting");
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
            Debug.Log("RestorePurchases failed. Not supported on this platform. Current = " + Application.platform);
        }
    }

    //  
    // --- IStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // "Store Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;
        // Walks every product the store reports and skips unavailable ones, so positions in
        // localPriceArray shift and need not match the order in which InitializePurchasing
        // registered the products.
        m_StoreExtensionProvider = extensions;
        foreach (var product in controller.products.all)
        {
            if (product.availableToPurchase)
            {
                _Currency = product.metadata.isoCurrencyCode;
                localPriceArray.Add(product.metadata.localizedPrice.ToString());
            }
        }
        // Every currency label gets the same code, taken from the last available product.
        for (int i = 0; i < 6; i++)
        {
            arrayCurrencyText[i].text = _Currency;
        }
        // Reads six entries, so at least six products must be available to purchase for this
        // indexing to succeed.
        arrayPriceText[0].text = localPriceArray[0];
        arrayPriceText[1].text = localPriceArray[1];
        arrayPriceText[2].text = localPriceArray[2];
        arrayPriceText[3].text = localPriceArray[3];
        arrayPriceText[4].text = localPriceArray[4];
        arrayPriceText[5].text = localPriceArray[5];

    }


    /// <summary>
    /// Only logs the reason; the controller stays null, so later buy and restore calls keep
    /// reporting that the store is not initialized.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Each branch forwards exactly the ID it matched to addCoinGem, so the chain acts only as a
    /// filter; an unmatched ID is logged and gets no reward. Complete is returned in every case,
    /// which tells the store the transaction is finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A consumable product has been purchased by this user.
        if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.5gems", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
            addCoinGem("com.cook.cookinggamesmarch2.5gems");

        }

        else if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.45gems", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));

            addCoinGem("com.cook.cookinggamesmarch2.45gems");
        }

        else if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.100gems", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
            addCoinGem("com.cook.cookinggamesmarch2.100gems");
        }

        else if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.2500coins", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
            addCoinGem("com.cook.cookinggamesmarch2.2500coins");
        }

        else if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.4500coins", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
            addCoinGem("com.cook.cookinggamesmarch2.4500coins");
        }

        else if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.10000coins", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
            addCoinGem("com.cook.cookinggamesmarch2.10000coins");
        }

        else if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.kitchenpack", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
            addCoinGem("com.cook.cookinggamesmarch2.kitchenpack");
        }

        else if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.restaurantpack", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
            addCoinGem("com.cook.cookinggamesmarch2.restaurantpack");
        }

        else if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.megachefpack", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
            addCoinGem("com.cook.cookinggamesmarch2.megachefpack");
        }

        else if (String.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.beginnerpack", StringComparison.Ordinal))
        {
            Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
            addCoinGem("com.cook.cookinggamesmarch2.beginnerpack");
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

    /// <summary>
    /// Logs the store-specific ID and the failure reason and changes no state.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }

}
