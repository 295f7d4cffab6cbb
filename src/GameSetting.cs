using UnityEngine;

public static class GameSetting
{
    // The store's currency and list prices, shown until the store answers: 0-2 gem bags, 3-5 coin bags,
    // 6-8 kitchen, restaurant and mega chef packs, 9 starter pack, 10 life upgrade.
    public static string IAP_Currency = "USD";
    public static string[] localPriceArray = { "0.99", "4.99", "9.99", "0.99", "1.99", "3.99", "9.99", "19.99", "39.99", "2.99", "1.99" };

    public static int Num_Levels = 1;

    public static int Round_Pan_Num;
    public static int Dish_Bugger_Num;
    public static int Square_Pan_Num;
    public static int Dish_Hotdog_Num;

    public static void showNoInternetPopup()
    {
        Object.Instantiate(Resources.Load("NoInternetPopup"));
        Debug.Log("No internet connection");
    }
}
