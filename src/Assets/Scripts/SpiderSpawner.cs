/*
 * While enabled and fewer than maxPopulation spiders sit under child 0, counts a random delay down
 * each frame, then clones an active spider at a random point and angle under that child.
 * KillPopulation clears them and restarts the delay. A squash count is kept apart for other code
 * to raise, read and reset.
 */
using UnityEngine;

// Scene: child 0 holds the spiders spawned; spiderPrefab is the Spider to copy;
// spiders appear at a random world point between (minX, minY) and (maxX, maxY).
public class SpiderSpawner : MonoBehaviour
{
    public GameObject spiderPrefab;
    public int maxPopulation = 3;
    public float minSpawnTime = 3f;
    public float maxSpawnTime = 8f;
    public float minX, maxX, minY, maxY;

    Transform holder;
    bool spawnerEnabled;
    /// <summary>
    /// Starts at 0, so the first spider appears on the first enabled frame that has room.
    /// </summary>
    float spawnTimer;
    int squashedSpiders;

    void Awake()
    {
        holder = transform.GetChild(0);
    }

    void Update()
    {
        if (spawnerEnabled && holder.childCount < maxPopulation)
        {
            spawnTimer -= Time.deltaTime;
            if (spawnTimer <= 0f)
            {
                spawnTimer = Random.Range(minSpawnTime, maxSpawnTime);
                Vector3 position = new Vector3(Random.Range(minX, maxX), Random.Range(minY, maxY), holder.position.z);
                GameObject spider = Instantiate(spiderPrefab, position, Quaternion.Euler(0, 0, Random.Range(-180f, 180f)), holder);
                spider.SetActive(true);
            }
        }
    }

    public void SetSpawnerEnable(bool state)
    {
        spawnerEnabled = state;
    }

    public void KillPopulation()
    {
        for (int i = 0; i < holder.childCount; i++)
        {
            // Destroy acts at the end of the frame, so childCount stays the same during the loop
            // and every child is reached.
            Destroy(holder.GetChild(i).gameObject);
        }
        spawnTimer = Random.Range(minSpawnTime, maxSpawnTime);
    }

    public void SpiderSquashed()
    {
        squashedSpiders++;
    }

    public int GetSquashedSpiders()
    {
        return squashedSpiders;
    }

    public void ResetSquashedSpiders()
    {
        squashedSpiders = 0;
    }
}
