/*
 * Spawns bosses that are kept as inactive children of this object, one per Spawn call, in child
 * order, and tracks how many are in play, left and killed. A child with BossScript gets one of the
 * ground spawn places and a facing worked out from that place's side; a child with BossFlying gets
 * a random flying spawn place. Spawned bosses report back through BossRespawned and BossDestroyed,
 * and each report forwards a StateChanged message to this object's parent. Respawn resets the
 * counters and switches every child off.
 */
using UnityEngine;

public class BossSpawn : MonoBehaviour
{
    [SerializeField]
    private int bossesInGame;
    [SerializeField]
    private int bossesSpawned;

    public Vector2[] spawnPlaces;
    public Vector2[] FlySpawnPlaces;

    public bool infinityBosses;

    private float spawnRnd;
    private int killedBosses;

    /// <summary>
    /// -1 means no ground spawn place has been chosen since the last Respawn.
    /// </summary>
    int SpawnPlaceNum = -1;


    
	public void Spawn ()
    {
        // Index of the next child to spawn; once it reaches the child count nothing more spawns
        // unless infinityBosses wraps it back to 0.
        if (bossesSpawned < transform.childCount)
        {
            spawnRnd = Random.Range(0f, 1f);
            Transform tr = transform.GetChild(bossesSpawned);
            BossScript bs = tr.GetComponent<BossScript>();

            if (bs != null)
            {
                // The first ground spawn may use any of places 0 to 3; every later one is always 1
                // or 3, at even odds.
                if(SpawnPlaceNum == 0 || SpawnPlaceNum == 2)
                {
                    if(spawnRnd >= 0.5f)
                    {
                        SpawnPlaceNum = 3;
                    }
                    else
                    {
                        SpawnPlaceNum = 1;
                    }
                }
                else if(SpawnPlaceNum == 1 || SpawnPlaceNum == 3)
                {
                    if (spawnRnd >= 0.5f)
                    {
                        SpawnPlaceNum = 3;
                    }
                    else
                    {
                        SpawnPlaceNum = 1;
                    }
                }

                if (SpawnPlaceNum == -1)
                {
                    SpawnPlaceNum = Random.Range(0, 4);
                }

                // Clamping keeps the index inside the array when fewer than four places are set.
                SpawnPlaceNum = Mathf.Clamp(SpawnPlaceNum, 0, spawnPlaces.Length -1);

                Vector2 spawnPlace = spawnPlaces[SpawnPlaceNum];
                // A place at x = 0 or left of it passes true, so Flip gives rotation y 0 (unless
                // swapDirection is set).
                bs.Spawn(spawnPlace, spawnPlace.x < float.Epsilon);
            }
            else
            {
                BossFlying bFl = tr.GetComponent<BossFlying>();
                if (bFl != null)
                {
                    bFl.Spawn(FlySpawnPlaces[Random.Range(0, FlySpawnPlaces.Length)]);
                }
            }
      

            // Counted even when the child has neither boss component.
            bossesSpawned++;

            if(infinityBosses && bossesSpawned >= transform.childCount)
            {
                bossesSpawned = 0;
            }
        }
    }

    public void BossRespawned()
    {
        bossesInGame++;
        transform.parent.SendMessage("StateChanged");
    }

    public void BossDestroyed()
    {
        bossesInGame--;
        killedBosses++;
        transform.parent.SendMessage("StateChanged");
    }

    public int GetBossesLeft()
    {
        // For example, 5 children with 3 spawned and 1 still alive gives 5 - 3 + 1 = 3.
        return transform.childCount - bossesSpawned + bossesInGame;
    }

    public int GetBossesKilled()
    {
        return killedBosses;
    }

    public void ResetBossesKilled()
    {
        killedBosses = 0;
    }

    public int GetBossesInGame()
    {
        return bossesInGame;
    }

    public void Respawn(bool infinity)
    {
        // killedBosses is left alone here; ResetBossesKilled clears it separately.
        infinityBosses = infinity;
        bossesSpawned = 0;
        bossesInGame = 0;
        SpawnPlaceNum = -1;

        for(int i =0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }
}
