/*
 * An ant walks along bricks, turns at walls, and stops to play a build animation over damaged
 * bricks. It dies when a ball hits it or it takes damage. Start caches its components and five
 * child sensors, and makes the ant ignore bonus and trigger-block colliders. FixedUpdate keeps the
 * ant's collider off until its spawn spot is clear. After that, each physics step casts short rays
 * from the sensors to set the falling, turning and repairing states, which are passed to the
 * Animator. Die tells GameControl once, and the object is destroyed after its sound and particles
 * end.
 */
using UnityEngine;

public class AntBuilder : MonoBehaviour {

	public float groundedDrag;
	/// <summary>
	/// Seconds the ant spends building over one damaged brick before it turns around.
	/// actRepairingTime counts this down.
	/// </summary>
	public float rapairingTime;
	/// <summary>
	/// Fraction of a brick's startHealth restored by each Repair call. For example, 0.25 with a
	/// startHealth of 100 heals 25.
	/// </summary>
	public float repairingPower;
	public AudioClip dyingSound;
	public AudioClip woodSound;
	public AudioClip rockSound;
	public AudioClip ironSound;


	private Animator anim;
	private Rigidbody2D rb;
	private ParticleSystem ps;
	private SpriteRenderer sr;
	private AudioSource audioSource;
	private Collider2D localCollider;
	private int fallsHash, buildHash;
	private Transform fwdSens, bwdSens, farSens, wallSens, backSens;
	private Collider2D[] bonusColls;
	private GameObject[] blockFixes;

	private RaycastHit2D fwdHit, bwdHit;
	private BrickScript fwdBrick, bwdBrick;
	private RaycastHit2D farHit;
	private BrickScript farBrick;
	private bool falling;
	private float actRepairingTime;
	private bool repairing;

	private RaycastHit2D wallHit, backHit;
	private bool bwd, fwd;
	private bool antActivated;
	private bool direction;

	private bool dying;

	// Use this for initialization
	void Start () {
		dying = false;

		anim = GetComponent<Animator>();
		rb = GetComponent<Rigidbody2D>();
		ps = GetComponent<ParticleSystem>();
		sr = GetComponent<SpriteRenderer>();
		audioSource = GetComponent<AudioSource>();
		localCollider = GetComponent<Collider2D>();

		fallsHash = Animator.StringToHash("Falling");
		buildHash = Animator.StringToHash("Build");
		// Sensors are found by child index, so reordering the prefab's children swaps their roles.
		bwdSens = transform.GetChild(0);
		fwdSens = transform.GetChild(1);
		farSens = transform.GetChild(2);
		wallSens = transform.GetChild(3);
		backSens = transform.GetChild(4);

		bonusColls = GameObject.FindGameObjectWithTag("Bonuses").GetComponentsInChildren<Collider2D>();

		blockFixes = GameObject.FindGameObjectsWithTag("TriggerBlock");
		for(int i = 0; i < blockFixes.Length; i++)
		{
			Physics2D.IgnoreCollision(localCollider, blockFixes[i].GetComponent<Collider2D>());
		}

		for(int i = 0; i < bonusColls.Length; i++)
		{
			Physics2D.IgnoreCollision(localCollider, bonusColls[i]);
		}

		// The collider starts disabled so a freshly spawned ant does not push against whatever it
		// overlaps.
		localCollider.enabled = false;
		antActivated = false;
	}
	
	void FixedUpdate () {
		// Falling is assumed each step and is cleared only when a foot ray finds ground.
		falling = true;

		if(!dying)
		{
			if(!antActivated)
			{
				// The ant's own collider is still disabled, so it does not count as an overlap.
				// Any other collider within 0.5 of the collider centre delays activation.
				Collider2D hit = Physics2D.OverlapCircle((Vector2)transform.position + localCollider.offset, 0.5f);
				if(!hit)
				{
					localCollider.enabled = true;
					antActivated = true;
				}
			}
			if(antActivated)
			{
				bwdHit = Physics2D.Raycast(bwdSens.position, -Vector2.up, 0.1f);
				fwdHit = Physics2D.Raycast(fwdSens.position, -Vector2.up, 0.1f);

				// A hit counts as ground only if the collider is not a trigger and does not share
				// the ant's parent.
				if(bwdHit && !bwdHit.collider.isTrigger)
				{
					bwd = true;
					if(bwdHit.transform.parent == transform.parent)
					{
						bwd = false;
					}
				}
				else
				{
					bwd = false;
				}

				if(fwdHit && !fwdHit.collider.isTrigger)
				{
					fwd = true;
					if(fwdHit.transform.parent == transform.parent)
					{
						fwd = false;
					}
				}
				else
				{
					fwd = false;
				}

				if(bwd || fwd)
				{
					falling = false;
				}
				// The ray is scaled by the cosine of the y rotation. This gives 1 at y = 0 and a
				// negative value after Flip sets y to 180, so the ray points the way the ant
				// faces.
				wallHit = Physics2D.Raycast(wallSens.position, Vector2.right * Mathf.Cos(transform.rotation.eulerAngles.y), 0.1f);
				backHit = Physics2D.Raycast(backSens.position, -Vector2.right * Mathf.Cos(transform.rotation.eulerAngles.y), 0.1f);

				// A wall ahead turns the ant if nothing is behind it. If the thing behind is a
				// trigger, it is moved under the ant's parent, and the ant turns only when that
				// parent exists.
				if(wallHit && !wallHit.collider.isTrigger && wallHit.transform.parent != transform.parent)
				{
					if(backHit)
					{
						if(backHit.collider.isTrigger)
						{
							Transform par = transform.parent;
							backHit.transform.parent = par;
							if(par)
							{
								Flip();
							}
						}
					}
					else
					{
						Flip();
					}
				}

				// Repair timing runs only while both feet stand on BrickScript objects.
				if(bwd && fwd)
				{
					fwdBrick = fwdHit.collider.gameObject.GetComponent<BrickScript>();
					bwdBrick = bwdHit.collider.gameObject.GetComponent<BrickScript>();

					if(fwdBrick && bwdBrick)
					{
						farHit = Physics2D.Raycast(farSens.position, -Vector2.up, 0.3f);
						if(farHit)
						{
							farBrick = farHit.collider.gameObject.GetComponent<BrickScript>();
						}
						else
						{
							farBrick = null;
						}

						if(farBrick != fwdBrick)
						{
							// A brick counts as damaged once actHealth is below startHealth by
							// more than float.Epsilon.
							if(fwdBrick.startHealth - fwdBrick.actHealth > float.Epsilon)
							{
								// A zero timer is reloaded with no build on this step. Later steps
								// count down. For example, rapairingTime 1 with a 0.02 step gives
								// 50 building steps, then a Flip.
								if(actRepairingTime <= 0)
								{
									actRepairingTime = rapairingTime;
									repairing = false;
								}
								else
								{
									repairing = true;
									actRepairingTime -= Time.fixedDeltaTime;
									if(actRepairingTime <= 0)
									{
										repairing = false;
										Flip();
									}
								}
							}
							else
							{
								repairing = false;
								// The timer is cleared so the next damaged brick starts a full
								// countdown.
								actRepairingTime = 0f;
							}
						}
						else
						{
							repairing = false;
						}
					}
					else
					{
						repairing = false;
					}
				}
				else
				{
					repairing = false;
				}
			}
		}
		else
		{
			// The dead ant stays in the scene, invisible and without physics, until its particles
			// and sound finish.
			rb.simulated = false;
			sr.enabled = false;
			if(!ps.isPlaying && !audioSource.isPlaying)
			{
				Destroy(gameObject);
			}
		}

		if(transform.localPosition.y < -10)
		{
			Destroy(gameObject);
		}

		anim.SetBool(buildHash, repairing);
		anim.SetBool(fallsHash, falling);
		// Drag is 1 while falling and groundedDrag on ground.
		if(falling)
		{
			rb.drag = 1.0f;
		}
		else
		{
			rb.drag = groundedDrag;
		}
	}

	public void Repair()
	{
		if(fwdBrick != null && !dying)
		{
			// Heals the front-foot brick, then picks the sound by material, with rock for any
			// material other than wood or iron.
			fwdBrick.Repair(repairingPower * fwdBrick.startHealth);
			if(fwdBrick.brickMaterial == MyMaterial.MyMaterialType.Wood)
			{
				audioSource.clip = woodSound;
			}
			else if(fwdBrick.brickMaterial == MyMaterial.MyMaterialType.Iron)
			{
				audioSource.clip = ironSound;
			}
			else
			{
				audioSource.clip = rockSound;
			}
			audioSource.Play();
		}
	}

	public void ApplyDamage(float value)
	{
		// Any damage above float.Epsilon kills the ant.
		if(value > float.Epsilon)
		{
			Die();
		}
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		if(collision.gameObject.tag == "Ball")
		{
			Die();
		}
	}

	void Die()
	{
		// This guard makes the sound, particles and GameControl notice happen only once.
		if(!dying)
		{
			audioSource.clip = dyingSound;
			audioSource.Play();
			ps.Play();
			dying = true;
			FindObjectOfType<GameControl>().AntBuilderSquashed();
		}
	}

	void Flip()
	{
		Vector3 rot = transform.rotation.eulerAngles;
		// direction tracks facing. Each call toggles y between 0 and 180 and keeps x and z.
		if(direction)
		{
			rot.y = 0f;
			direction = false;
		}
		else
		{
			rot.y = 180f;
			direction = true;
		}

		transform.rotation = Quaternion.Euler(rot);
	}

	
	// Update is called once per frame
	void Update () {
		
	}
}
