/*
 * Applies a bonus when a "Bonus" object enters this trigger. Each bonus is marked caught first, so
 * it acts only once. Depending on its type, the bonus splits every ball, swaps every ball for a
 * prefab, passes coins to GameControl or scales the player's platform. Start finds the ball
 * container by tag and the PlayerController on this object's parent, so this object must sit under
 * the player.
 */
using UnityEngine;

public class BonusCather : MonoBehaviour
{
    public GameObject balls;
    public GameObject prefRockBall;
    public GameObject prefRubberBall;
    public GameObject prefWoodBall;
    public GameObject prefSnowBall;
    private GameControl gc;
    private PlayerController playerController;

    void Start()
    {
        gc = FindObjectOfType<GameControl>();
        balls = GameObject.FindGameObjectWithTag("BallsInGame");
        playerController = transform.parent.GetComponent<PlayerController>();
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        
        if (coll.gameObject.tag == "Bonus")
        {
            BonusScript bs = coll.gameObject.GetComponent<BonusScript>();
            // Another trigger contact or frame with the same bonus finds the flag set and does
            // nothing.
            if (!bs.IsCathed())
            {
                bs.Catch();
                // The list is gathered before any effect runs, so balls created by splitting or
                // swapping are not handled again in this pass.
                BallScript[] bss = balls.transform.GetComponentsInChildren<BallScript>();

                switch (bs.bonus)
                {
                    case BonusScript.BonusType.Split:
                        for (int i = 0; i < bss.Length; i++)
                        {
                            // Each ball becomes three, fanned across 30 degrees around its flight
                            // direction.
                            bss[i].BallSplit(3, 30f);
                        }
                        break;

                    case BonusScript.BonusType.RockBall:
                        for (int i = 0; i < bss.Length; i++)
                        {
                            bss[i].BallChange(prefRockBall);
                        }
                        break;

                    case BonusScript.BonusType.RubberBall:
                        for (int i = 0; i < bss.Length; i++)
                        {
                            bss[i].BallChange(prefRubberBall);
                        }
                        break;

                    case BonusScript.BonusType.WoodBall:
                        for (int i = 0; i < bss.Length; i++)
                        {
                            bss[i].BallChange(prefWoodBall);
                        }
                        break;

                    case BonusScript.BonusType.SnowBall:
                        for (int i = 0; i < bss.Length; i++)
                        {
                            bss[i].BallChange(prefSnowBall);
                        }
                        break;
                    case BonusScript.BonusType.Coin:
                        gc.CollectCoin(bs.coinCost);
                        break;
                    case BonusScript.BonusType.PlatformScale:
                        playerController.ScaleUp(30f);
                        break;
                    // FireBall has no case, so it is caught without any effect here.
                    default:
                        break;
                }
                
            }
        }

    }
}
