/*
 * Keeps game-wide state in one object that survives scene loads: settings read from PlayerPrefs,
 * the player's progress in a SaveData record, pause flags that drive Time.timeScale, music
 * switching, scene loading, and Google Play Games sign-in, cloud saves, achievements and a
 * leaderboard. Start builds an empty SaveData sized by maxLvl and platformsInShop and fills it
 * from the local file when a local save exists. It then signs in: the cloud copy is fetched when
 * nothing was loaded locally, local progress not yet marked as synced is pushed up, and only then
 * is the money shop enabled. Each method that adds or spends coins first calls CheckCoins, which
 * restores the balance to the last saved or loaded value, then saves through SaveGameAuto. Pauses
 * are flags indexed by caller, and time runs again only once every flag is clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using BayatGames.SaveGameFree;
using BayatGames.SaveGameFree.Encoders;
using BayatGames.SaveGameFree.Serializers;
using System;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityStandardAssets.ImageEffects;

using GooglePlayGames;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

public class GlobalCtrl : MonoBehaviour
{

    //0 - keyboard, 1 - trackpad
    public static int controlType;

    //0 - lowspeed, 1 - mediumspeed
    public static int platformSpeed;

    //0 - easy, 1 - medium, 2 - hard
    public static int difficultLevel;

    /// <summary>
    /// Score multiplier indexed by difficulty 0 to 2. GetScore looks it up with the current
    /// difficultLevel and GetSavedScore with the difficulty stored for the level, so a difficulty
    /// above 2 would throw.
    /// </summary>
    public float[] diffcultScorePercent = new float[]{ 1.0f, 0.85f, 0.7f };

    /// <summary>
    /// Mixer whose MusicVolume and SFXVolume parameters Start sets from PlayerPrefs.
    /// </summary>
    public AudioMixer audioMixer;
    /// <summary>
    /// Snapshots are switched with TransitionTo over musicTransitionTime seconds. menuMusic is used
    /// when a menu scene loads, and levelMusic when a level clip starts or a pause ends. levelMenu
    /// is used while flag 0 or 1 pauses a level.
    /// </summary>
    public AudioMixerSnapshot menuMusic;
    public AudioMixerSnapshot levelMusic;
    public AudioMixerSnapshot levelMenu;
    public float musicTransitionTime = 0.1f;

    /// <summary>
    /// Progress record. Start replaces it with a correctly sized instance, and loads copy into it
    /// field by field rather than replacing it.
    /// </summary>
    public SaveData saveData;
    /// <summary>
    /// Number of level slots in SaveData and the highest level number LoadLevel accepts.
    /// </summary>
    public int maxLvl;
    public int platformsInShop;
    public MyMoneyShop moneyShop;
    /// <summary>
    /// Overlay that EnableUI deactivates two seconds after the first Awake.
    /// </summary>
    public GameObject disablerUI;

    /// <summary>
    /// Taken from this object's AudioSource components in component order: index 0 plays menu
    /// music, index 1 level music.
    /// </summary>
    AudioSource[] musicSource;

    /// <summary>
    /// Filled from the MusicVolume key in Awake.
    /// </summary>
    public float test;

    /// <summary>
    /// IsGamePaused() is true while any of the five flags is set; flags 0 and 1 also switch level
    /// music to the levelMenu snapshot.
    /// </summary>
    bool[] pauseSource = new bool[5]; // 0 = game start, 1 = money shop, 2 = game menu, 3 = shop confirmation
    public static class PauseFlags
    {
        public const int StartMenu = 0;
        public const int GameMenu = 2;
    }

    /// <summary>
    /// Time scale the game runs at when no pause flag is set. Slow-motion callers change it through
    /// SetTimeScaleTarget, and every scene load resets it to 1.
    /// </summary>
    float timeScaleTarget = 1f;

    [Range(0f, 2f)]
    public float testSpeed = 1.0f;

    public int chosenPlatform;
    /// <summary>
    /// 1 once the latest local save has been committed to the cloud, and 0 after any local save. It
    /// is mirrored in the CloudSynch PlayerPrefs key.
    /// </summary>
    int cloudSynch = 0;
    /// <summary>
    /// 1 until SaveGameLocal has run once, and mirrored by GameFirstSave. While it is 1, Start
    /// skips the local load, and a cloud load is written straight to disk.
    /// </summary>
    int firstLoad = 1;

    public bool testloaded = false;
    public bool testsaved = false;

    /// <summary>
    /// Set only when LoadGameLocal finishes without an exception. It decides whether sign-in
    /// fetches the cloud copy.
    /// </summary>
    bool loadedLocaly = false;

    /// <summary>
    /// Turned on only on the paths that follow a successful Google Play sign-in and call
    /// InitializePurchasing. ShowMoneyShop does nothing until then.
    /// </summary>
    bool moneyShopEnabled = false;

    public string testStr;

    /// <summary>
    /// Build index just before level 1: level n lives at build index n + lvlsOffset.
    /// </summary>
    public int lvlsOffset = 1;
    /// <summary>
    /// Zero-based level index chosen once at random and kept in PlayerPrefs under BuggyLocation.
    /// </summary>
    public int buddyLoacation;

    /// <summary>
    /// Moment of the first launch, stored as invariant-culture text so it parses back the same on
    /// any locale.
    /// </summary>
    public DateTime firstTime;
    /// <summary>
    /// Count of launches including the current one.
    /// </summary>
    public int startsCounter;

    /// <summary>
    /// Set at the end of Start, after saveData, the loading screen and the progress bar are
    /// assigned.
    /// </summary>
    public bool initialized = false;

    /// <summary>
    /// Progress record, written to the local file by SaveGame's JSON serializer and to the cloud by
    /// JsonUtility. The arrays stars, times and difficult share one index, the level number minus
    /// one. platforms holds one unlocked flag per shop platform.
    /// </summary>
    [System.Serializable]
    public class SaveData
    {
        public int coins;
        public int ads;

        public int gunLvl;
        public int ballLvl;

        public int killedAnts;
        public int killedBugs;
        public int killedSpiders;

        public int cathedDebuffs;

        public int buddyFound;

        public bool[] platforms;
        public byte[] stars;
        public float[] times;
        public byte[] difficult;

        /// <summary>
        /// Fixed-size form: 10 platforms and 60 level slots.
        /// </summary>
        public SaveData()
        {
            coins = 0;
            platforms = new bool[10];
            stars = new byte[60];
            times = new float[60];
            difficult = new byte[60];
        }

        /// <summary>
        /// Sized form used by Start. CheckSavedData copies into these arrays, so their lengths cap
        /// how much a load can restore.
        /// </summary>
        public SaveData(int lvlSize, int platformsSize)
        {
            coins = 0;
            platforms = new bool[platformsSize];
            stars = new byte[lvlSize];
            times = new float[lvlSize];
            difficult = new byte[lvlSize];
        }
    }

    //Singleton pattern
    public static GlobalCtrl instance = null;
    /// <summary>
    /// The first instance becomes the singleton and reads settings, and any later copy destroys its
    /// own GameObject. The frame rate is capped at 15 until DelayedStart raises it.
    /// </summary>
    void Awake ()
    {
        if (instance == null)
        {
            instance = this;
            Application.targetFrameRate = 15;

            cloudSynch = PlayerPrefs.GetInt("CloudSynch", 0);
            firstLoad = PlayerPrefs.GetInt("GameFirstSave", 1);

            test = PlayerPrefs.GetFloat("MusicVolume", 0.0f);

            difficultLevel = PlayerPrefs.GetInt("Difficult", 1);
            controlType = PlayerPrefs.GetInt("ControlType", 0);
            platformSpeed = PlayerPrefs.GetInt("PlatformSpeed", 1);
            // Launch counter: the stored value plus one, written back at once.
            startsCounter = PlayerPrefs.GetInt("StartsCounter", 0) + 1;
            PlayerPrefs.SetInt("StartsCounter", startsCounter);

            Invoke("EnableUI", 2.0f);
        }
        else if (instance != this)
            Destroy(gameObject);

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Order matters here. saveData must exist with its final sizes before LoadGameLocal copies
    /// into it and before ChosePlatform reads platforms. loadingScreen must be set before any Load
    /// call.
    /// </summary>
    void Start()
    {
        Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;

        // Saved games must be enabled in this configuration for the SavedGame client that the
        // cloud save and load use.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();

        musicSource = GetComponents<AudioSource>();
        // Menu music starts only when the stored music volume is above -80; the default of 0
        // passes.
        if (PlayerPrefs.GetFloat("MusicVolume", 0.0f) > -80.0f)
            musicSource[0].Play();

        saveData = new SaveData(maxLvl, platformsInShop);

        // The first launch stores the current time; later launches parse it back with the same
        // invariant culture.
        if (!PlayerPrefs.HasKey("FirstTime"))
        {
            PlayerPrefs.SetString("FirstTime", System.DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
            firstTime = System.DateTime.Now;
        }
        else
        {
            firstTime = DateTime.Parse(PlayerPrefs.GetString("FirstTime", string.Empty), System.Globalization.CultureInfo.InvariantCulture);
        }

        if (!PlayerPrefs.HasKey("BuggyLocation"))
        {
            // Random.Range with int arguments excludes the upper bound, so the index falls in 10
            // to maxLvl-1. The log below shows it one-based, so index 10 prints level 11.
            buddyLoacation = UnityEngine.Random.Range(10, maxLvl);
            PlayerPrefs.SetInt("BuggyLocation", buddyLoacation);
        }
        else
        {
            buddyLoacation = PlayerPrefs.GetInt("BuggyLocation", -1);
        }
        OnScreenLog.instance.MyLog("Buddy on lvl " + (buddyLoacation+1));

        // Child 0 is the loading screen, and its child 1 holds the progress Slider.
        loadingScreen = transform.GetChild(0).gameObject;

        // The local file is read only after a local save has been made. On a fresh install,
        // progress stays empty until a cloud load fills it.
        if (firstLoad == 0)
        {
            LoadGameLocal();
        }

        // Reapplies the stored platform choice; a platform that is not unlocked falls back to -1.
        ChosePlatform(PlayerPrefs.GetInt("Platform", -1));

        AuthenticateGP();

        audioMixer.SetFloat("MusicVolume", PlayerPrefs.GetFloat("MusicVolume", 0.0f));
        audioMixer.SetFloat("SFXVolume", PlayerPrefs.GetFloat("SFXVolume", 0.0f));

        progressBar = loadingScreen.transform.GetChild(1).GetComponent<Slider>();

        // Every later scene load calls OnSceneLoaded, which clears all pauses and hides the
        // loading screen.
        SceneManager.sceneLoaded += OnSceneLoaded;

        Invoke("DelayedStart", 0.5f);

        initialized = true;
    }

    /// <summary>
    /// Runs 0.5 s after Start and raises the frame cap from 15 to 60 with vsync on.
    /// </summary>
    void DelayedStart()
    {
        Application.targetFrameRate = 60;
        QualitySettings.vSyncCount = 1;
    }

    void EnableUI()
    {
        disablerUI.SetActive(false);
    }

    public bool IsShopOpened()
    {
        return moneyShopOpened;
    }

    /// <summary>
    /// Registers a pause from one caller: time stops and the camera blur turns on whatever the
    /// other flags are. Inside a level (GetActLevel above 0), the levelMenu snapshot is used while
    /// flag 0 or 1 is set.
    /// </summary>
    public void PauseGame(int index)
    {
        pauseSource[index] = true;

        Camera.main.GetComponent<BlurOptimized>().enabled = true;
        Time.timeScale = 0;

        if (pauseSource[PauseFlags.StartMenu] || pauseSource[1])
        {
            if (GetActLevel() > 0)
            {
                PauseLevelMusic(true);
            }
        }
    }

    /// <summary>
    /// Clears one caller's flag. Time and blur come back only when no other flag is still set, and
    /// then at timeScaleTarget rather than 1. Level music returns once flags 0 and 1 are both
    /// clear, even if another flag still holds time at 0.
    /// </summary>
    public void UnpauseGame(int index)
    {
        pauseSource[index] = false;

        if (!IsGamePaused())
        {
            Camera.main.GetComponent<BlurOptimized>().enabled = false;
            Time.timeScale = timeScaleTarget;
        }

        if (!pauseSource[PauseFlags.StartMenu] && !pauseSource[1])
        {
            if (GetActLevel() > 0)
            {
                PauseLevelMusic(false);
            }
        }
    }
    /// <summary>
    /// Clears every pause flag and resets the time target to 1; OnSceneLoaded calls this after each
    /// scene load.
    /// </summary>
    public void UnpauseGame()
    {
        for (int a = 0; a < pauseSource.Length; a++)
        {
            pauseSource[a] = false;
        }
        timeScaleTarget = 1.0f;
        Time.timeScale = timeScaleTarget;
        Camera.main.GetComponent<BlurOptimized>().enabled = false;
        if (GetActLevel() > 0)
        {
            PauseLevelMusic(false);
        }
    }

    public bool IsGamePaused()
    {
        for (int a = 0; a < pauseSource.Length; a++)
        {
            if (pauseSource[a])
                return true;
        }
        return false;
    }
    public bool IsGamePaused(int index)
    {
        return pauseSource[index];
    }

    /// <summary>
    /// New slow-motion target. It applies at once unless paused; otherwise it takes effect when the
    /// last flag is cleared.
    /// </summary>
    public void SetTimeScaleTarget(float value)
    {
        timeScaleTarget = value;
        if (!IsGamePaused())
        {
            Time.timeScale = timeScaleTarget;
        }
    }
    public float GetTimeScaleTarget()
    {
        return timeScaleTarget;
    }
    public void ResetTimeScaleTarget()
    {
        timeScaleTarget = 1f;
        if (!IsGamePaused())
        {
            Time.timeScale = timeScaleTarget;
        }
    }

    /// <summary>
    /// Each call moves timeScale at most delta toward 0 and marks the flag, so from 1.0 with delta
    /// 0.25 it reaches 0 after four calls. The new scale is returned so the caller can tell when it
    /// hits 0.
    /// </summary>
    public float SlowPause(float delta, int index)
    {
        Time.timeScale = Mathf.MoveTowards(Time.timeScale, 0f, delta);

        pauseSource[index] = true;

        return Time.timeScale;
    }
    /// <summary>
    /// Mirror of SlowPause that moves toward timeScaleTarget. The flag is cleared on a call that
    /// leaves timeScale still below the target. For example, with target 1, starting from 0 with
    /// delta 0.25, the first call leaves 0.25 and already clears the flag.
    /// </summary>
    public float SlowUnpause(float delta, int index)
    {
        Time.timeScale = Mathf.MoveTowards(Time.timeScale, timeScaleTarget, delta);

        if (timeScaleTarget - Time.timeScale > float.Epsilon)
        {
            pauseSource[index] = false;
        }

        return Time.timeScale;
    }

    bool moneyShopOpened = false;

    /// <summary>
    /// Starts sign-in when needed. The shop opens only if a previous sign-in already enabled it and
    /// the shop reports itself initialized; opening it pauses with flag 1.
    /// </summary>
    public void ShowMoneyShop()
    {
        if (!Social.localUser.authenticated)
            AuthenticateGP();
        if (moneyShopEnabled)
        {
            if (moneyShop.IsInitialized())
            {
                moneyShop.ShowShop();
                moneyShopOpened = true;
                PauseGame(1);
                OnScreenLog.instance.MyLog("moneyShopEnabled");
            }
        }
    }

    /// <summary>
    /// Asks the shop to close. Pause flag 1 stays set until ShopHidden runs.
    /// </summary>
    public void HideMoneyShop()
    {
        moneyShop.HideShop();
    }
    public void ShopHidden()
    {
        moneyShopOpened = false;
        UnpauseGame(1);
    }

    /// <summary>
    /// Escape closes the money shop when it is open.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (IsShopOpened())
                HideMoneyShop();
        }
    }

    /// <summary>
    /// Reports coin flow to Play Games events only when signed in. Positive amounts count as earned
    /// and negative ones, negated, as spent, so -120 adds 120 to the spent event. Zero reports
    /// nothing.
    /// </summary>
    void MoneyGPGEvent(int money)
    {
        if (Social.localUser.authenticated)
        {
            if (money > 0)
            {
                PlayGamesPlatform.Instance.Events.IncrementEvent("EVENT_ID_COINS_EARNED", (uint)money);
            }
            else if (money < 0)
            {
                PlayGamesPlatform.Instance.Events.IncrementEvent("EVENT_ID_COINS_SPENT", (uint)-money);
            }
        }
    }

    /// <summary>
    /// Adds bought coins after restoring the saved balance, then saves, reports the event and
    /// checks the gold achievement.
    /// </summary>
    public void PurchasedMoney(int money)
    {
        CheckCoins();
        saveData.coins += money;
        SaveGameAuto();
        MoneyGPGEvent(money);
        CheckGoldAchivements();
    }

    /// <summary>
    /// lastSavedCoinsPlusTwo holds the balance from the last local save or load plus two, and any
    /// other current value is put back to it. For example, after saving 100 coins the field is 102,
    /// so 150 in memory becomes 100 again. Before any save or load the field is 2, which means 0
    /// coins.
    /// </summary>
    public void CheckCoins()
    {
        if (saveData.coins != lastSavedCoinsPlusTwo - 2)
        {
            saveData.coins = lastSavedCoinsPlusTwo - 2;
        }
    }

    /// <summary>
    /// Raises the gun level up to 9; each call at level 9 reports the machine gun achievement
    /// instead.
    /// </summary>
    public void GunUsed()
    {
        if (saveData.gunLvl < 9)
        {
            saveData.gunLvl++;
        }
        else
        {
            AchiveMachineGun();
        }
    }
    public void BallUsed()
    {
        if (saveData.ballLvl < 9)
        {
            saveData.ballLvl++;
        }
        else
        {
            AchiveNinja();
        }
    }
    public int GetGunLvl()
    {
        return saveData.gunLvl;
    }
    public int GetBallLvl()
    {
        return saveData.ballLvl;
    }


    /// <summary>
    /// StartCoroutine runs the body up to its first yield at once, so coins are changed and saved
    /// before AddCoins returns. Pass a negative value to spend.
    /// </summary>
    public void AddCoins(int val)
    {
        StartCoroutine(AddCoinsThread(val));
    }
    IEnumerator AddCoinsThread(int val)
    {
        CheckCoins();
        saveData.coins += val;
        SaveGameAuto();
        MoneyGPGEvent(val);
        CheckGoldAchivements();
        yield return null;
    }
    /// <summary>
    /// A negative number means no platform, and a locked index is replaced by -1. The result is
    /// stored under the Platform key.
    /// </summary>
    public void ChosePlatform(int number)
    {
        if (number >= 0)
        {
            if (!CheckPlatform(number))
            {
                number = -1;
            }
        }
        chosenPlatform = number;
        PlayerPrefs.SetInt("Platform", chosenPlatform);
    }
    public int GetChosenPlatform()
    {
        if (CheckPlatform(chosenPlatform))
            return chosenPlatform;
        return -1;
    }
    /// <summary>
    /// Negative numbers count as available, so -1 (no platform) always passes; a non-negative index
    /// past the end of platforms throws.
    /// </summary>
    public bool CheckPlatform(int number)
    {
        if (number >= 0)
            return saveData.platforms[number];
        return true;
    }
    /// <summary>
    /// Spends the price only if the platform is still locked and the restored balance covers it.
    /// The flag is set before AddCoins saves, so both land in the same save.
    /// </summary>
    public void UnlockPlatform(int number, int price)
    {
        CheckCoins();
        if (!CheckPlatform(number) && saveData.coins >= price)
        {
            saveData.platforms[number] = true;
            AddCoins(-price);
        }
    }

    /// <summary>
    /// Sets ads to 1 when affordable; the flag is written by the save inside the AddCoins call that
    /// follows.
    /// </summary>
    public void BuyNoAds(int price)
    {
        CheckCoins();
        if (saveData.coins >= price)
        {
            saveData.ads = 1;
            AddCoins(-price);
        }
    }

    /// <summary>
    /// Last saved or loaded coin balance plus two; CheckCoins restores coins from it.
    /// </summary>
    int lastSavedCoinsPlusTwo = 2;

    /// <summary>
    /// Takes a one-based level number. Kill and debuff totals are raised before the achievement
    /// check so progress uses the new totals. They are saved by the SaveGameAuto inside
    /// UpdateStarsThread, which gets the zero-based index.
    /// </summary>
    public void UpdateStars(int lvl, byte star, float time, int addCoins, int debuffs, int ants, int bugs, int spiders)
    {
        saveData.cathedDebuffs += debuffs;
        saveData.killedAnts += ants;
        saveData.killedBugs += bugs;
        saveData.killedSpiders += spiders;

        CheckOthAchivements(debuffs, ants, bugs, spiders);
        StartCoroutine(UpdateStarsThread(lvl-1, star, time, addCoins));
    }

    /// <summary>
    /// lvl is zero-based here, while GetScore and GetSavedScore take the one-based number, hence
    /// lvl + 1.
    /// </summary>
    IEnumerator UpdateStarsThread(int lvl, byte star, float time, int addCoins)
    {
        float scoreSumm = 0;
        int scoreBuf = GetScore(lvl + 1, star, time);
        int prevScore = GetSavedScore(lvl + 1);
        CheckCoins();
        saveData.coins += addCoins;
        // A result replaces the stored one when it has more stars, or the same stars and a higher
        // score; the difficulty it was played on is kept with it.
        if ((star > saveData.stars[lvl]) || ((star == saveData.stars[lvl]) && (scoreBuf > prevScore)))
        {
            saveData.stars[lvl] = star;
            saveData.times[lvl] = time;
            saveData.difficult[lvl] = (byte)difficultLevel;
        }
        
        // Leaderboard total: the sum over every level with stars and a positive time. Each term is
        // recomputed with GetScore, which uses the current difficultLevel.
        for (int a = 0; a < maxLvl; a++)
        {
            if (saveData.stars[a] != 0 && saveData.times[a] > float.Epsilon)
            {
                scoreSumm += GetScore(a + 1, saveData.stars[a], saveData.times[a]);
            }
        }

        UpdateScore(scoreSumm);

        SaveGameAuto();
        MoneyGPGEvent(addCoins);

        CheckLvlAchivements();
        CheckTimeAchivements();

        yield return null;
    }

    /// <summary>
    /// Score of the stored result for a one-based level, using the difficulty stored with it. The
    /// formula is stars^3 / time × 1200 × p^1.2 × difficulty factor, where p is the level number
    /// less 30 above level 30, clamped to 0–30000. For example, level 5 with 3 stars in 60 s on
    /// medium gives 27/60×1200 = 540, × 5^1.2 ≈ 6.90 is about 3725, × 0.85 gives 3166.
    /// </summary>
    public int GetSavedScore(int level)
    {
        int addP = level;
        int score = 0;

        if (addP > 30)
            addP -= 30;

        level--;

        // With no stored time the level has no result, so the score stays 0 and no division by
        // zero happens.
        if (saveData.times[level] > float.Epsilon)
        {
            score = (int)(Mathf.Pow(saveData.stars[level], 3) / saveData.times[level] * 1200 * Mathf.Pow(addP, 1.2f) * diffcultScorePercent[saveData.difficult[level]]);
        }
        score = Mathf.Clamp(score, 0, 30000);
        return score;
    }
    /// <summary>
    /// Same formula as GetSavedScore for a new result, using the current difficultLevel; level 35
    /// uses p = 5, like level 5.
    /// </summary>
    public int GetScore(int level, int stars, float time)
    {
        int addP = level;
        int score = 0;

        if (addP > 30)
            addP -= 30;

        level--;

        if (time > float.Epsilon)
        {
            score = (int)(Mathf.Pow(stars, 3) / time * 1200 * Mathf.Pow(addP, 1.2f) * diffcultScorePercent[difficultLevel]);
        }
        score = Mathf.Clamp(score, 0, 30000);
        return score;
    }


    //сохранение и загрузка данных

    void SaveGameAuto()
    {
        // Every progress change ends here. The local save comes first, then the cloud flag is
        // reset to unsynced, and a cloud save is tried only when signed in; SaveGpProcess sets the
        // flag back to 1 on success.
        SaveGameLocal();
        PlayerPrefs.SetInt("CloudSynch", 0);
        cloudSynch = 0;
        if (Social.localUser.authenticated)
        {
            SaveGameGP();
        }
    }
    /// <summary>
    /// Writes saveData encrypted to the persistent data path, with a key that includes the device
    /// identifier. An exception is only logged: the coin baseline, the shop's coin display and the
    /// first-save flag are still updated afterwards.
    /// </summary>
    public void SaveGameLocal()
    {
        try
        {
            SaveGame.Save<SaveData>("SaveGame.dat", saveData, true, ("YOUR_SAVE_PASSWORD") + SystemInfo.deviceUniqueIdentifier, new SaveGameJsonSerializer(), new SaveGameSimpleEncoder(), System.Text.Encoding.UTF8, SaveGamePath.PersistentDataPath);
        }
        catch (Exception e) {
            Debug.LogError(e);
        }
        lastSavedCoinsPlusTwo = saveData.coins + 2;
        moneyShop.UpdateCoins(saveData.coins);
        PlayerPrefs.SetInt("GameFirstSave", 0);
        firstLoad = 0;
    }
    /// <summary>
    /// A load exception returns before anything is copied, leaving saveData and loadedLocaly
    /// unchanged. On success the data is merged into the existing arrays, and the coin baseline is
    /// reset to the loaded balance.
    /// </summary>
    public void LoadGameLocal()
    {
        SaveData dat;
        try
        {
            dat = SaveGame.Load<SaveData>("SaveGame.dat", saveData, true, ("YOUR_SAVE_PASSWORD") + SystemInfo.deviceUniqueIdentifier, new SaveGameJsonSerializer(), new SaveGameSimpleEncoder(), System.Text.Encoding.UTF8, SaveGamePath.PersistentDataPath);
        }
        catch (Exception e)
        {
            return;
        }
        
        CheckSavedData(dat);

        loadedLocaly = true;
        lastSavedCoinsPlusTwo = saveData.coins + 2;
        moneyShop.UpdateCoins(saveData.coins);
    }

    /// <summary>
    /// Copies a loaded record into saveData, keeping saveData's array sizes. Arrays copy only as
    /// many entries as both hold, so a 30-level save into 60 slots fills the first 30 and leaves
    /// the rest. Null arrays are skipped, and the stars length also bounds times and difficult.
    /// </summary>
    void CheckSavedData(SaveData data)
    {
        saveData.coins = data.coins;
        saveData.ads = data.ads;

        saveData.killedAnts = data.killedAnts;
        saveData.killedBugs = data.killedBugs;
        saveData.killedSpiders = data.killedSpiders;

        saveData.cathedDebuffs = data.cathedDebuffs;

        saveData.buddyFound = data.buddyFound;

        saveData.gunLvl = data.gunLvl;
        saveData.ballLvl = data.ballLvl;


        if (data.stars != null && data.times != null)
        {
            if (data.stars.Length <= saveData.stars.Length)
            {
                for (int a = 0; a < data.stars.Length; a++)
                {
                    saveData.stars[a] = data.stars[a];
                    saveData.times[a] = data.times[a];
                    saveData.difficult[a] = data.difficult[a];
                }
            }
            else
            {
                for (int a = 0; a < saveData.stars.Length; a++)
                {
                    saveData.stars[a] = data.stars[a];
                    saveData.times[a] = data.times[a];
                    saveData.difficult[a] = data.difficult[a];
                }
            }
        }

        if (data.platforms != null)
        {
            if (data.platforms.Length <= saveData.platforms.Length)
            {
                for (int a = 0; a < data.platforms.Length; a++)
                {
                    saveData.platforms[a] = data.platforms[a];
                }
            }
            else
            {
                for (int a = 0; a < saveData.platforms.Length; a++)
                {
                    saveData.platforms[a] = data.platforms[a];
                }
            }
        }
    }


    /// <summary>
    /// Resumes paused menu music, or starts it if it was stopped.
    /// </summary>
    public void PlayMusic()
    {
        musicSource[0].UnPause();
        if (!musicSource[0].isPlaying)
            musicSource[0].Play();
    }
    public void StopMusic()
    {
        musicSource[0].Pause();
    }

    /// <summary>
    /// Switches to a looping level track. It selects the level snapshot, pauses the menu source so
    /// UnPause can resume it later, and restarts the level source with the new clip.
    /// </summary>
    public void SetLevelMusic(AudioClip clip)
    {
        musicSource[1].Stop();
        musicSource[1].clip = clip;
        levelMusic.TransitionTo(musicTransitionTime);
        musicSource[0].Pause(); // menu music
        musicSource[1].loop = true;
        musicSource[1].Play(); // level music        
    }

    /// <summary>
    /// Same as SetLevelMusic, but the clip plays once.
    /// </summary>
    public void PlaySingleLevelClip(AudioClip clip)
    {
        musicSource[1].Stop();
        musicSource[1].clip = clip;
        levelMusic.TransitionTo(musicTransitionTime);
        musicSource[0].Pause(); // menu music
        musicSource[1].loop = false;
        musicSource[1].Play(); // level music
    }

    private void PauseLevelMusic(bool state)
    {
        if (state)
            levelMenu.TransitionTo(musicTransitionTime);
        else
            levelMusic.TransitionTo(musicTransitionTime);
    }

    /// <summary>
    /// Opens the cloud save reading from the network only and writes saveData as UTF-8 JSON. The
    /// cloud is marked synced only after the commit succeeds. Both steps finish in callbacks, so
    /// this returns before anything is written.
    /// </summary>
    void SaveGpProcess()
    {
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

        OnScreenLog.instance.MyLog("GP save game called");

        savedGameClient.OpenWithAutomaticConflictResolution("SaveGame.dat", DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseOriginal, (SavedGameRequestStatus openStatus, ISavedGameMetadata openGame) =>
        {
            if (openStatus == SavedGameRequestStatus.Success)
            {
                OnScreenLog.instance.MyLog("GP save file opened");
                SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
                builder = builder.WithUpdatedDescription("Saved game at " + System.DateTime.Now);
                SavedGameMetadataUpdate updatedMetadata = builder.Build();
                savedGameClient.CommitUpdate(openGame, updatedMetadata, System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(saveData)), (SavedGameRequestStatus saveStatus, ISavedGameMetadata saveGame) =>
                {
                    if (saveStatus == SavedGameRequestStatus.Success)
                    {
                        OnScreenLog.instance.MyLog("GP game saved");
                        if(cloudSynch != 1)
                        {
                            PlayerPrefs.SetInt("CloudSynch", 1);
                            cloudSynch = 1;
                        }
                    }
                    else
                    {
                        OnScreenLog.instance.MyLog("GP save failed");
                    }
                });
            }
            else
            {
                OnScreenLog.instance.MyLog("GP save cannot open file");
            }
        });
    }

    /// <summary>
    /// Signs in first when needed; with a failed sign-in nothing is saved.
    /// </summary>
    void SaveGameGP()
    {
        if (!Social.localUser.authenticated)
        {
            OnScreenLog.instance.MyLog("GP authentication");
            Social.localUser.Authenticate((bool success, string str) =>
            {
                if (success)
                {
                    SaveGpProcess();
                    OnScreenLog.instance.MyLog("GP success - " + str);
                }
                else
                {
                    OnScreenLog.instance.MyLog("GP failed - " + str);
                }
            });
        }
        else
        {
            SaveGpProcess();
        }
    }

    /// <summary>
    /// Does nothing when not signed in. Otherwise it fetches the cloud copy and merges it with
    /// CheckSavedData. Once the open completes, purchasing is initialized and the shop enabled
    /// whether or not reading succeeded. When no local save exists yet, the cloud data is written
    /// locally and marked synced.
    /// </summary>
    void LoadGameGP()
    {
        if (Social.localUser.authenticated)
        {
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

            OnScreenLog.instance.MyLog("GP load game called");

            savedGameClient.OpenWithAutomaticConflictResolution("SaveGame.dat", DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseOriginal, (SavedGameRequestStatus openStatus, ISavedGameMetadata openGame) =>
            {
                if (openStatus == SavedGameRequestStatus.Success)
                {
                    OnScreenLog.instance.MyLog("GP load file opened");
                    savedGameClient.ReadBinaryData(openGame, (SavedGameRequestStatus loadStatus, byte[] data) =>
                    {
                        if (loadStatus == SavedGameRequestStatus.Success)
                        {
                            OnScreenLog.instance.MyLog("GP game readed");
                            try
                            {
                                OnScreenLog.instance.MyLog("parse json");
                                SaveData buf = JsonUtility.FromJson<SaveData>(System.Text.Encoding.UTF8.GetString(data));
                                OnScreenLog.instance.MyLog("check data");
                                CheckSavedData(buf);
                                lastSavedCoinsPlusTwo = saveData.coins + 2;
                                moneyShop.UpdateCoins(saveData.coins);
                                if(firstLoad == 1)
                                {
                                    SaveGameLocal();
                                    PlayerPrefs.SetInt("CloudSynch", 1);
                                    cloudSynch = 1;
                                }
                            }
                            catch (Exception e)
                            {
                                OnScreenLog.instance.MyLog("excepton");
                            }
                        }
                        else
                        {
                            OnScreenLog.instance.MyLog("GP load failed");
                        }
                        moneyShop.InitializePurchasing();
                        OnScreenLog.instance.MyLog("moneyShop Enabled");
                        moneyShopEnabled = true;
                    });
                }
                else
                {
                    moneyShop.InitializePurchasing();
                    OnScreenLog.instance.MyLog("GP load cannot open file");
                    OnScreenLog.instance.MyLog("moneyShop Enabled");
                    moneyShopEnabled = true;
                }
            });
        }
    }

    /// <summary>
    /// On success: local data not yet confirmed in the cloud re-reports achievements from the
    /// stored totals and is pushed up. With nothing loaded locally, the cloud copy is fetched, and
    /// that load enables the shop. Otherwise the shop is enabled here. A failed sign-in leaves the
    /// shop off.
    /// </summary>
    void AuthenticateGP()
    {
        if (!Social.localUser.authenticated)
        {
            OnScreenLog.instance.MyLog("GP authentication");
            ((GooglePlayGames.PlayGamesPlatform)Social.Active).Authenticate((bool success, string str) =>
            {
                if (success)
                {
                    if (cloudSynch == 0 && loadedLocaly && firstLoad != 1)
                    {
                        CheckGoldAchivements();
                        CheckLvlAchivements();
                        CheckOthAchivements(saveData.cathedDebuffs, saveData.killedAnts, saveData.killedBugs, saveData.killedSpiders);
                        BuddyCheck();
                        CheckTimeAchivements();
                        SaveGameGP();
                    }

                    if (!loadedLocaly)
                    {
                        LoadGameGP();
                    }
                    else
                    {
                        moneyShop.InitializePurchasing();
                        OnScreenLog.instance.MyLog("moneyShop Enabled");
                        moneyShopEnabled = true;
                    }
                    OnScreenLog.instance.MyLog("GP success - " + str);
                }
                else
                {
                    OnScreenLog.instance.MyLog("GP failed - " + str);
                }
            });
        }
    }

    public bool GetAuthState()
    {
        return Social.localUser.authenticated;
    }

    /// <summary>
    /// Reports the gold achievement once the restored balance reaches 500.
    /// </summary>
    void CheckGoldAchivements()
    {
        if (Social.localUser.authenticated)
        {
            CheckCoins();
            if (saveData.coins >= 500)
            {
                Achive("ACHIEVEMENT_ID_GOLD", 1f);
            }
        }
    }

    /// <summary>
    /// Reports progress as a fraction of a target for each counter that changed in this call: 50
    /// ants, 150 bugs, 150 debuffs and 100 spiders. For example, 75 ants gives 1.5, which Achive
    /// sends as 150.
    /// </summary>
    void CheckOthAchivements(int debuffs, int ants, int bugs, int spiders)
    {
        if (Social.localUser.authenticated)
        {
            if(debuffs > 0)
                Achive("ACHIEVEMENT_ID_DEBUFFS", saveData.cathedDebuffs / 150f);
            if (ants > 0)
                Achive("ACHIEVEMENT_ID_ANTS", saveData.killedAnts / 50f);
            if (bugs > 0)
                Achive("ACHIEVEMENT_ID_BUGS", saveData.killedBugs / 150f);
            if (spiders > 0)
                Achive("ACHIEVEMENT_ID_SPIDERS", saveData.killedSpiders / 100f);
        }
    }
    /// <summary>
    /// Looks only at levels with stars. A best time under 30 s reports the fast achievement, and
    /// any time of 300 s or more the slow one. With no starred level, min and max keep their start
    /// values, so neither is reported.
    /// </summary>
    void CheckTimeAchivements()
    {
        if (Social.localUser.authenticated)
        {
            float max = float.MinValue;
            float min = float.MaxValue;

            for (int a = 0; a < saveData.times.Length; a++)
            {
                if (saveData.stars[a] > 0)
                {
                    if (max < saveData.times[a])
                        max = saveData.times[a];
                    if (min > saveData.times[a])
                        min = saveData.times[a];
                }
            }

            if (min < 30)
                Achive("ACHIEVEMENT_ID_FAST_LEVEL", 1f);

            if (max >= 300)
                Achive("ACHIEVEMENT_ID_SLOW_LEVEL", 1f);
        }
    }
    /// <summary>
    /// Star sums are cumulative: the first 10 levels need 30, the first 20 need 60, and the first
    /// 29 need 57. Stars on index 59 report the season 2 achievement, so the per-level arrays must
    /// hold at least 60 entries.
    /// </summary>
    void CheckLvlAchivements()
    {
        if (Social.localUser.authenticated)
        {
            int sum = 0;
            for (int a = 0; a < 10; a++)
                sum += saveData.stars[a];
            if (sum >= 30)
                Achive("ACHIEVEMENT_ID_STARS_1", 1f);

            for (int a = 10; a < 20; a++)
                sum += saveData.stars[a];
            if (sum >= 60)
                Achive("ACHIEVEMENT_ID_STARS_2", 1f);

            for (int a = 20; a < 29; a++)
                sum += saveData.stars[a];
            if (sum >= 57)
                Achive("ACHIEVEMENT_ID_STARS_3", 1f);

            if (saveData.stars[59] > 0)
                AchiveSeason2();
        }
    }

    public void AchiveSeason2()
    {
        Achive("ACHIEVEMENT_ID_SEASON_2", 1f);
    }
    public void AchiveMachineGun()
    {
        Achive("ACHIEVEMENT_ID_MACHINE_GUN", 1f);
    }

    public void AchiveNinja()
    {
        Achive("ACHIEVEMENT_ID_NINJA", 1f);
    }

    /// <summary>
    /// Records the find in saveData without saving it; it is stored by the next SaveGameAuto.
    /// </summary>
    public void BuddyFound()
    {
        saveData.buddyFound = 1;
        BuddyCheck();
    }

    void BuddyCheck()
    {
        if (Social.localUser.authenticated)
        {
            if (saveData.buddyFound == 1)
            {
                Achive("ACHIEVEMENT_ID_BUDDY", 1f);
            }
        }
    }

    /// <summary>
    /// Play Games takes progress in percent, so percent is a fraction scaled by 100; the result
    /// callback ignores success.
    /// </summary>
    public void Achive(string achiveStr, float percent)
    {
        if (Social.localUser.authenticated)
        {
            Social.ReportProgress(achiveStr, percent*100, (bool success) => { });
        }
    }

    /// <summary>
    /// The float total is truncated to a whole score.
    /// </summary>
    public void UpdateScore(float newScore)
    {
        if (Social.localUser.authenticated)
        {
            Social.ReportScore((long)newScore, "LEADERBOARD_ID_SCORE", (bool success) => { });
        }
    }

    /// <summary>
    /// When not signed in, this only starts sign-in and the board is not shown afterwards.
    /// </summary>
    public void ShowLeaders()
    {
        OnScreenLog.instance.MyLog("Auth status  - " + Social.localUser.authenticated);
        if (Social.localUser.authenticated)
        {
            ((PlayGamesPlatform)Social.Active).ShowLeaderboardUI("LEADERBOARD_ID_SCORE");
            OnScreenLog.instance.MyLog("Achives showed?");
        }
        else
        {
            AuthenticateGP();
        }
    }

    public void ShowAchives()
    {
        OnScreenLog.instance.MyLog("Auth status  - " + Social.localUser.authenticated);
        if (Social.localUser.authenticated)
        {
            Social.ShowAchievementsUI();
            OnScreenLog.instance.MyLog("Achives showed?");
        }
        else
        {
            AuthenticateGP();
        }
    }

    /// <summary>
    /// Menu scenes go back to the menu snapshot and resume menu music; build index 0 is the main
    /// menu.
    /// </summary>
    public void LoadMainMenu()
    {
        menuMusic.TransitionTo(musicTransitionTime);
        musicSource[1].Pause(); // level music
        musicSource[0].UnPause(); // menu music
        Load(0);
    }

    /// <summary>
    /// Build index 1 is the map menu.
    /// </summary>
    public void LoadMapMenu()
    {
        menuMusic.TransitionTo(musicTransitionTime);
        musicSource[1].Pause(); // level music
        musicSource[0].UnPause(); // menu music
        Load(1);
    }

    /// <summary>
    /// Levels 1 to maxLvl go to build index lvlNum + lvlsOffset, so level 3 with offset 1 loads
    /// index 4. Any other number falls back to the map menu.
    /// </summary>
    public void LoadLevel(int lvlNum)
    {
        if (lvlNum > 0 && lvlNum <= maxLvl)
        {
            Load(lvlNum + lvlsOffset);
        }
        else
        {
            LoadMapMenu();
        }
    }


    GameObject loadingScreen;
    Slider progressBar;

    /// <summary>
    /// Shows the loading screen with an empty bar before the asynchronous load starts.
    /// </summary>
    void Load(int sceneNum)
    {
        loadingScreen.SetActive(true);
        progressBar.value = 0;
        StartCoroutine(LoadRoutine(sceneNum));
    }

    /// <summary>
    /// Reverse of the mapping in LoadLevel. With offset 1, the map menu gives 0 and the main menu
    /// -1, so only levels come out above 0.
    /// </summary>
    public int GetActLevel()
    {
        return SceneManager.GetActiveScene().buildIndex - lvlsOffset;
    }

    /// <summary>
    /// Uses real-time waits so loading still moves on while Time.timeScale is 0. The bar shows
    /// AsyncOperation.progress, refreshed every 10 ms.
    /// </summary>
    IEnumerator LoadRoutine(int sceneNum)
    {
        yield return new WaitForSecondsRealtime(0.1f);

        AsyncOperation ao = SceneManager.LoadSceneAsync(sceneNum, LoadSceneMode.Single);

        while (!ao.isDone)
        {
            progressBar.value = ao.progress;
            yield return new WaitForSecondsRealtime(0.01f);
        }

        ao.allowSceneActivation = true;

        yield return null;
    }

    /// <summary>
    /// Clears pauses left over from the previous scene and hides the loading screen.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        UnpauseGame();
        loadingScreen.SetActive(false);
    }

    /// <summary>
    /// Losing focus pauses both music sources; on return, only the source for the current scene
    /// kind resumes.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            if (GetActLevel() > 0)
            {
                musicSource[1].UnPause(); // level music
            }
            else
            {
                musicSource[0].UnPause(); // menu music
            }
        }
        else
        {
            musicSource[0].Pause(); // menu music
            musicSource[1].Pause(); // level music
        }
    }
}
