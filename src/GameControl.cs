/*
 * Runs one ball-and-brick level. It finds its parts by child index, writes the start dialog text,
 * hands out balls, and each frame drives timed brick moves and boss spawns and decides whether the
 * level is won or lost. Other objects report progress through WinTriggerPush/Pull, StateChanged,
 * CollectCoin and AntBuilderSquashed. StateChanged sets a victory flag that Update turns into a
 * slow pause and then the Victory coroutine. Winning or losing pauses through GlobalCtrl, records
 * results with UpdateStars after a real-time delay, and blocks menu buttons through menuEnable
 * until then. Retrying or moving on may first show an ad and wait for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class GameControl : MonoBehaviour
{
    public float bossSpawnDelay = 5f;
    public bool testWin;
    public bool testLoose;
    public GameObject floatTextPref;

    /// <summary>
    /// Seconds of scaled time counted only while the game is running; StartNewGame resets it, and
    /// it feeds the win result.
    /// </summary>
    [SerializeField]
    private float playTime = 0;
    public bool infinityGame;

    /// <summary>
    /// Interval in seconds between brick moves; brickMoveCount limits how many moves happen in one
    /// game.
    /// </summary>
    public float brickMoveTime;
    public int brickMoveCount;

    public Vector3 brickMoveDelta;

    /// <summary>
    /// False while DelayedLoose or Victory is recording results; NextLvl, TryAgain and ToMainMenu
    /// do nothing until it is true again.
    /// </summary>
    private bool menuEnable = true;

    [Header("Win Conditions")]
    public bool toWinBricks;
    public bool toWinWorms;
    public bool toWinTriggers;
    public int triggersNumToWin;
    /// <summary>
    /// Scales Time.unscaledDeltaTime in the SlowPause call made every frame after a win.
    /// </summary>
    public float pauseSpeed = 2f;
    public AudioClip levelMusic;
    public GameObject hints;

    private LooseMenu looseMenu;
    private WonMenu wonMenu;
    private PauseMenu pauseMenu;

    /// <summary>
    /// Base interval to the next boss spawn; each scheduled spawn adds a random offset within plus
    /// or minus bossSpawnTimeDelta.
    /// </summary>
    public float bossSpawnTime;
    public float bossSpawnTimeDelta;

    private float brickMoveActTime;
    private int brickMoveActCount;

    private GameObject startDialog;
    private GameObject balls;
    private BrickSpawn bricks;
    private PlayerController player;
    private BossSpawn bosses;
    private BallSpawn ballsLeft;
    private GameObject bonusses;
    private GameObject other;
    private DownArrowsCtrl downArrows;
    private bool needNewBall;
    private bool gameRunned;
    private GameObject Ball;
    private int collectedCoins;
    private int actLvl;
    private Text startText;
    private Text levelText;
    private Button startButton;

    private Canvas canv;

    private Transform inGameMenus;

    private SpiderSpawner spiders;


    /// <summary>
    /// Count of win triggers currently pushed, compared with triggersNumToWin.
    /// </summary>
    private int winTriggers;

    private bool victory;

    private float nextBossSpawnTime;

    /// <summary>
    /// True while a BossSpawn call is pending through Invoke, so Update schedules only one at a
    /// time.
    /// </summary>
    private bool bossSpawnTrigger;

    private int SquashedAnts;

    private void Awake()
    {
        // The scene needs an object tagged InGameMenus whose third child holds the PauseMenu.
        inGameMenus = GameObject.FindGameObjectWithTag("InGameMenus").transform;
        pauseMenu = inGameMenus.GetChild(2).GetComponent<PauseMenu>();
    }

    void Start()
    {
        brickMoveActCount = 0;

        canv = GetComponent<Canvas>();
        canv.worldCamera = Camera.main;

        // Children 0 and 1 of the same menu holder carry the lose and win menus.
        looseMenu = inGameMenus.GetChild(0).GetComponent<LooseMenu>();
        wonMenu = inGameMenus.GetChild(1).GetComponent<WonMenu>();

        downArrows = FindObjectOfType<DownArrowsCtrl>();

        downArrows.HideArrows();

        actLvl = GlobalCtrl.instance.GetActLevel();
        PlayerPrefs.SetInt("LastPlayedLvl", actLvl);

        
        if (levelMusic != null)
        {
            GlobalCtrl.instance.SetLevelMusic(levelMusic);
        }

        // The level's own children are read by fixed index 0 to 8, so reordering them in the
        // hierarchy breaks every lookup below.
        startDialog = GetComponent<RectTransform>().GetChild(0).gameObject;
        balls = GetComponent<RectTransform>().GetChild(1).gameObject;
        bricks = GetComponent<RectTransform>().GetChild(2).GetComponent<BrickSpawn>();
        player = GetComponent<RectTransform>().GetChild(3).GetComponent<PlayerController>();
        bosses = GetComponent<RectTransform>().GetChild(4).GetComponent<BossSpawn>();
        ballsLeft = GetComponent<RectTransform>().GetChild(5).GetComponent<BallSpawn>();
        bonusses = GetComponent<RectTransform>().GetChild(6).gameObject;
        other = GetComponent<RectTransform>().GetChild(7).gameObject;
        spiders = GetComponent<RectTransform>().GetChild(8).GetComponent<SpiderSpawner>();

        levelText = startDialog.transform.GetChild(0).GetComponent<Text>();
        startText = startDialog.transform.GetChild(1).GetComponent<Text>();

        levelText.font = Localizer.instance.GetLocalizedFont();
        // Rounds to the nearest size: 30 at scale 1.25 gives 37.5 + 0.5, truncated to 38.
        levelText.fontSize = (int) (levelText.fontSize * Localizer.instance.GetLocalizedScale() + 0.5f);
        levelText.lineSpacing = levelText.lineSpacing * Localizer.instance.GetLocalizedScale();

        startText.font = Localizer.instance.GetLocalizedFont();
        startText.fontSize = (int) (startText.fontSize * Localizer.instance.GetLocalizedScale() + 0.5f);
        startText.lineSpacing = startText.lineSpacing * Localizer.instance.GetLocalizedScale();

        startButton = startDialog.transform.GetChild(2).GetComponent<Button>();
        startButton.onClick.AddListener(() => { TouchNew(); });

        // Invoke runs on scaled time, so the first StartNewGame comes about 0.1 s after Start.
        Invoke("LateStart", 0.1f);
        if (hints != null)
        {
            // The hint appears only the first time a level is played; the per-level PlayerPrefs
            // key remembers it.
            if (PlayerPrefs.GetInt("hint" + actLvl + "showed", 0) != 1)
            {
                hints.SetActive(true);
                PlayerPrefs.SetInt("hint" + actLvl + "showed", 1);
            }
        }

        // The buddy appears only on level buddyLoacation + 1, and only while it has not been
        // found.
        if (actLvl - 1 == GlobalCtrl.instance.buddyLoacation && GlobalCtrl.instance.saveData.buddyFound == 0)
        {
            Instantiate(Resources.Load("Buddy", typeof(GameObject)), transform);
        }
    }

    void LateStart()
    {
        StartNewGame();
        startDialog.SetActive(true);
    }

    public void WinTriggerPush()
    {
        winTriggers++;

        StateChanged();
    }

    public void WinTriggerPull()
    {
        winTriggers--;

        StateChanged();
    }

    public void StateChanged()
    {
        // Each enabled goal must be met, and a disabled goal counts as met, so with no goal
        // enabled the first call already sets victory. Infinity games never win here; they end
        // when the balls run out.
        if (!infinityGame)
        {
            if (bricks.GetBricksLeft() <= 0 || !toWinBricks)
            {
                if (bosses.GetBossesLeft() <= 0 || !toWinWorms)
                {
                    if (winTriggers >= triggersNumToWin || !toWinTriggers)
                    {
                        // Only flags the win; Update performs the slowdown and opens the menu.
                        victory = true;

                    }
                }
            }
        }
    }

    public void CollectCoin(int value)
    {
        collectedCoins += value;
        player.UpdateCoins(collectedCoins);
    }

    void Update()
    {
        // Escape is ignored while the shop is open; otherwise it toggles the pause menu.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!GlobalCtrl.instance.IsShopOpened())
            {
                if (GlobalCtrl.instance.IsGamePaused(GlobalCtrl.PauseFlags.GameMenu))
                {
                    Unpause();
                }
                else
                {
                    PauseMenu();
                }
            }
        }

        if (testWin)
        {
            victory = true;
            testWin = false;
        }

        // While victory is set, SlowPause runs every frame. The Victory coroutine starts only once
        // timeScale is effectively zero, and clearing the flag makes it start once.
        if (victory)
        {
            if (Time.timeScale < float.Epsilon)
            {
                StartCoroutine(Victory());
                victory = false;
            }
            GlobalCtrl.instance.SlowPause(Time.unscaledDeltaTime * pauseSpeed, GlobalCtrl.PauseFlags.StartMenu);
        }

        if (testLoose)
        {
            LooseMenu();
            testLoose = false;
        }

        if (gameRunned)
        {
            playTime += Time.deltaTime;
            // Brick timer: with brickMoveTime 10 and brickMoveCount 3, the bricks shift by
            // brickMoveDelta after about 10, 20 and 30 s of running play. The warning arrows show
            // during the last 4 s before each move.
            if (brickMoveActCount > 0)
            {
                if (brickMoveActTime > 0)
                {
                    brickMoveActTime -= Time.deltaTime;
                    if (brickMoveActTime - 4 < 0)
                    {
                        downArrows.ShowArrows();
                    }
                }
                else
                {
                    brickMoveActTime = brickMoveTime;
                    brickMoveActCount--;
                    downArrows.HideArrows();
                    bricks.MoveBrick(brickMoveDelta);
                }
            }
        }

        // The spider spawner runs only while a ball is in play.
        if (spiders)
        {
            spiders.SetSpawnerEnable(gameRunned);
        }

        // No ball is on the field. If the stock is empty and play was running, the level is lost,
        // or won in infinity mode; otherwise a fresh ball is placed. Either way play stops until
        // the next launch.
        if (balls.transform.childCount == 0)
        {
            if (ballsLeft.GetBallsLeft() <= 0)
            {
                if (gameRunned)
                {
                    if (!infinityGame)
                    {
                        LooseMenu();
                    }
                    else
                    {
                        victory = true;
                    }
                }
            }
            else
            {
                TakeNewBall();
            }
            gameRunned = false;
        }

        if (gameRunned)
        {
            // A boss is scheduled when none is on the field, or when the timer has passed, bosses
            // remain and fewer than 4 are on the field. The spawn itself happens bossSpawnDelay
            // seconds later.
            if (bosses.GetBossesInGame() <= 0 || (nextBossSpawnTime < Time.time && bosses.GetBossesLeft() > 0 && bosses.GetBossesInGame() < 4))
            { 
                if (!bossSpawnTrigger)
                {
                    bossSpawnTrigger = true;
                    Invoke("BossSpawn", bossSpawnDelay);

                    nextBossSpawnTime = Time.time + bossSpawnTime + UnityEngine.Random.Range(-bossSpawnTimeDelta, bossSpawnTimeDelta);
                }
            }
        }
    }

    /// <summary>
    /// Called by name through Invoke; clearing the flag lets Update schedule the next spawn.
    /// </summary>
    void BossSpawn()
    {
        bosses.Spawn();
        bossSpawnTrigger = false;
    }


    /// <summary>
    /// Start button handler: it enables control, starts the run, sends LaunchBall to every ball
    /// under the balls holder and hides the dialog.
    /// </summary>
    public void TouchNew()
    {
        if (needNewBall)
        {
            TakeNewBall();
        }
        else
        {
            player.disableControl = false;
            gameRunned = true;
            for (int i = 0; i < balls.transform.childCount; ++i)
            {
                balls.transform.GetChild(i).SendMessage("LaunchBall");
            }
            startDialog.SetActive(false);
        }
    }

    /// <summary>
    /// Takes one ball from the stock through ballsLeft.Spawn and instantiates it under the balls
    /// holder. It then shows the start dialog, with control disabled until TouchNew.
    /// </summary>
    private void TakeNewBall()
    {
        player.disableControl = true;
        player.Respawn();
        needNewBall = false;

        GameObject takedBall = ballsLeft.Spawn();
        Ball = Instantiate(takedBall, balls.transform.position, Quaternion.identity, balls.transform);
        Ball.SetActive(true);

        startDialog.SetActive(true);
    }

    /// <summary>
    /// Works like TakeNewBall but uses a ball the caller supplies. It also restores the music,
    /// hides the lose and pause menus and clears both pause flags, so a lost game can go on.
    /// </summary>
    public void TakeAdditionalBall(GameObject takedBall)
    {
        player.disableControl = true;
        player.Respawn();
        needNewBall = false;


        Ball = Instantiate(takedBall, balls.transform.position, Quaternion.identity, balls.transform);

        Ball.SetActive(true);

        startDialog.SetActive(true);

        if (levelMusic != null)
        {
            GlobalCtrl.instance.SetLevelMusic(levelMusic);
        }

        looseMenu.Hide();
        
        pauseMenu.Hide();

        GlobalCtrl.instance.UnpauseGame(GlobalCtrl.PauseFlags.GameMenu);
        GlobalCtrl.instance.UnpauseGame(GlobalCtrl.PauseFlags.StartMenu);

        startDialog.SetActive(true);
    }



    /// <summary>
    /// Resets the level to its starting state: timers, coins, goal text, counters, every spawner
    /// and the player. It then places the first ball.
    /// </summary>
    void StartNewGame()
    {
        brickMoveActTime = brickMoveTime;
        brickMoveActCount = brickMoveCount;
        downArrows.HideArrows();

        player.transform.GetChild(0).GetComponent<PlatformSkinner>().UpdateSkin(GlobalCtrl.instance.GetChosenPlatform() + 1);
        collectedCoins = 0;
        player.UpdateCoins(collectedCoins);
        levelText.text = string.Empty + Localizer.instance.GetLocalizedValue("txt LevelNum") + " " + actLvl;
        if (infinityGame)
        {
            startText.text = Localizer.instance.GetLocalizedValue("task Survive");
        }
        else
        {
            startText.text = string.Empty;
            // The goal list gets one localized line for each enabled win condition.
            if (toWinBricks == true)
            {
                startText.text += Localizer.instance.GetLocalizedValue("task Bricks") + "\n";
            }
            if (toWinWorms == true)
            {
                startText.text += Localizer.instance.GetLocalizedValue("task Worms") + "\n";
            }
            if (toWinTriggers == true)
            {
                startText.text += Localizer.instance.GetLocalizedValue("task Blocks");
            }
        }

        winTriggers = 0;
        playTime = 0;

        gameRunned = false;
        startDialog.SetActive(true);
        // Destroy takes effect at the end of the frame, so child indices stay valid during these
        // loops.
        for (int i = 0; i < balls.transform.childCount; ++i)
        {
            Destroy(balls.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < bonusses.transform.childCount; ++i)
        {
            Destroy(bonusses.transform.GetChild(i).gameObject);
        }
        // SendMessage requires a receiver by default, so each child of this holder must handle
        // Respawn.
        for (int i = 0; i < other.transform.childCount; ++i)
        {
            other.transform.GetChild(i).SendMessage("Respawn");
        }

        ballsLeft.Respawn();
        player.Respawn();
        bosses.Respawn(infinityGame);
        bricks.Respawn(infinityGame);

        // Checks the goals once for the fresh state before the first ball is placed.
        StateChanged();
        TakeNewBall();

        if (spiders)
        {
            spiders.KillPopulation();
        }
    }

    public void NextLvl()
    {
        if (menuEnable)
        {
            StartCoroutine(WaitForAdsNext());
        }
    }

    IEnumerator WaitForAdsNext()
    {
        WaitForSecondsRealtime timer = new WaitForSecondsRealtime(0.1f);
        int waitcnt = 0;

        // The ad chance rises as fewer balls remain. The threshold is 1.2 − (2 − left) × 0.4: with
        // 2 left (1.2) no ad, with 1 left (0.8) about 20%, with 0 left (0.4) about 60%. No ad is
        // shown during the first-time window.
        if (UnityEngine.Random.Range(0.0f, 1.0f) >= 1.2f - (2 - ballsLeft.GetBallsLeft()) * 0.4f && !FirstTimeCheck())
        {
            Advertising.instance.ShowAd();
            // Waits for the ad in 0.1 s real-time steps and gives up after 300 steps, about 30 s.
            while (!Advertising.instance.IsShowEnded() && waitcnt < 300)
            {
                waitcnt++;
                yield return timer;
            }
        }

        // After the last level the map menu loads instead.
        if (actLvl < GlobalCtrl.instance.maxLvl)
        {
            GlobalCtrl.instance.LoadLevel(actLvl + 1);
        }
        else
        {
            GlobalCtrl.instance.LoadMapMenu();
        }


        yield return null;
    }

    public void TryAgain()
    {
        if (menuEnable)
        {

            if (levelMusic != null)
            {
                GlobalCtrl.instance.SetLevelMusic(levelMusic);
            }

            looseMenu.Hide();
            wonMenu.Hide();

            StartCoroutine(WaitForAdsAgain());
        }
    }

    /// <summary>
    /// True when GlobalCtrl.firstTime lies within the past 0.03 days, about 43 minutes; during that
    /// window no ads are shown.
    /// </summary>
    private bool FirstTimeCheck()
    {
        return GlobalCtrl.instance.firstTime <= DateTime.Now && DateTime.Now.AddDays(-0.03) < GlobalCtrl.instance.firstTime;
    }

    IEnumerator WaitForAdsAgain()
    {
        WaitForSecondsRealtime timer = new WaitForSecondsRealtime(0.1f);
        int waitcnt = 0;
        // Half of all retries show an ad, with the same first-time exemption and the same 30 s
        // wait limit.
        if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f && !FirstTimeCheck())
        {
            Advertising.instance.ShowAd();
            while (!Advertising.instance.IsShowEnded() && waitcnt < 300)
            {
                waitcnt++;
                yield return timer;
            }
        }
        pauseMenu.Hide();
        // Clears the StartMenu pause set by the lose or win path before the level restarts.
        GlobalCtrl.instance.UnpauseGame(GlobalCtrl.PauseFlags.StartMenu);
        StartNewGame();
        yield return null;
    }

    public void ToMainMenu()
    {
        if (menuEnable)
        {
            GlobalCtrl.instance.LoadMainMenu();
        }
    }

    /// <summary>
    /// Only hides the menu; PauseHidden clears the GameMenu pause flag separately.
    /// </summary>
    public void Unpause()
    {
        pauseMenu.Hide();
    }

    public void PauseHidden()
    {
        GlobalCtrl.instance.UnpauseGame(GlobalCtrl.PauseFlags.GameMenu);
    }

    public void LooseMenu()
    {
        StartCoroutine(DelayedLoose());
    }

    /// <summary>
    /// Shows the lose menu and pauses. After 1.1 s of real time, since the game clock is paused, it
    /// records a zero-star result with the player, boss and spider tallies, then resets those
    /// tallies so a retry starts from zero.
    /// </summary>
    IEnumerator DelayedLoose()
    {
        menuEnable = false;
        looseMenu.Loose();
        GlobalCtrl.instance.PauseGame(GlobalCtrl.PauseFlags.StartMenu);

        yield return new WaitForSecondsRealtime(1.1f);

        GlobalCtrl.instance.UpdateStars(actLvl, 0, 0, 0, player.GetCathedDebuffs(), SquashedAnts, bosses.GetBossesKilled(), spiders ? spiders.GetSquashedSpiders() : 0);

        SquashedAnts = 0;
        bosses.ResetBossesKilled();
        player.ResetCathedDebuffs();
        if (spiders)
        {
            spiders.ResetSquashedSpiders();
        }
        menuEnable = true;
        yield return null;
    }

    public void AntBuilderSquashed()
    {
        SquashedAnts++;
    }

    /// <summary>
    /// Stars default to balls left plus one, so two unused balls give 3 stars.
    /// </summary>
    IEnumerator Victory()
    {
        menuEnable = false;
        int levelStars = ballsLeft.GetBallsLeft() + 1;
        int prevousScore = GlobalCtrl.instance.GetSavedScore(actLvl);
        float resultTime = playTime;

        // Coins still lying on the field are caught and credited before the win menu shows the
        // total.
        for (int i = 0; i < bonusses.transform.childCount; ++i)
        {
            BonusScript b = bonusses.transform.GetChild(i).GetComponent<BonusScript>();
            if (b != null && b.bonus == BonusScript.BonusType.Coin)
            {
                b.Catch();
                CollectCoin(b.coinCost);
            }
        }
        // Infinity mode scores by survival: 1 star, 2 after 300 s, 3 after 600 s. The result is
        // 1500 / playTime^0.3 with playTime floored at 5, so 600 s gives about 220 and 5 s about
        // 926.
        if (infinityGame)
        {
            levelStars = 1;
            if (playTime > 300f)
            {
                levelStars = 2;
            }
            if (playTime > 600f)
            {
                levelStars = 3;
            }
            if (playTime > 5)
            {
                resultTime = 1500 / Mathf.Pow(playTime, 0.3f);
            }
            else
            {
                resultTime = 1500 / Mathf.Pow(5, 0.3f);
            }
        }

        wonMenu.Victory(levelStars, resultTime, prevousScore, actLvl, collectedCoins);
        GlobalCtrl.instance.PauseGame(GlobalCtrl.PauseFlags.StartMenu);

        // Stats are saved after 2.6 s of real time, and LastPlayedLvl moves on to the next level.
        yield return new WaitForSecondsRealtime(2.6f);

        GlobalCtrl.instance.UpdateStars(actLvl, (byte)levelStars, resultTime, collectedCoins, player.GetCathedDebuffs(), SquashedAnts, bosses.GetBossesKilled(), spiders ? spiders.GetSquashedSpiders() : 0);

        SquashedAnts = 0;
        bosses.ResetBossesKilled();
        player.ResetCathedDebuffs();
        if (spiders)
        {
            spiders.ResetSquashedSpiders();
        }

        PlayerPrefs.SetInt("LastPlayedLvl", actLvl + 1);
        menuEnable = true;
        yield return null;
    }
    public void PauseMenu()
    {
        // Opens only while time is running, so it cannot stack on a win, a loss or another pause;
        // the game pauses only if Show accepts.
        if (Time.timeScale > float.Epsilon)
        {
            if (pauseMenu.Show())
            {
                GlobalCtrl.instance.PauseGame(GlobalCtrl.PauseFlags.GameMenu);
                menuEnable = true;
            }
        }
    }

    /// <summary>
    /// Does nothing until GlobalCtrl is initialized. Losing focus sets a GameMenu pause if nothing
    /// else has paused the game. On regaining focus, a GameMenu pause brings up the pause menu so
    /// play resumes from there.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (!GlobalCtrl.instance.initialized)
        {
            return;
        }

        if (hasFocus)
        {
            if (GlobalCtrl.instance.IsGamePaused(GlobalCtrl.PauseFlags.GameMenu))
            {
                if (pauseMenu.Show())
                {
                    GlobalCtrl.instance.PauseGame(GlobalCtrl.PauseFlags.GameMenu);
                    menuEnable = true;
                }
            }
        }
        else
        {
            if (!GlobalCtrl.instance.IsGamePaused())
            {
                GlobalCtrl.instance.PauseGame(GlobalCtrl.PauseFlags.GameMenu);
            }

        }
    }

    /// <summary>
    /// Same handling when the app is suspended and resumed.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!GlobalCtrl.instance.initialized)
        {
            return;
        }


        if (!pauseStatus)
        {
            if (GlobalCtrl.instance.IsGamePaused(GlobalCtrl.PauseFlags.GameMenu))
            {
                if (pauseMenu.Show())
                {
                    GlobalCtrl.instance.PauseGame(GlobalCtrl.PauseFlags.GameMenu);
                    menuEnable = true;
                }
            }
        }
        else
        {
            if (!GlobalCtrl.instance.IsGamePaused())
            {
                GlobalCtrl.instance.PauseGame(GlobalCtrl.PauseFlags.GameMenu);
            }
        }
    }
}
