using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test opens its screen through the example's scene code on a clean engine, and reads what it logs.
public class GameTests
{
    /// <summary>
    /// Receives everything written to Console, so tests can assert on sound cues, failure reasons
    /// and posted scores by searching its text.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    /// <summary>
    /// xUnit builds a new instance for each test, so this setup runs before every test; the
    /// internet is reachable by default and only the no-internet test turns it off.
    /// </summary>
    public GameTests()
    {
        EngineLoop.Reset();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Console.SetOut(log);
    }

    static int Coins => PlayerPrefs.GetInt("Coin");
    static int Gems => PlayerPrefs.GetInt("Gem");

    /// <summary>
    /// Running the loop for 1 lets the store's deferred initialization reach the screen, so prices
    /// and listeners are in place when the test reads them.
    /// </summary>
    static T Open<T>(string screen, params string[] args) where T : MonoBehaviour
    {
        var opened = (T)Scene.Open(screen, args);
        EngineLoop.Run(1);
        return opened;
    }

    /// <summary>
    /// Each tap gets its own loop run because a purchase's result is delivered on a later frame;
    /// tapping twice without running would overlap the callbacks.
    /// </summary>
    static void Tap(MonoBehaviour screen, params string[] taps)
    {
        foreach (string tap in taps)
        {
            Scene.Tap(screen, tap);
            EngineLoop.Run(1);
        }
    }

    [Fact]
    public void CoinShopShowsCachedThenStorePricesAndSellsEachProduct()
    {
        var shop = (IAPManager)Scene.Open("coins");
        // A run of 0.1 is too short for the store to answer, so the shop still shows its cached
        // USD prices; the next run of 1 brings the catalogue's EUR prices.
        EngineLoop.Run(0.1f);
        Assert.Equal("USD", shop.arrayCurrencyText[0].text);
        Assert.Equal(GameSetting.localPriceArray[3], shop.arrayPriceText[0].text);
        EngineLoop.Run(1);
        Assert.Equal("EUR", shop.arrayCurrencyText[5].text);
        Assert.Equal("1.19 2.29 4.49 10.99 21.99 43.99", string.Join(" ", shop.arrayPriceText.Select(t => t.text)));
        UnityPurchasing.approvePayments = true;
        Tap(shop, "500Coins", "3000Coins", "6000Coins", "juniorpack", "masterpack", "sounspack", "btnBuyStarterPack");
        // Seven purchases: three coin packs (2500 + 4500 + 10000), three bundle packs (50000 +
        // 100000 + 200000) and the starter pack (4000) give 371000 coins; gems come only from the
        // packs, 500 + 1000 + 1000 + 25 = 2525.
        Assert.Equal(2500 + 4500 + 10000 + 50000 + 100000 + 200000 + 4000, Coins);
        Assert.Equal(500 + 1000 + 1000 + 25, Gems);
        Assert.Equal(1, PlayerPrefs.GetInt("is_buy_starter_pack"));
        Assert.Equal(1, PlayerPrefs.GetInt("buyAnyThing"));
        Assert.Contains("[sound] buy-iap", log.ToString());
    }

    [Fact]
    public void GemShopShowsStorePricesAndSellsEachProductWithTheStarterPack()
    {
        var shop = Open<IAPManagerGem>("gems");
        Assert.Equal("1.09 5.49 10.99 10.99 21.99 43.99", string.Join(" ", shop.arrayPriceText.Select(t => t.text)));
        UnityPurchasing.approvePayments = true;
        Tap(shop, "5Gems", "30Gems", "60Gems", "juniorpack", "masterpack", "sounspack", "btnBuyStarterPack");
        // The gem shop's three gem packs add 5 + 45 + 100 on top of the 2525 from the packs, 2675
        // in all; the packs alone give 354000 coins.
        Assert.Equal(5 + 45 + 100 + 500 + 1000 + 1000 + 25, Gems);
        Assert.Equal(50000 + 100000 + 200000 + 4000, Coins);
        Assert.Equal(1, PlayerPrefs.GetInt("is_buy_starter_pack"));
    }

    [Fact]
    public void DeclinedPaymentGrantsNothing()
    {
        var shop = Open<IAPManagerGem>("gems");
        Tap(shop, "60Gems");
        Assert.Contains("PurchaseFailureReason: PaymentDeclined", log.ToString());
        Assert.Equal(0, Gems);
        Assert.False(PlayerPrefs.HasKey("buyAnyThing"));
    }

    [Fact]
    public void LifeShopSellsTheLifeUpgrade()
    {
        var shop = Open<IAPManagerBuyLife>("life");
        Assert.Equal("2.29", shop.lifePrice.text);
        Assert.Equal("EUR 3.29", shop.startPackPrice.text);
        UnityPurchasing.approvePayments = true;
        Tap(shop, "ButtonBuy");
        Assert.Equal("5", shop.numberLife.text);
        Assert.False(shop.buttonBuy.activeSelf);
        Assert.Equal(5, PlayerPrefs.GetInt("Heart"));
        Assert.Equal("5", TopBarMap.instance.txtHeart.text);
        Assert.Equal(1, PlayerPrefs.GetInt("is_buy_life"));
        Assert.Equal(1, PlayerPrefs.GetInt("BoostShopHeart"));
    }

    [Fact]
    public void LifeShopWithoutInternetShowsThePopupAndSellsNothing()
    {
        // With no reachability the buy tap is expected to show the popup before any purchase
        // starts, so hearts stay 0 and the button stays active.
        Application.internetReachability = NetworkReachability.NotReachable;
        var shop = Open<IAPManagerBuyLife>("life");
        UnityPurchasing.approvePayments = true;
        Tap(shop, "ButtonBuy");
        Assert.Contains(EngineLoop.roots, o => o.name == "NoInternetPopup(Clone)");
        Assert.Equal(0, PlayerPrefs.GetInt("Heart"));
        Assert.True(shop.buttonBuy.activeSelf);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void StarterPackFromTheLifePanelRemovesItAndCarriesOnTheEndScreen(bool won)
    {
        var manage = new GameObject("GameManage").AddComponent<GameManage>();
        manage._gameWin = new GameObject("GameWin");
        manage._gameLose = new GameObject("GameLose");
        manage._gameLose.AddComponent<GameLost>();
        (won ? manage._gameLose : manage._gameWin).SetActive(false);
        var shop = Open<IAPManagerBuyLife>("life");
        UnityPurchasing.approvePayments = true;
        Tap(shop, "btnBuyStarterPack");
        // Assert.False on a Unity object relies on its bool conversion, which is false once the
        // object has been destroyed.
        Assert.False(shop);
        Assert.Equal(4000, Coins);
        Assert.Equal(25, Gems);
        Assert.Equal(won, log.ToString().Contains("GameWin"));
        Assert.Equal(won ? 0 : 2, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void StarterPackOfferSellsThePackAndGoes()
    {
        var offer = Open<IAPManagerStarterPack>("starter");
        Assert.Equal("EUR 3.29", offer.startPackPrice.text);
        UnityPurchasing.approvePayments = true;
        Tap(offer, "buyIAPs");
        Assert.Equal(4000, Coins);
        Assert.Equal(25, Gems);
        Assert.Equal(1, PlayerPrefs.GetInt("is_buy_starter_pack"));
        Assert.False(offer);
    }

    [Theory]
    [InlineData(RuntimePlatform.IPhonePlayer, 8000)]
    [InlineData(RuntimePlatform.Android, 4000)]
    public void RestoreBringsBackOwnedPacksOnlyOnApplePlatforms(RuntimePlatform platform, int coins)
    {
        Application.platform = platform;
        UnityPurchasing.approvePayments = true;
        Tap(Open<IAPManagerStarterPack>("starter"), "buyIAPs");
        Tap(Open<IAPManager>("coins"), "RestorePurchases");
        Assert.Equal(coins, Coins);
        Assert.Equal(platform != RuntimePlatform.IPhonePlayer, log.ToString().Contains("Not supported on this platform"));
    }

    [Theory]
    [InlineData(7, "Pan1", 3)]
    [InlineData(31, "Pan1Up", 6)]
    public void LevelPopupOpensWithItsLevelAndPlayLoadsTheKitchen(int level, string panKey, int kitchen)
    {
        PlayerPrefs.SetInt(panKey, 4);
        var screen = Open<LevelScreen>("level", level.ToString(), "0");
        Assert.Equal("LEVEL " + level, screen.transform.FindChild("TxtLevel").GetComponent<Text>().text);
        Assert.Equal(4, GameSetting.Round_Pan_Num);
        Assert.Equal(1, GameSetting.Dish_Hotdog_Num);
        Assert.Equal(0, screen.transform.localPosition.x);
        Assert.True(screen._FBFunctions.activeSelf);
        Assert.True(screen.btnFacebook.activeSelf);
        Assert.False(screen.highScores.activeSelf);
        Assert.False(screen.buttonUpgrade.activeSelf);
        Scene.Tap(screen, "Play");
        // At 2.9 the loading overlay sits under Map and the scene is still 0; one more run of 1
        // completes the load into the kitchen.
        EngineLoop.Run(2.9f);
        Assert.Contains(EngineLoop.roots, o => o.name == "Map" && o.transform.FindChild("Loading(Clone)") != null);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        EngineLoop.Run(1);
        Assert.Equal(kitchen, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(1, PlayerPrefs.GetInt("TutorialMap1"));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void LevelPopupLightsItsStars(int stars)
    {
        var screen = Open<LevelScreen>("level", "8", stars.ToString());
        // The extra run lets the star animation finish so every star's scale has settled back to
        // 1, checked to three decimal places.
        EngineLoop.Run(1);
        Assert.Equal(stars, screen.star.Count(s => s.GetComponent<Image>().sprite.name == "star-level"));
        Assert.All(screen.star, s => Assert.Equal(1, s.transform.localScale.x, 3));
    }

    [Fact]
    public void UpgradeTutorialAtLevelFiveHoldsPlay()
    {
        var screen = Open<LevelScreen>("level", "5", "0");
        Assert.True(screen.buttonUpgrade.activeSelf);
        Assert.True(TutorialUpgrade.isTutorial);
        Tap(screen, "Play");
        EngineLoop.Run(4);
        Assert.True(screen);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void LoggedInPlayerPostsTheLevelReached()
    {
        // Both the SDK flag and the saved login preference are set, so the popup hides the
        // Facebook button, shows high scores and posts the level.
        FB.IsLoggedIn = true;
        PlayerPrefs.SetInt("isLoginFB", 1);
        var screen = Open<LevelScreen>("level", "9", "0");
        Assert.False(screen.btnFacebook.activeSelf);
        Assert.True(screen.highScores.activeSelf);
        Assert.Contains("PostScore 9: {\"success\":true}", log.ToString());
    }

    [Fact]
    public void ClosedHidesThePopupAndAfterLoadingReturnsToTheMap()
    {
        var screen = Open<LevelScreen>("level", "8", "0");
        // Closing hides the popup, disables its blue overlay and parks it at x = -1024 with unit
        // scale; afterLoading then moves to scene 2.
        Tap(screen, "Closed");
        Assert.False(screen.gameObject.activeSelf);
        Assert.False(screen.blue.enabled);
        Assert.Equal(-1024, screen.transform.localPosition.x);
        Assert.Equal(1, screen.transform.localScale.x);
        Tap(screen, "afterLoading");
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void SoundSwitchSetsTheMixerAndSurvivesSceneLoads()
    {
        var immortal = Open<Immortal>("sound");
        Tap(immortal, "MuteSound");
        // -80 is the mixer's lowest level in decibels, used for muted, and 0 the full level.
        Assert.Equal(-80, Scene.IsSound(immortal));
        Tap(immortal, "UnmuteSound");
        Assert.Equal(0, Scene.IsSound(immortal));
        // Loading another scene must keep the Immortal object alive while the SoundManager
        // instance is destroyed.
        SceneManager.LoadScene(4);
        EngineLoop.Run(1);
        Assert.True(immortal);
        Assert.False(SoundManager.instance);
    }

    [Fact]
    public void EnablingAnOrderClearsCheckCus()
    {
        var order = new GameObject("Order").AddComponent<ListOrder>();
        order.checkCus = true;
        // Deactivating and reactivating the object fires OnEnable, which is expected to reset
        // checkCus to false.
        order.gameObject.SetActive(false);
        order.gameObject.SetActive(true);
        Assert.False(order.checkCus);
    }
}
