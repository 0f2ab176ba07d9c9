/*
 * At start, places coinsOnLvl coin bonuses on random breakable bricks. Each chosen brick must have
 * no BonusScript in its second-to-last child slot, and the coin is inserted into that slot with a
 * random cost.
 */
using UnityEngine;

public class CoinPlacer : MonoBehaviour
{
    public GameObject prefCoinBonus;
    public Vector3 posOffset;
    public int coinsOnLvl;
    public int minCoinCost;
    public int maxCoinCost;

    private BrickScript[] bricks;
    private BonusScript bonus;
    private int randomBrick;

    void Start()
    {
        bricks = FindObjectsOfType<BrickScript>();
        for (int i = 0; i < coinsOnLvl; i++)
        {
            bonus = null;
            // Placement stops once every brick is unbreakable or already holds a bonus; otherwise
            // the loop below could never find a brick and would not end.
            if (System.Array.TrueForAll(bricks, b => !b.breakeble || b.transform.GetChild(b.transform.childCount - 2).GetComponent<BonusScript>() != null))
            {
                break;
            }
            do
            {
                randomBrick = Random.Range(0, bricks.Length);
                bonus = bricks[randomBrick].transform.GetChild(bricks[randomBrick].transform.childCount - 2).GetComponent<BonusScript>();

            } while (bricks[randomBrick].breakeble == false || bonus != null);
            bonus = Instantiate(prefCoinBonus, bricks[randomBrick].transform.position + posOffset, bricks[randomBrick].transform.rotation, bricks[randomBrick].transform).GetComponent<BonusScript>();
            // childCount already counts the new coin, so index childCount-2 puts it just before
            // the brick's previous last child, which is the slot the checks above read.
            bonus.transform.SetSiblingIndex(bricks[randomBrick].transform.childCount - 2);
            // Integer Random.Range excludes the upper bound, hence the +1: 5 and 10 give a cost
            // from 5 to 10.
            bonus.coinCost = Random.Range(minCoinCost, maxCoinCost + 1);
        }

    }


    void Update()
    {

    }
}
