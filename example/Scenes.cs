// The game's build list, written as code: 0 the main menu with the global objects, 1 the level map, 2..61 the
// levels 1..60 (Levels.Build), and the Buddy prefab for Resources.Load("Buddy").
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using static Example.Kit;

namespace Example
{
    /// <summary>
    /// Every scene is built in code, and Register has to run before any scene is loaded by index.
    /// </summary>
    public static class Scenes
    {
        public const int MaxLevel = 60;
        /// <summary>Platforms sold in the shop (save-data slots 0..5); a level's PlatformSkinner needs PlatformPrices.Length + 1 skins (0 = default).</summary>
        public static readonly int[] PlatformPrices = { 30, 60, 100, 150, 250, 400 };
        /// <summary>
        /// The No Ads price, 200, is handed to ShopCtrl.
        /// </summary>
        public const int NoAdsPrice = 200;

        /// <summary>
        /// Grey colors disabled or locked items in the shop, settings and map; DarkText is the
        /// shop's enabled text color.
        /// </summary>
        static readonly Color Grey = new Color(0.5f, 0.5f, 0.5f);
        static readonly Color DarkText = new Color(0.2f, 0.2f, 0.2f);

        public static void Register()
        {
            Host.RegisterScene(0, MainMenu);
            Host.RegisterScene(1, LevelMap);
            for (int n = 1; n <= MaxLevel; n++)
            {
                // A for loop keeps one variable across all its iterations, so the lambda must
                // capture this copy; otherwise every level scene would build with the loop's final
                // value, 61.
                int level = n;
                // Level n is registered at build index n + 1, so level 1 is index 2 and level 60
                // is index 61.
                Host.RegisterScene(level + 1, () => Levels.Build(level));
            }
            Host.MakePrefab("Buddy", BuddyPrefab);
        }

        // ---- shared pieces ----

        static GameObject Img(string name, Transform parent) => Ui(name, parent, typeof(Image));

        /// <summary>An image with a caption under it, so that `show` tells when the image is shown.</summary>
        static GameObject Captioned(string name, Transform parent, string caption)
        {
            GameObject go = Img(name, parent);
            Label(name + " caption", go.transform, caption);
            return go;
        }

        /// <summary>The scene's camera: tagged MainCamera, with the pause blur switched off.</summary>
        static void MainCamera()
        {
            // The camera sits at z = -10, and its blur component stays off.
            GameObject cam = Go("Main Camera", null, new Vector3(0, 0, -10), typeof(Camera), typeof(BlurOptimized));
            cam.tag = "MainCamera";
            cam.GetComponent<BlurOptimized>().enabled = false;
        }

        // ---- build index 0: the main menu and the global objects ----

        static void MainMenu()
        {
            // The global objects are built only in the main menu scene, ahead of the menu itself.
            GlobalObjects();
            MainCamera();

            GameObject canvas = Ui("MainMenu", null, typeof(Canvas), typeof(MainMenuCtrl));
            MainMenuCtrl menu = canvas.GetComponent<MainMenuCtrl>();
            Transform c = canvas.transform;

            GameObject main = Ui("MainPanel", c);
            Label("Title", main.transform, "Bugs Ballnoid");
            // Each button is bound to the MainMenuCtrl method with the given name.
            Button("Play", main.transform, menu, "PlayBut");
            Button("Map", main.transform, menu, "LevelBut");
            Button("Settings", main.transform, menu, "ShowSettings");
            Button("Shop", main.transform, menu, "ShowShop");
            Button("Leaderboard", main.transform, menu, "ShowLeaders");
            Button("Achievements", main.transform, menu, "ShowAchives");
            Button("Quit", main.transform, menu, "QuitBut");

            // The settings and shop panels start inactive, and the menu controller is handed them
            // below.
            GameObject settings = Settings(c);
            GameObject shop = Shop(c);

            GameObject rate = Inactive(Ui("RateUs", c, typeof(Image), typeof(RateUs)));
            Label("RateUsText", rate.transform, "Do you like Bugs Ballnoid? Rate us!");
            Button("Rate", rate.transform, menu, "Rate");
            Button("CloseRateUs", rate.transform, menu, "CloseRateUs");

            // The controller's panel fields are set by name through Set.
            Set(menu, "mainPanel", main);
            Set(menu, "settingsPanel", settings);
            Set(menu, "shopPanel", shop);
            Set(menu, "rateUs", rate);
        }

        /// <summary>The object GlobalCtrl keeps across scenes, with everything else that must last: child 0 the loading
        /// screen (its child 1 the progress slider), the UI disabler, OnScreenLog, Localizer, Advertising, the money shop.</summary>
        static void GlobalObjects()
        {
            // The root has two AudioSources. The first gets the menu music and loops; the second
            // loops too but gets no clip here.
            GameObject g = Go("GlobalCtrl", null, typeof(GlobalCtrl), typeof(AudioSource), typeof(AudioSource));
            GlobalCtrl ctrl = g.GetComponent<GlobalCtrl>();
            AudioSource[] music = g.GetComponents<AudioSource>();
            music[0].clip = Sound("MenuMusic", 90f);
            music[0].loop = true;
            music[0].playOnAwake = false;
            music[1].loop = true;
            music[1].playOnAwake = false;

            // The mixer has three snapshots: menu, level and level menu.
            var mixer = new AudioMixer("MainMixer");
            ctrl.audioMixer = mixer;
            ctrl.menuMusic = new AudioMixerSnapshot(mixer, "Menu");
            ctrl.levelMusic = new AudioMixerSnapshot(mixer, "Level");
            ctrl.levelMenu = new AudioMixerSnapshot(mixer, "LevelMenu");
            ctrl.maxLvl = MaxLevel;
            ctrl.platformsInShop = PlatformPrices.Length;
            ctrl.lvlsOffset = 1;

            // The loading screen must be the root's first child and start inactive. Its text comes
            // first, so the progress slider is its child 1.
            GameObject loading = Inactive(Ui("LoadingScreen", g.transform, typeof(Canvas), typeof(Image)));
            Label("LoadingText", loading.transform, "Loading...");
            Ui("ProgressBar", loading.transform, typeof(Slider));

            ctrl.disablerUI = Ui("UIDisabler", g.transform, typeof(Canvas), typeof(Image));

            GameObject log = Ui("OnScreenLog", g.transform, typeof(Canvas), typeof(OnScreenLog));
            Text logText = Label("LogText", log.transform);
            log.GetComponent<OnScreenLog>().logText = logText;

            Go("Localizer", g.transform, typeof(Localizer)).GetComponent<Localizer>().font = new Font("BugsFont");
            Go("Advertising", g.transform, typeof(Advertising));

            GameObject shopCanvas = Ui("MoneyShop", g.transform, typeof(Canvas), typeof(MyMoneyShop));
            MyMoneyShop shop = shopCanvas.GetComponent<MyMoneyShop>();
            shop.coinsText = Label("Coins", shopCanvas.transform, "0");
            GameObject panel = Inactive(Ui("MoneyShopPanel", shopCanvas.transform, typeof(Image)));
            Label("MoneyShopTitle", panel.transform, "Get coins");
            string[] packs = { "BuySmallPack", "BuyMediumPack", "BuyLargePack" };
            for (int i = 0; i < packs.Length; i++)
            {
                // Pack buttons call BuyCoins with indexes 0..2. Their captions read shop.packCoins
                // while the scene is built, so that array must hold at least three entries.
                Button pack = Button(packs[i], panel.transform, shop, "BuyCoins", i);
                Label(packs[i] + " coins", pack.transform, shop.packCoins[i] + " coins");
            }
            Button("CloseMoneyShop", panel.transform, shop, "HideShop");
            shop.shopPanel = panel;
            ctrl.moneyShop = shop;
        }

        /// <summary>The settings panel, laid out as SettingsScript reads it: 1 music toggle, 2 sounds toggle, 3 touch (0) and
        /// buttons (1) toggles, 4 three speed sticks, 5 the difficulty dial (0/0 its arrow), then Back.</summary>
        static GameObject Settings(Transform parent)
        {
            // Children must keep this order: the title is child 0, so music, sounds, control,
            // speed and difficulty are children 1 to 5, and Back comes last.
            GameObject panel = Inactive(Ui("SettingsPanel", parent, typeof(Image), typeof(SettingsScript)));
            SettingsScript s = panel.GetComponent<SettingsScript>();
            Transform p = panel.transform;
            s.disabledColor = Grey;
            s.volumeTowSpeed = 200f;
            // Arrow rotations are indexed by difficulty: Easy (0) at 60 degrees, Medium at 0 and
            // Hard at -60.
            s.difficultaArrowRots = new[] { 60f, 0f, -60f };

            Label("SettingsTitle", p, "Settings");

            Toggle music = SettingsToggle("Music", p, s, "MusicChanged");
            GameObject musicIcon = Img("MusicIcon", music.transform);
            Img("MusicNote", musicIcon.transform);
            Captioned("MusicOn", musicIcon.transform, "music on");
            Captioned("MusicOff", musicIcon.transform, "music off");

            Toggle sounds = SettingsToggle("Sounds", p, s, "SfXChanged");
            GameObject soundsIcon = Img("SoundsIcon", sounds.transform);
            Img("SoundsSpeaker", soundsIcon.transform);
            Captioned("SoundsOff", soundsIcon.transform, "sounds off");

            // Both control toggles sit in one ToggleGroup and call ControlChanged. Touch is child
            // 0 and Buttons child 1.
            GameObject control = Ui("Control", p, typeof(ToggleGroup));
            foreach (string name in new[] { "Touch", "Buttons" })
            {
                Toggle t = SettingsToggle(name, control.transform, s, "ControlChanged");
                t.group = control.GetComponent<ToggleGroup>();
                Img(name + "Icon", t.transform);
                Label(name + "Label", t.transform, name == "Touch" ? "touch" : "buttons");
            }

            GameObject speed = Ui("Speed", p);
            // The three speed sticks are children 0..2 of Speed. SpeedChange gets false for down
            // and true for up.
            for (int i = 0; i < 3; i++)
                Captioned("SpeedStick" + (i + 1), speed.transform, "speed " + (i + 1));
            Button("SpeedDown", speed.transform, s, "SpeedChange", false);
            Button("SpeedUp", speed.transform, s, "SpeedChange", true);

            GameObject difficulty = Ui("Difficulty", p);
            // The dial is Difficulty's child 0 and the arrow the dial's child 0. The three buttons
            // pass 0, 1 and 2 to DifficultChanged.
            Img("DifficultyArrow", Img("DifficultyDial", difficulty.transform).transform);
            string[] levels = { "Easy", "Medium", "Hard" };
            for (int i = 0; i < levels.Length; i++)
                Button(levels[i], difficulty.transform, s, "DifficultChanged", i);

            Button("Back", p, s, "BackButton");
            return panel;
        }

        static Toggle SettingsToggle(string name, Transform parent, SettingsScript s, string method)
        {
            Toggle t = Ui(name, parent, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
            // Every settings toggle starts on and calls its SettingsScript method when changed.
            t.isOn = true;
            t.onValueChanged.AddPersistentListener(s, method);
            return t;
        }

        /// <summary>The platform shop: a scroll list whose content holds the default platform (child 0) and the platforms
        /// for sale, the No Ads item (0 coin image, 1 price), Back, and the confirmation (0 the place the item flies to, Yes, No).</summary>
        static GameObject Shop(Transform parent)
        {
            GameObject panel = Inactive(Ui("ShopPanel", parent, typeof(Image), typeof(ShopCtrl)));
            ShopCtrl shop = panel.GetComponent<ShopCtrl>();
            Transform p = panel.transform;
            shop.disableColor = Grey;
            shop.textDisableColor = Grey;
            shop.textEnableColor = DarkText;
            shop.noAdsPrice = NoAdsPrice;

            Label("ShopTitle", p, "Shop");
            GameObject list = Ui("Platforms", p, typeof(ScrollRect));
            GameObject content = Ui("Content", Ui("Viewport", list.transform).transform);
            list.GetComponent<ScrollRect>().content = (RectTransform)content.transform;
            // Seven items: item 0 is the default platform at price 0, and item i costs
            // PlatformPrices[i - 1], so item 1 costs 30 and item 6 costs 400.
            for (int i = 0; i <= PlatformPrices.Length; i++)
                PlatformItem(content.transform, i, i == 0 ? 0 : PlatformPrices[i - 1]);
            shop.platforms = list;
            shop.platformsInd = Img("PlatformsIndicator", p);

            // The No Ads button's coin image is child 0 and its price label child 1; the price
            // label is left empty here.
            Button noAds = Button("NoAds", p, shop, "BuyNoAds");
            Img("NoAdsCoin", noAds.transform);
            Label("NoAdsPrice", noAds.transform);
            Label("NoAdsLabel", noAds.transform, "No Ads");
            shop.noAds = noAds.gameObject;

            Button("ShopBack", p, shop, "BackBut");

            // The confirmation's first child is the empty ConfirmationItem, then its text and the
            // Yes and No buttons.
            GameObject confirm = Ui("Confirmation", p, typeof(Image));
            Ui("ConfirmationItem", confirm.transform);
            Label("ConfirmationText", confirm.transform, "Buy it?");
            Button("Yes", confirm.transform, shop, "Confirm");
            Button("No", confirm.transform, shop, "Decline");
            shop.Confirmation = confirm.transform;
            return panel;
        }

        /// <summary>A shop item as ShopItem reads it: 0 the platform's image, 1 price, 2 coin, 3 lock, 4 applied, 5 apply.</summary>
        static void PlatformItem(Transform content, int index, int price)
        {
            string name = "Platform " + index;
            // The button is made with no target because ShopItem does not exist yet; its click is
            // bound to Buy once the item is added.
            Button b = Button(name, content, null, null);
            ShopItem item = b.gameObject.AddComponent<ShopItem>();
            b.onClick.AddPersistentListener(item, "Buy");
            // The default platform gets save slot -1 and the platforms for sale slots 0..5.
            item.numberInSaveData = index - 1;
            item.price = price;
            // The art name has no space ("Platform3"), unlike the object name ("Platform 3").
            item.sprite = Art("Platform" + index);
            item.disableColor = Grey;
            item.textDisableColor = Grey;
            item.textEnableColor = DarkText;
            // Items are 0.8 apart from x = -2.5: item 0 at -2.5, item 6 at 2.3.
            b.transform.localPosition = new Vector3(-2.5f + index * 0.8f, 0, 0);
            // These children must stay in this order: image, price, coin, locked (starts
            // inactive), applied, apply.
            Img(name + " image", b.transform);
            Label(name + " price", b.transform);
            Img(name + " coin", b.transform);
            Inactive(Captioned(name + " locked", b.transform, "locked"));
            Captioned(name + " applied", b.transform, "in use");
            Captioned(name + " apply", b.transform, "owned");
        }

        // ---- build index 1: the level map ----

        static void LevelMap()
        {
            MainCamera();
            GameObject canvas = Ui("LevelMap", null, typeof(Canvas), typeof(LevelMapCtrl));
            LevelMapCtrl map = canvas.GetComponent<LevelMapCtrl>();
            // Season 2 starts after level 30. Each season has three rows of ten buttons, so the
            // level number is first + row * 10 + column + 1: season 1, row 0, column 0 gives 1,
            // and season 2, row 2, column 9 gives 60.
            map.seasonFirstLvlNum = new[] { 0, 30 };
            map.seasons = new GameObject[2];
            map.levels = new GameObject[2];
            map.lockedColor = Grey;
            map.NextLvlAnimaton = Clip("NextLevel", 1f);

            for (int s = 0; s < 2; s++)
            {
                GameObject season = Ui("Season " + (s + 1), canvas.transform);
                Label("Season " + (s + 1) + " title", season.transform, "Season " + (s + 1));
                GameObject levels = Ui("Season " + (s + 1) + " levels", season.transform);
                for (int r = 0; r < 3; r++)
                {
                    GameObject row = Ui("Row " + (r + 1), levels.transform);
                    // The rows sit at y = 2, 0 and -2.
                    row.transform.localPosition = new Vector3(0, 2 - 2 * r, 0);
                    for (int l = 0; l < 10; l++)
                        LevelButton(row.transform, map.seasonFirstLvlNum[s] + r * 10 + l + 1, l);
                }
                map.seasons[s] = season;
                map.levels[s] = levels;
            }
            map.nextBut = Button("NextSeason", canvas.transform, map, "ButNext").gameObject;
            map.prevBut = Button("Back", canvas.transform, map, "ButBack").gameObject;
        }

        /// <summary>A level's button as LevelMapCtrl reads it: 0 its number, 1 the lock, 2 three stars. Its click is added by the script.</summary>
        static void LevelButton(Transform row, int level, int column)
        {
            string name = "Level " + level;
            Button b = Button(name, row, null, null);
            // Columns are 0.6 apart from x = -2.7: column 0 at -2.7, column 9 at 2.7.
            b.transform.localPosition = new Vector3(-2.7f + column * 0.6f, 0, 0);
            // The children must stay in this order: number label, lock image, stars.
            Label(name + " number", b.transform);
            Img(name + " lock", b.transform);
            GameObject stars = Ui(name + " stars", b.transform);
            for (int i = 1; i <= 3; i++)
                Captioned(name + " star " + i, stars.transform, "*");
        }

        // ---- Resources: the buddy a level shows once ----

        /// <summary>Instantiated under the GameControl canvas on the buddy's level; clicking "Buddy" plays its animation and saves it found.</summary>
        static GameObject BuddyPrefab()
        {
            // The root carries Buddy and a legacy Animation whose BuddyFound clip does not play by
            // itself. It sits at (2.3, 3.5), and its one child button, also named Buddy, calls
            // BuddyBut.
            GameObject root = Ui("Buddy", null, typeof(Buddy), typeof(Animation));
            root.transform.localPosition = new Vector3(2.3f, 3.5f, 0);
            Animation anim = root.GetComponent<Animation>();
            anim.playAutomatically = false;
            anim.clip = Clip("BuddyFound", 1f);
            Button("Buddy", root.transform, root.GetComponent<Buddy>(), "BuddyBut");
            return root;
        }
    }
}
