using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

/// <summary>
/// Listener for the life upgrade and the beginner pack. Its static controller and extension
/// provider are separate from those in IAPManager, so each class keeps its own store connection.
/// </summary>
public class IAPManagerBuyLife : MonoBehaviour, IStoreListener{
	
	private static IStoreController m_StoreController;          // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	public static string kProductIDConsumable = "consumable";       
	public static string kProductIDNonConsumable = "nonconsumable";
	public static string kProductIDSubscription = "subscription";
	
	// Apple App Store-specific product identifier for the subscription product.
	private static string kProductNameAppleSubscription =  "com.cook.cookinggamesmarch2";
	
	// Google Play Store-specific product identifier subscription product.
	private static string kProductNameGooglePlaySubscription =  "com.cook.cookinggamesmarch2";

	string _Currency;

	List<string> localPriceArray = new List<string>();

	public Text lifePrice;
	public Text lifeCurrency;
	public Text numberLife;
	public GameObject buttonBuy;
	public Text startPackPrice;

	/// <summary>
	/// Set in Awake; the last instance to wake is the one referenced.
	/// </summary>
	public static IAPManagerBuyLife instance { get; set;}

	void Awake(){
		instance = this;
	}

	// Use this for initialization
	void Start () {		

		// The cached life price and currency are shown only when online, while the starter-pack
		// label is filled either way. GameSetting.localPriceArray must have entries at indexes 9
		// and 10.
		if (SkeletonIRVExample.HasInternet ()) {

				
				if(lifeCurrency) { 
					lifeCurrency.text = GameSetting.IAP_Currency; 
				}

				if(lifePrice) { 
					lifePrice.text = GameSetting.localPriceArray[10]; 
				}
		}

		if (startPackPrice) {
			startPackPrice.text = GameSetting.IAP_Currency + " " + GameSetting.localPriceArray[9]; 
		}
		
	}

	/// <summary>
	/// Clearing the controller forces a full re-initialization on every enable.
	/// </summary>
	void OnEnable(){
		m_StoreController = null;
		InitializePurchasing();
	}
	
	public void InitializePurchasing() 
	{	
		// If we have already connected to Purchasing ...
		if (IsInitialized())
		{	
			// ... we are done here.
			return;
		}
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		// Both products are non-consumable. The beginner pack is also registered by IAPManager
		// under the same ID.
		builder.AddProduct("com.cook.cookinggamesmarch2.upgradelifes", ProductType.NonConsumable);
		builder.AddProduct("com.cook.cookinggamesmarch2.beginnerpack", ProductType.NonConsumable);

		builder.AddProduct(kProductIDSubscription, ProductType.Subscription, new IDs(){
			{ kProductNameAppleSubscription, AppleAppStore.Name },
			{ kProductNameGooglePlaySubscription, GooglePlay.Name },
		});
		
		UnityPurchasing.Initialize(this, builder);

		
	}
	
	
	private bool IsInitialized(){
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	/// <summary>
	/// The argument is ignored. When offline, the popup is shown and the method returns before any
	/// store call. Otherwise the selected button's name, "ButtonBuy" or "btnBuyStarterPack", picks
	/// the product.
	/// </summary>
	public void buyIAPs(string name){
		SoundManager.instance.SoundButtonClick ();

		if (!SkeletonIRVExample.HasInternet ()) {
			GameSetting.showNoInternetPopup();
			return;
		}

		switch (EventSystem.current.currentSelectedGameObject.name) {
		
		case "ButtonBuy":				
			
			BuyProductID("com.cook.cookinggamesmarch2.upgradelifes");
			
			break;

		case "btnBuyStarterPack":			
			
			BuyProductID("com.cook.cookinggamesmarch2.beginnerpack");

			break;
		}

	}

	/// <summary>
	/// Unlike in IAPManager, the beginner pack key here is its product ID.
	/// </summary>
	public void addCoinGem(string name)
	{
		switch (name) {
		
		case "com.cook.cookinggamesmarch2.upgradelifes":	

			if(numberLife)
				numberLife.text = "5";

			// buttonBuy has no null check, so it must be assigned wherever this product can be
			// bought.
			buttonBuy.SetActive(false);

			PlayerPrefs.SetInt ("is_buy_life", 1);
			
			SoundManager.instance.Sound_BuyIAP();

		
			PlayerPrefs.SetInt("BoostShopHeart", 1);
					
			// Five hearts are added, matching the "5" written to numberLife above.
			GameConstan.AddHeart(5);
						
			// Refreshes the heart display only when a map top bar exists in the scene.
			if (TopBarMap.instance) {

				TopBarMap.instance.updateHeart ();
			}
			break;
		case "com.cook.cookinggamesmarch2.beginnerpack":	
			
			GameConstan.AddCoin(4000);
			GameConstan.AddGem(25);
			PlayerPrefs.SetInt("is_buy_starter_pack", 1);
			SoundManager.instance.Sound_BuyIAP();
			
			// Destroy takes effect at the end of the frame, so the rest of this case still runs.
			// This object is removed only when it owns a starter-pack price label.
			if(startPackPrice)
				Destroy(this.gameObject);
			
			// Continues whichever end-of-level panel is active: the win panel reruns GameWin and
			// the lose panel returns to the map. When GameManage is absent, neither runs.
			if(GameManage.instance && GameManage.instance._gameWin.activeInHierarchy){
				
				GameManage.instance.GameWin();
				
			}else if( GameManage.instance && GameManage.instance._gameLose.activeInHierarchy){
				
				GameLost.intance.BackMap();
				
			}			
			
			break;
		}
	}


	public void BuyProductWithID(string id){
		BuyProductID (id);
	}
	void BuyProductID(string productId)
	{
		// If Purchasing has been initialized ...
		if (IsInitialized())
		{
			// ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
			Product product = m_StoreController.products.WithID(productId);
			
			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product id : '{0}'", product.definition.id));
				// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
				m_StoreController.InitiatePurchase(product);
			}
			// Otherwise ...
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		// Otherwise ...
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}
	
	
	
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
		
		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer || 
		    Application.platform == RuntimePlatform.OSXPlayer)
		{
			// ... begin restoring purchases
			Debug.Log("RestorePurchases started ...");
			
			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		// Otherwise ...
		else
		{
			// We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}
	
	
	//  
	// --- IStoreListener
	//
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;

		// Index 0 is taken as the life upgrade price and index 1 as the beginner pack price, in
		// registration order. If either is not available to purchase, the next one moves down an
		// index, and with no products available indexing throws.
		foreach (var item in controller.products.all) {
			if(item.availableToPurchase){
				_Currency = item.metadata.isoCurrencyCode;
				localPriceArray.Add(item.metadata.localizedPrice.ToString());
				}
		}


		if (lifeCurrency) { 
			lifeCurrency.text = _Currency; 
		}
		
		if (lifePrice) { 
			lifePrice.text = localPriceArray[0]; 
		}
		
		if (startPackPrice) { 
			startPackPrice.text = _Currency + " " + localPriceArray[1]; 
		}

	}
	
	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}
	
	
	/// <summary>
	/// Always returns Complete, so Unity IAP closes the transaction even for an unknown ID, which
	/// is only logged.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		
		if (string.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.upgradelifes", System.StringComparison.Ordinal))
		{
			Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
			addCoinGem("com.cook.cookinggamesmarch2.upgradelifes");
		} 
		else if (string.Equals(args.purchasedProduct.definition.id, "com.cook.cookinggamesmarch2.beginnerpack", System.StringComparison.Ordinal))
		{
			Debug.Log(string.Format("Success Purchase: Product: '{0}'", args.purchasedProduct.definition.id));
			addCoinGem("com.cook.cookinggamesmarch2.beginnerpack");
		}
		else
		{

			Debug.Log(args.purchasedProduct.definition.id);
			Debug.Log("Error no product !");
		}
		
		return PurchaseProcessingResult.Complete;
	}
	
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user.
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
		                        product.definition.storeSpecificId, failureReason));
	}

}
