// The engine's part that a scene would do: builds a screen's objects inactive, fills their serialized fields,
// activates them, delivers the player's taps and prints what the screen shows.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scene
{
    public static MonoBehaviour Open(string screen, params string[] args)
    {
        // The EventSystem and SoundManager are built first, so their Awake and OnEnable have set
        // EventSystem.current and SoundManager.instance before any screen object is activated; Tap
        // needs EventSystem.current.
        Build<EventSystem>("EventSystem", null, e => { });
        Build<SoundManager>("SoundManager", null, s =>
        {
            // Each clip carries only a name, which the AudioSource prints, as in "[sound]
            // button-click", when a sound method plays it.
            s.audioSource = s.gameObject.AddComponent<AudioSource>();
            s.buttonClick = new AudioClip { name = "button-click" };
            s.buyIAP = new AudioClip { name = "buy-iap" };
            s.buttonClosed = new AudioClip { name = "button-closed" };
            s.buttonPlay = new AudioClip { name = "button-play" };
        });
        switch (screen)
        {
            case "coins":
                return Build<IAPManager>("CoinShop", null, s =>
                {
                    // Labels adds six Text children, Currency0 to Currency5 and Price0 to Price5,
                    // for the screen's two arrays.
                    s.arrayCurrencyText = Labels(s, "Currency");
                    s.arrayPriceText = Labels(s, "Price");
                    // These children have no components; they exist so Tap can find them by name.
                    Buttons(s, "500Coins", "3000Coins", "6000Coins", "juniorpack", "masterpack", "sounspack", "btnBuyStarterPack");
                });
            case "gems":
                return Build<IAPManagerGem>("GemShop", null, s =>
                {
                    s.arrayCurrencyText = Labels(s, "Currency");
                    s.arrayPriceText = Labels(s, "Price");
                    Buttons(s, "5Gems", "30Gems", "60Gems", "juniorpack", "masterpack", "sounspack", "btnBuyStarterPack");
                });
            case "life":
                // TopBarMap is built before the panel, so TopBarMap.instance is already set when
                // the panel is activated.
                Build<TopBarMap>("TopBarMap", null, t => t.txtHeart = Label(t, "TxtHeart"));
                return Build<IAPManagerBuyLife>("LifePanel", null, s =>
                {
                    s.lifeCurrency = Label(s, "LifeCurrency");
                    s.lifePrice = Label(s, "LifePrice");
                    s.numberLife = Label(s, "NumberLife");
                    s.startPackPrice = Label(s, "StartPackPrice");
                    s.buttonBuy = Buttons(s, "ButtonBuy", "btnBuyStarterPack")[0];
                });
            case "starter":
                return Build<IAPManagerStarterPack>("StarterPackOffer", null, s => s.startPackPrice = Label(s, "StartPackPrice"));
            case "level":
                // int.Parse throws FormatException for a non-number, which Main turns into the
                // usage message; both values are stored before any level object is built.
                GameSetting.Num_Levels = int.Parse(args[0]);
                LevelScreen.numberStar = int.Parse(args[1]);
                Transform map = new GameObject("Map").transform;
                Build<TutorialMap>("TutorialMap", map, t => t.steps = Buttons(t, "Hint0", "Hint1", "Hint2", "Hint3", "Hint4"));
                Image blue = Buttons(map, "Blue")[0].AddComponent<Image>();
                return Build<LevelScreen>("LevelScreen", map, s =>
                {
                    s.transform.localPosition = new Vector3(-1024, 0, 0);
                    // Reflection also reaches non-public fields such as txtLevel and wave; a wrong
                    // name makes Field return null and SetValue throw NullReferenceException.
                    Fill(s, "txtLevel", Label(s, "TxtLevel"));
                    Fill(s, "wave", Buttons(s, "Wave0", "Wave1", "Wave2"));
                    s.blue = blue;
                    s.buttonUpgrade = Buttons(s, "ButtonUpgrade")[0];
                    s.lockUpgrade = Buttons(s, "LockUpgrade")[0];
                    s.star = Buttons(s, "Star0", "Star1", "Star2");
                    s.star.ToList().ForEach(star => star.AddComponent<Image>());
                    s._FBFunctions = Buttons(s, "FBFunctions")[0];
                    // The FBManager is added while LevelScreen is still inactive, and FBFunctions
                    // is then switched off, so activating LevelScreen skips it and the FBManager
                    // gets no Awake until FBFunctions itself is activated.
                    s._FBFunctions.AddComponent<GS.FBManager>();
                    s._FBFunctions.SetActive(false);
                    s.btnFacebook = Buttons(s, "BtnFacebook")[0];
                    s.highScores = Buttons(s, "HighScores")[0];
                    s.audio = s.gameObject.AddComponent<AudioSource>();
                });
            case "sound":
                return Build<Immortal>("Immortal", null, s => Fill(s, "_audioMixed", new AudioMixer()));
        }
        return null;
    }

    /// <summary>
    /// The object stays inactive while the component is added and fill sets its fields, so Awake
    /// and OnEnable, run by SetActive(true), already see every field.
    /// </summary>
    static T Build<T>(string name, Transform parent, Action<T> fill) where T : MonoBehaviour
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent);
        T component = go.AddComponent<T>();
        fill(component);
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// Null when the type has no instance field of that name; private fields declared in a base
    /// class are not found.
    /// </summary>
    static FieldInfo Field(object target, string name)
    {
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }

    static void Fill(object target, string name, object value)
    {
        Field(target, name).SetValue(target, value);
    }

    static GameObject[] Buttons(Component parent, params string[] names)
    {
        return names.Select(name =>
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }).ToArray();
    }

    static Text Label(Component parent, string name)
    {
        return Buttons(parent, name)[0].AddComponent<Text>();
    }

    static Text[] Labels(Component parent, string name)
    {
        return Enumerable.Range(0, 6).Select(i => Label(parent, name + i)).ToArray();
    }

    /// <summary>
    /// Depth-first search of everything below parent, parent itself excluded; the first match in
    /// child order wins, and null means none.
    /// </summary>
    static GameObject Find(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            GameObject found = child.name == name ? child.gameObject : Find(child, name);
            if (found != null)
                return found;
        }
        return null;
    }

    // A public method of the screen is called; any other tap presses the button of that name, as its onClick does.
    public static void Tap(MonoBehaviour screen, string tap)
    {
        // Only a public, parameterless method declared on the screen's own class counts, so
        // inherited MonoBehaviour methods cannot be tapped.
        MethodInfo method = screen.GetType().GetMethod(tap, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
        MethodInfo buy = screen.GetType().GetMethod("buyIAPs", new[] { typeof(string) });
        GameObject button = Find(screen.transform, tap);
        // The Object bool check stops taps on a screen already destroyed, for example by a scene
        // load; a method name wins over a child of the same name.
        if (screen && method != null)
            method.Invoke(screen, BindingFlags.DoNotWrapExceptions, null, null, null);
        else if (screen && buy != null && button != null && button.activeInHierarchy)
        {
            // Selecting the child first lets code that reads currentSelectedGameObject see the
            // pressed button; on the coins screen, tapping 500Coins calls buyIAPs("500Coins") when
            // the screen has that method.
            EventSystem.current.SetSelectedGameObject(button);
            buy.Invoke(screen, BindingFlags.DoNotWrapExceptions, null, new object[] { tap }, null);
        }
        else
            Console.WriteLine("Nothing to tap named " + tap);
    }

    /// <summary>
    /// Reads the private mixer's isSound value; a value never set reads as 0.
    /// </summary>
    public static float IsSound(Immortal immortal)
    {
        ((AudioMixer)Field(immortal, "_audioMixed").GetValue(immortal)).GetFloat("isSound", out float value);
        return value;
    }

    /// <summary>
    /// Prints every root tree, not only the screen's, then the Coin, Gem and Heart prefs (0 when
    /// unset) and the active scene index.
    /// </summary>
    public static void Print(MonoBehaviour screen)
    {
        foreach (GameObject root in EngineLoop.roots)
            Print(root.transform, "");
        Console.WriteLine("coins " + PlayerPrefs.GetInt("Coin") + ", gems " + PlayerPrefs.GetInt("Gem") + ", hearts " + PlayerPrefs.GetInt("Heart")
            + ", scene " + SceneManager.GetActiveScene().buildIndex + (screen is Immortal immortal ? ", isSound " + IsSound(immortal) : ""));
    }

    static void Print(Transform t, string indent)
    {
        Text text = t.GetComponent<Text>();
        Image image = t.GetComponent<Image>();
        // One line per object: its name, (inactive) if it is switched off itself, a Text's string
        // in quotes and an Image's sprite name in brackets, as in Star0 [] when there is no
        // sprite.
        Console.WriteLine(indent + t.name + (t.gameObject.activeSelf ? "" : " (inactive)") + (text != null ? " \"" + text.text + "\"" : "")
            + (image != null ? " [" + (image.sprite ? image.sprite.name : "") + "]" : ""));
        foreach (Transform child in t)
            Print(child, indent + "  ");
    }
}
