/*
 * Runs the main menu. It switches between the main, settings and shop panels, shows the rate-us
 * popup on the second start, and forwards menu buttons to GlobalCtrl for loading levels, saving,
 * leaderboards and achievements.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuCtrl : MonoBehaviour {

    public GameObject mainPanel;
    public GameObject settingsPanel;
    public GameObject shopPanel;
    public GameObject rateUs;
    
    // Use this for initialization
    void Start () {
        ShowMain();
        if (GlobalCtrl.instance.startsCounter == 2)
            rateUs.SetActive(true);
        else
            rateUs.SetActive(false);

    }

    public void Rate()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.PrireNor.BugsBallnoid");
        rateUs.SetActive(false);
    }

    public void CloseRateUs()
    {
        rateUs.SetActive(false);
    }
    
    public void TestStars(int stars)
    {
    }

    public void LoadStars()
    {
        GlobalCtrl.instance.LoadGameLocal();
        
    }

    public void SaveStars()
    {
        GlobalCtrl.instance.SaveGameLocal();
    }

    public void ShowLeaders()
    {
        GlobalCtrl.instance.ShowLeaders();
    }

	public void ShowAchives(){
		GlobalCtrl.instance.ShowAchives();
	}

    public void PlayBut()
    {
        // Resumes the last played level, or level 1 when nothing is saved. A stored level above
        // maxLvl sends the player to the level map instead.
        int lastLvl = PlayerPrefs.GetInt("LastPlayedLvl", 1);
        if (lastLvl <= GlobalCtrl.instance.maxLvl)
            GlobalCtrl.instance.LoadLevel(lastLvl);
        else
            GlobalCtrl.instance.LoadMapMenu();
    }

    public void LevelBut()
    {
        GlobalCtrl.instance.LoadMapMenu();
    }
    
    public void QuitBut()
    {
        Application.Quit();
    }
    
    /// <summary>
    /// Each of the three panel methods leaves exactly one of mainPanel, settingsPanel and shopPanel
    /// active.
    /// </summary>
    public void ShowSettings()
    {
        settingsPanel.SetActive(true);
        mainPanel.SetActive(false);
        shopPanel.SetActive(false);
    }

    public void ShowMain()
    {
        mainPanel.SetActive(true);
        settingsPanel.SetActive(false);
        shopPanel.SetActive(false);
    }

    public void ShowShop()
    {
        mainPanel.SetActive(false);
        settingsPanel.SetActive(false);
        shopPanel.SetActive(true);
    }
}
