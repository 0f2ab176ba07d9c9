/*
 * Keeps the count of breakable bricks still standing and passes group moves on to every brick.
 * Start collects every BrickScript in the scene, not only children. Each destroy or respawn sends
 * StateChanged to the parent.
 */
using UnityEngine;

public class BrickSpawn : MonoBehaviour 
{
	[SerializeField]
	private int			bricksLeft;			// Сколько разрушить
	private int			numOfDestroyed;		// Истинное число разрушенных
	private int			breakableBricks;	// Разрушаемые

	private BrickScript[]		bricks;
	private Transform			child;

	void Start () 
	{
		bricks = FindObjectsOfType<BrickScript>();
	}

	public void MoveBrick(Vector3 delta)
	{
		for (int i = 0; i < bricks.Length; i++)
		{
			bricks[i].MoveBrick(delta);
		}
	}

	public void Respawn(bool infinity)
	{
		bricksLeft = 0;
		numOfDestroyed = 0;
		breakableBricks = 0;
		for (int i = 0; i < bricks.Length; i++)
		{
			child = transform.GetChild(i);
			if (bricks[i] != null)
			{
				bricks[i].infinityBrick = infinity;
				if (bricks[i].breakeble)
				{
					// Preloaded because each brick's Respawn calls BrickRespawned. With 3
					// breakable bricks this goes 3→0, leaving bricksLeft = 3.
					numOfDestroyed++;
					breakableBricks++;
				}
				bricks[i].Respawn();
			}
		}
	}

	public void BrickRespawned()
	{
		numOfDestroyed--;
		bricksLeft = breakableBricks - numOfDestroyed;
		transform.parent.SendMessage("StateChanged");
	}

	public void BrickDestroyed()
	{
		numOfDestroyed++;
		bricksLeft = breakableBricks - numOfDestroyed;
		transform.parent.SendMessage("StateChanged");
	}

	public int GetBricksLeft()
	{
		return bricksLeft;
	}
}
