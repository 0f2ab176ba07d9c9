/*
 * A pooled projectile. Initialize caches components and deactivates it, and Spawn places it and
 * launches it with startSpeed. On its first collision it deals damage, plays a burst effect and
 * hides its sprite and collider. Update then holds it still and deactivates it once the effect
 * stops, while Restart resets it at once.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
	public Vector2 startSpeed;
	public float baseDamage;
	public float bossHitSize;
	public float[] collParam;
	public ParticleEffect deathEffect;

	private Rigidbody2D rb;
	private SpriteRenderer sr;
	private Collider2D coll;
	private bool spawned = false, destroying = false;
	
	public void Initialize ()
	{
		rb = GetComponent<Rigidbody2D>();
		sr = GetComponent<SpriteRenderer>();
		coll = GetComponent<Collider2D>();
		spawned = false;
		gameObject.SetActive(false);
	}

	void Update ()
	{
		// The object stays active while the death effect plays so the effect can finish, then it
		// returns to the pool.
		if (spawned && destroying)
		{
			rb.velocity = Vector2.zero;
			if (!deathEffect.IsPlaying())
			{
				gameObject.SetActive(false);
				spawned = false;
				destroying = false;
			}
		}
	}

	public void Spawn (Vector3 _position)
	{
		spawned = true;
		gameObject.SetActive(true);
		sr.enabled = true;
		coll.enabled = true;
		transform.position = _position;
		rb.position = _position;
		rb.velocity = startSpeed;
	}

	public void Restart()
	{
		gameObject.SetActive(false);
		spawned = false;
		destroying = false;
	}

	void OnCollisionEnter2D(Collision2D other)
	{
		if (!destroying)
		{
			var mm = other.gameObject.GetComponent<MyMaterial>();
			var normal = other.contacts[0].normal;
			var sound = other.gameObject.GetComponent<PlaySoundScript>();
			if (sound != null)
				sound.PlaySound(1f);
			if (mm != null)
			{
				var type = mm.material;
				// collParam is indexed by the material enum, so baseDamage 10 with a factor of 0.5
				// sends 5. A factor of zero sends nothing.
				if (collParam[(int)type] > float.Epsilon)
				{
					other.gameObject.SendMessage("ApplyDamage", baseDamage * collParam[(int)type]);
				}
			}
			if (other.gameObject.tag == "BossBalk")
			{
				// A boss-balk hit damages every Boss-tagged collider inside bossHitSize, each with
				// its own ApplyDamage call.
				var colliders = Physics2D.OverlapCircleAll(transform.position, bossHitSize);
				foreach(var t in colliders)
				{
					if (t.gameObject.tag == "Boss")
					{
						t.gameObject.SendMessage("ApplyDamage", baseDamage);
					}
				}
			}
			else if (other.gameObject.tag == "FlyBoss")
			{
				other.gameObject.SendMessage("ApplyDamage", baseDamage);
			}
			// The burst turns to the contact normal less 45 degrees, so a normal of (0,1) gives 45
			// degrees.
			deathEffect.Burst(transform.position, Quaternion.Euler(new Vector3(0f, 0f, Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 45f)));
			destroying = true;
			sr.enabled = false;
			coll.enabled = false;
		}
	}
}
