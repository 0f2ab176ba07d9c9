/*
 * Builds the level-select grid for each season from saved progress and lets the player page
 * between seasons. Start fills the grids of seasons 0 and 1, then shows season 0. UpdateLevelMap
 * walks a season's rows of ten buttons; it labels each one, wires its click to LoadLevel, and
 * locks, colours and stars it from GlobalCtrl's maxLvl and saved star counts. ButBack and ButNext
 * move selectedSeason and call ChangeSeason, which leaves exactly one season object active.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelMapCtrl : MonoBehaviour {

    public GameObject[] seasons;
    public GameObject[] levels;
    /// <summary>
    /// Zero-based number of each season's first level, indexed like levels. A button's level number
    /// is row * 10 + column + this offset.
    /// </summary>
    public int[] seasonFirstLvlNum;
    public Color lockedColor;

    int selectedSeason = 0;

    public AnimationClip NextLvlAnimaton;
    private Animation anim;
    public GameObject nextBut;
    public GameObject prevBut;

    // Use this for initialization
    void Start () {
        UpdateLevelMap(0);
        UpdateLevelMap(1);
        ChangeSeason(0);
        
    }

    void UpdateLevelMap(int seasonNum)
    {
        bool locked = true;
        bool nextLocked = false;
        int stars = 0;
        // Starts at the season's first button, so if that level is locked, that button is the one
        // that gets the highlight animation.
        Transform nextTransform = levels[seasonNum].transform.GetChild(0).GetChild(0);

        for (int r = 0; r < levels[seasonNum].transform.childCount; r++)
        {
            Transform row = levels[seasonNum].transform.GetChild(r);
            for (int l = 0; l < 10; l++)
            {
                // For example, with an offset of 30, row 1 column 2 gives 42. That button is
                // labelled 43 and loads level 43.
                int lvlNum = r * 10 + l + seasonFirstLvlNum[seasonNum];
                Transform lvl = row.GetChild(l);
                lvl.GetChild(0).GetComponent<Text>().text = "" + (lvlNum+1);
                // lvlNum is declared inside the loop, so each listener captures its own value
                // rather than the last one.
                lvl.GetComponent<Button>().onClick.AddListener(() => { LoadLevel(lvlNum + 1); });
                // A later level opens only when it is below maxLvl and the level before it has at
                // least one star. The first level of a season only needs to be below maxLvl.
                if (lvlNum > seasonFirstLvlNum[seasonNum])
                {
                    if (lvlNum < GlobalCtrl.instance.maxLvl && GlobalCtrl.instance.saveData.stars[lvlNum-1] > 0)
                        locked = false;
                    else
                        locked = true;
                }
                else
                    locked = lvlNum >= GlobalCtrl.instance.maxLvl;

                if (locked)
                {
                    lvl.GetComponent<Button>().interactable = false;
                    lvl.GetComponent<Image>().color = lockedColor;
                    lvl.GetChild(0).GetComponent<Text>().color = lockedColor;
                    lvl.GetChild(1).gameObject.SetActive(true);
                    lvl.GetChild(2).GetChild(0).gameObject.SetActive(false);
                    lvl.GetChild(2).GetChild(1).gameObject.SetActive(false);
                    lvl.GetChild(2).GetChild(2).gameObject.SetActive(false);
                }
                else
                {
                    lvl.GetComponent<Button>().interactable = true;
                    lvl.GetComponent<Image>().color = Color.white;
                    lvl.GetChild(0).GetComponent<Text>().color = Color.white;
                    lvl.GetChild(1).gameObject.SetActive(false);
                    stars = GlobalCtrl.instance.saveData.stars[lvlNum];
                    // A saved count of 2 shows the first two star icons and hides the third.
                    lvl.GetChild(2).GetChild(0).gameObject.SetActive((stars > 0));
                    lvl.GetChild(2).GetChild(1).gameObject.SetActive((stars > 1));
                    lvl.GetChild(2).GetChild(2).gameObject.SetActive((stars > 2));
                }

                // When an open level is followed by a locked one, the open button is animated,
                // marking the last playable level.
                if (!nextLocked && locked)
                {
                    AddAnimation(nextTransform.gameObject);
                }

                nextTransform = lvl;
                nextLocked = locked;
            }
        }
    }
    
    public void ButBack()
    {
        // On the first season, the back button leaves for the main menu instead.
        if (selectedSeason > 0)
        {
            selectedSeason -= 1;
            ChangeSeason(selectedSeason);
        }
        else
        {
            GlobalCtrl.instance.LoadMainMenu();
        }
    }

    public void ButNext()
    {
        // Stops at the last season, so extra presses do nothing.
        if (selectedSeason < seasons.Length-1)
        {
            selectedSeason += 1;
            ChangeSeason(selectedSeason);
        }
    }

    void ChangeSeason(int season)
    {
        for (int s = 0; s < seasons.Length; s++)
        {
            seasons[s].SetActive(season == s);
        }
    }

    void AddAnimation(GameObject obj)
    {
        // Each call attaches a new Animation component that plays the clip at once; anim keeps
        // only the latest one.
        anim = obj.AddComponent<Animation>();
        anim.playAutomatically = true;
        anim.AddClip(NextLvlAnimaton, "LavelGraves");
        anim.clip = anim.GetClip("LavelGraves");
        anim.Play();
    }

    public void LoadLevel(int lvl)
    {
        GlobalCtrl.instance.LoadLevel(lvl);
    }
    
}
