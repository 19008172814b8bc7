/*
 * Holds the persistent crystal total, the current run's count and the shop flag, loading the total
 * and the flag through Easy Save on first access. Each change to the total or the flag is saved
 * right away.
 */
using UnityEngine;

public class CurrencyContainer : MonoBehaviour
{
    [HideInInspector]
    public static CurrencyContainer instance;

    public int totalCrystalCount;
    public int runCrystalCount;
    public bool shouldShowShop;

    public static CurrencyContainer Instance {
        get {
            if (instance) { return instance; }

            instance = new GameObject("CurrencyContainer").AddComponent<CurrencyContainer>();
            // Missing keys give the defaults, so a first run starts with 0 crystals and the shop
            // hidden.
            instance.totalCrystalCount = ES3.Load<int>("Crystals", 0);
            instance.shouldShowShop = ES3.Load<bool>("ShouldShowShop", false);


            DontDestroyOnLoad(instance);
            return instance;
        }
    }

    public void AddFloorCrystals()
    {
        ES3.Save<int>("Crystals", totalCrystalCount);
    }

    public void MakePurchase(int crystalAmount) {
        // A purchase above the balance still goes through and is saved: 10 minus 15 leaves -5,
        // with only an error logged.
        totalCrystalCount -= crystalAmount;
        if (totalCrystalCount < 0) {
            Debug.LogError("Purchase made that exceeded crystal count.");
        }

        // Both players' crystal displays show the one shared total.
        GUIContainer.Instance.CrystalGUI.UpdateLeftCrystals(Instance.totalCrystalCount);
        GUIContainer.Instance.CrystalGUI.UpdateRightCrystals(Instance.totalCrystalCount);

        ES3.Save<int>("Crystals", totalCrystalCount);
    }

    public void Reset()
    {
        totalCrystalCount = 0;
        runCrystalCount = 0;
        shouldShowShop = false;

        ES3.Save<int>("Crystals", totalCrystalCount);
        ES3.Save<bool>("ShouldShowShop", shouldShowShop);
    }

    public void FirstTimeShopShown() {
        shouldShowShop = true;
        ES3.Save<bool>("ShouldShowShop", shouldShowShop);
    }
}
