using UnityEngine;
using UnityEngine.UI;

// Scene: child 0 is the holder, hidden until Victory. The holder's children: 0, 1, 2 the stars,
// 3 the score Text, 4 the new record Text, 5 the coins Text, then the buttons whose onClick
// call NextLvl, TryAgain and ToMainMenu. music is the clip played on victory.
public class WonMenu : MonoBehaviour
{
    public AudioClip music;

    GameObject holder;
    GameObject[] stars = new GameObject[3];
    Text scoreText;
    Text recordText;
    Text coinsText;

    void Awake()
    {
        holder = transform.GetChild(0).gameObject;
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i] = holder.transform.GetChild(i).gameObject;
        }
        scoreText = holder.transform.GetChild(3).GetComponent<Text>();
        recordText = holder.transform.GetChild(4).GetComponent<Text>();
        coinsText = holder.transform.GetChild(5).GetComponent<Text>();
    }

    public void Victory(int starsWon, float time, int previousScore, int level, int coins)
    {
        int score = GlobalCtrl.instance.GetScore(level, starsWon, time);

        holder.SetActive(true);
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].SetActive(i < starsWon);
        }
        scoreText.text = Localizer.instance.GetLocalizedValue("txt Score") + " " + score;
        recordText.text = Localizer.instance.GetLocalizedValue("txt NewRecord");
        recordText.gameObject.SetActive(score > previousScore);
        coinsText.text = "+ " + coins;
        GlobalCtrl.instance.PlaySingleLevelClip(music);
    }

    public void Hide()
    {
        holder.SetActive(false);
    }

    public void NextLvl()
    {
        FindObjectOfType<GameControl>().NextLvl();
    }

    public void TryAgain()
    {
        FindObjectOfType<GameControl>().TryAgain();
    }

    public void ToMainMenu()
    {
        FindObjectOfType<GameControl>().ToMainMenu();
    }
}
