/*
 * A brick is held near a target position by a spring-like force and loses health to hits and
 * blasts until it smashes. Health sets the damage sprite. Reaching zero hides the object, fires
 * the crash effects held as siblings, reports to the BrickSpawn on the grandparent and, for an
 * infinity brick, schedules a respawn. Freeze and chease are timed states counted down in
 * FixedUpdate, and each swaps the material. Colliders 0, 1 and 2 serve the plain, armored and
 * frozen shapes, and only one of them is enabled at a time.
 */
using UnityEngine;
using System.Collections;

public class BrickScript : MonoBehaviour
{	
	[System.Serializable]
	public struct DamageRender
	{
		public Sprite body;
		public Sprite shadow;
		[Range(0,1)]
		public float percent;
	}

	[System.Serializable]
	public struct PDParam
	{
		public float holdPosP;
		public float holdPosD;
	}

	public MyMaterial.MyMaterialType	brickMaterial;

	public bool							frozen = false;
	public float						frozenTime;
	/// <summary>
	/// Remaining freeze time. Freeze adds frozenTime to it, so repeated freezes stack.
	/// </summary>
	private float						actFreezeTimer;
	/// <summary>
	/// Remaining chease time. Each Cheasing call adds 7 seconds.
	/// </summary>
	private float						actCheaseTimer;
	public bool							breakeble = true;
	public float						respawnTime = 25f;
	public float						respawnRndTime = 5f;

	public bool							armored = false;
	public float 						armorPercent;

	public bool							detonator = false;
	public float						detonateRadius = 0f;
	public float 						detonateDamage = 0f;

	/// <summary>
	/// Local position the PD force pulls toward. MoveBrick shifts it and Respawn resets it to
	/// startTargetPos.
	/// </summary>
	private Vector3 					targetPosition = Vector3.zero;

	public bool							infinityBrick = false;
	public float 						startHealth;
	public float 						minimalDamage;
	public float		 				actHealth;

	/// <summary>
	/// Tiers in descending threshold order. The last entry is used for any health below every
	/// earlier threshold.
	/// </summary>
	public DamageRender[]				sprites;
	public Sprite						cheaseSprite;

	public PDParam						regulator;
	public float						disturbFreq;
	public float						disturbAmpl;

	public GameObject					floatingDamage;		// Префаб летучей цифры урона

	public ParticleSystem 				damageParts;		// Системы осколков при переходе окраски
	public AudioClip					spriteChangeSound;

	private Rigidbody2D					rb;

	private GameObject					textObj;

	/// <summary>
	/// Random phases in [0, π) keep the wobble of different bricks out of step.
	/// </summary>
	private float						disturbX;
	private float						disturbY;

	private CrashScript					destroyFX;
	private CrashScript					destroyIceFX;
	private Animator					freezeAnim;
	private SpriteRenderer				bodySR;
	private SpriteRenderer				shadowSR;
	private MyMaterial					material;
	private Collider2D[]				colliders;
	private IceBrick					ib;
	private PlaySoundScript				localPSS;

	private Vector3 					startTargetPos;

	/// <summary>
	/// Lets Respawn call Start again without redoing setup.
	/// </summary>
	private bool						started = false;

	/// <summary>
	/// Together with actSprite, detects a move to a more damaged tier in Damage.
	/// </summary>
	private int							prevSprite;
	private int							actSprite;

	private bool						chease = false;
	private bool						prevArmor = false;

	private Vector3						prevDeltaPosition;
	private Vector3						deltaPosition;

	private Vector2 					forceForAdding;

	private bool						smashed = false;
	private float 						delay;

	/// <summary>
	/// GetContacts fills at most these 4 slots.
	/// </summary>
	private ContactPoint2D[]			contacts = new ContactPoint2D[4];
	private int							contNum;

	void Awake()
	{
		colliders = GetComponents<Collider2D>();
		actFreezeTimer = 0f;
	}

	void Start()
	{
		if (!started)
		{
			started = true;
			startTargetPos = transform.localPosition;
			targetPosition = startTargetPos;
			bodySR = transform.GetComponent<SpriteRenderer>();
			// The shadow renderer must be the last child. Child 0 is the armor visual used by
			// ShowArmor.
			shadowSR = transform.GetChild(transform.childCount-1).GetComponent<SpriteRenderer>();
			localPSS = GetComponent<PlaySoundScript>();
			colliders[0].enabled = true;
			material = GetComponent<MyMaterial>();
			material.material = brickMaterial;
			actHealth = startHealth;
			rb = this.GetComponent<Rigidbody2D>();
			disturbX = Random.value * Mathf.PI;
			disturbY = Random.value * Mathf.PI;
			// The crash effects are the last and second-to-last children of the parent.
			destroyFX = transform.parent.GetChild(transform.parent.childCount-1).GetComponent<CrashScript>();
			destroyIceFX = transform.parent.GetChild(transform.parent.childCount-2).GetComponent<CrashScript>();
			freezeAnim = GetComponent<Animator>();
			if (frozen)
			{
				Freeze();
			}
			Unchease();
			ib = transform.parent.GetComponent<IceBrick>();
		}
	}

	// Обновление спайрта
	private void UpdateSprite(float percent)
	{
		if (sprites.Length > 0)
		{
			int i;
			// Stops at the first tier whose threshold is below percent. With thresholds 0.66,
			// 0.33, 0: percent 0.5 gives tier 1, and percent 0.2 runs out the loop and gives tier
			// 2.
			for (i = 0; i < (sprites.Length - 1); i++)
			{
				if (percent > sprites[i].percent)
				{
					break;
				}
			}
			actSprite = i;
			if (!chease)
			{
				bodySR.sprite = sprites[i].body;
			}
			else
			{
				bodySR.sprite = cheaseSprite;
			}
			shadowSR.sprite = sprites[i].shadow;
		}
	}

	public void MakeItChease()
	{
		Cheasing();
	}

	private void Cheasing()
	{
		// While frozen the material stays Ice. Unfreeze applies the chease material later.
		if (!frozen)
		{
			material.material = MyMaterial.MyMaterialType.Chease;
		}
		chease = true;
		actCheaseTimer += 7f;
		UpdateSprite(actHealth/startHealth);
	}

	private void Unchease()
	{
		if (!frozen)
		{
			material.material = brickMaterial;
		}
		chease = false;
		UpdateSprite(actHealth/startHealth);
	}

	void Update()
	{
		if (armored != prevArmor)
		{
			ShowArmor(armored);
		}
		prevArmor = armored;
	}

	public void MoveBrick(Vector3 delta)
	{
		targetPosition += delta;
	}

	void FixedUpdate()
	{
		deltaPosition = targetPosition - transform.localPosition;

		forceForAdding.x = 0;
		forceForAdding.y = 0;

		if (!smashed)
		{
			// The D term is skipped whenever P is zero.
			if (regulator.holdPosP > float.Epsilon)
			{
				// The D term uses the per-step change, not a rate. With P=10, D=2, delta 0.5 and
				// previous 0.3, x force = 5 + 0.4 = 5.4.
				forceForAdding.x = deltaPosition.x * regulator.holdPosP + (deltaPosition.x - prevDeltaPosition.x) * regulator.holdPosD;
				forceForAdding.y = deltaPosition.y * regulator.holdPosP + (deltaPosition.y - prevDeltaPosition.y) * regulator.holdPosD;
			}
			if (disturbAmpl > float.Epsilon)
			{
				// The factors 2 and 3 give x and y different frequencies, so the brick traces a
				// figure rather than a line.
				forceForAdding.x += disturbAmpl * Mathf.Sin(2*(disturbFreq * Time.time + disturbX));
				forceForAdding.y += disturbAmpl * Mathf.Sin(3*(disturbFreq * Time.time + disturbY));
			}
			rb.AddForce(forceForAdding);

			// Updated only while intact, so the first step after a respawn measures against the
			// last pre-smash delta.
			prevDeltaPosition = deltaPosition;
		}

		if (frozen)
		{
			if (actFreezeTimer > 0)
			{
				actFreezeTimer -= Time.fixedDeltaTime;
			}
			else
			{
				Unfreeze();				
			}
		}

		if (chease)
		{
			if (actCheaseTimer > 0)
			{
				actCheaseTimer -= Time.fixedDeltaTime;
			}
			else
			{
				Unchease();				
			}
		}
	}

	public void Repair(float value)
	{
		// Clamped at startHealth: health 40 with value 25 gives 65, with value 80 gives 100.
		actHealth = Mathf.MoveTowards(actHealth, startHealth, value);
		UpdateSprite(actHealth/startHealth);
	}

	public void Respawn()
	{
		// Ensures references exist even if the brick is respawned before its own Start ran.
		Start();
		smashed = false;
		if (frozen)
		{
			// Unfreeze must run while frozen is still true, so that the colliders and animator are
			// restored before the flag is cleared.
			Unfreeze();
		}
		frozen = false;
		chease = false;
		actFreezeTimer = 0;
		actCheaseTimer = 0;
		material.material = brickMaterial;
		ShowArmor(armored);
		actHealth = startHealth;
		rb.velocity = Vector2.zero;
		targetPosition = startTargetPos;
		transform.localPosition = targetPosition;
		this.gameObject.SetActive(true);
		// Paired with BrickDestroyed in Smash, so the spawner's count stays balanced only for
		// breakable bricks.
		if (breakeble)
		{
			transform.parent.parent.GetComponent<BrickSpawn>().BrickRespawned();
		}
		UpdateSprite(1);
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.black;
		Gizmos.DrawWireSphere(transform.position, detonateRadius);
	}

    public void SmashTest()
    {
        if (actHealth > 0)
        {
            Smash(0);
            // Negative health makes repeated calls do nothing.
            actHealth = -1;
        }
    }

	private void Smash(float angle)
	{
		smashed = true;
		if (infinityBrick)
		{
			// With respawnTime 25 and respawnRndTime 5, the delay falls between 20 and 30 seconds.
			delay = Random.Range(-respawnRndTime, respawnRndTime) + respawnTime;
			Invoke("DelayedRespawn", delay);
		}
		if (ib != null)
		{
			ib.Unfreeze();
		}
		this.gameObject.SetActive(false);
		if (detonator)
		{
			// Child 1 of the parent holds the explosion particles and sound.
			transform.parent.GetChild(1).GetComponent<ParticleSystem>().Play();
			transform.parent.GetChild(1).GetComponent<AudioSource>().Play();

			Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, detonateRadius);
			for (int i = 0; i < hitColliders.Length; i++)
			{
				if ((hitColliders[i].tag == "Boss")||(hitColliders[i].tag == "OtherDestroyable"))
				{
					// Linear falloff: damage 50, radius 4 and distance 1 give 37.5.
					hitColliders[i].gameObject.SendMessage("ApplyDamage", detonateDamage * (1 - Vector2.Distance(transform.position, hitColliders[i].transform.position)/detonateRadius));
				} 
				else 
				{
					Rigidbody2D hitBody = hitColliders[i].GetComponent<Rigidbody2D>();
					if ((hitBody != null)&&(!(hitColliders[i].isTrigger)))
					{
						Vector3 closest = hitColliders[i].bounds.ClosestPoint(transform.position);
						// Pushes outward from the blast centre toward the body's nearest bounds
						// point, scaled by damage and inverse radius.
						hitBody.AddForceAtPosition((closest - transform.position)*detonateDamage*10/detonateRadius, closest);
					}
					
					BrickScript brick = hitColliders[i].GetComponent<BrickScript>();
					if ((brick != null)&&(brick != this))
					{
						// Other bricks take delayed damage, so detonator bricks can chain.
						brick.NearBlow(transform.position, detonateDamage, detonateRadius);
					}
				}
			}
		}
		destroyFX.Burst(transform.position, Quaternion.Euler(new Vector3(0, 0, angle)));
		if (frozen)
		{
			destroyIceFX.Burst(transform.position, Quaternion.Euler(new Vector3(0, 0, angle)));
		}
		if (breakeble)
		{
			transform.parent.parent.GetComponent<BrickSpawn>().BrickDestroyed();
		}
		BonusScript[] bs = transform.GetComponentsInChildren<BonusScript>();
		for (int i = 0; i < bs.Length; i++)
		{
			bs[i].DropBonus();
		}
	}

	private void DelayedRespawn()
	{
		// Skips the respawn if the brick was already respawned another way.
		if (smashed)
		{
			Respawn();
		}
	}

	public void ShowArmor(bool state)
	{
		armored = state;
		transform.GetChild(0).gameObject.SetActive(armored);
		if (colliders != null)
		{
			// While frozen, only collider 2 stays active. Unfreeze reapplies the armor choice.
			if (!frozen)
			{
				colliders[1].enabled = armored;
				colliders[0].enabled = !armored;
			}
		}
	}

	public void Freeze()
	{
		// Time is added even when the brick is already frozen. The animator is triggered only on
		// the first freeze.
		actFreezeTimer += frozenTime;
		if (!frozen)
		{
			frozen = true;				
			freezeAnim.SetBool ("Unfreeze", false);
			freezeAnim.SetBool ("Freeze", true);				
		}
	}

	public void AnimFrozen()
	{
		material.material = MyMaterial.MyMaterialType.Ice;
		if (colliders != null)
		{
			// Only the frozen collider is left enabled.
			colliders[2].enabled = true;
			colliders[1].enabled = false;
			colliders[0].enabled = false;
		}
	}

	public void Unfreeze()
	{
		frozen = false; 
		if (!chease)
		{
			material.material = brickMaterial;
		}
		else
		{
			material.material = MyMaterial.MyMaterialType.Chease;
		}
		if (colliders != null) 
		{
			colliders[2].enabled = false;
			colliders[1].enabled = armored;
			colliders[0].enabled = !armored;
		}
		freezeAnim.SetBool ("Freeze", false);
		freezeAnim.SetBool ("Unfreeze", true);
	}

	private void NearBlow(Vector3 pos, float damage, float radius)
	{
		// Atan2(dx, dy) measures the angle from the +Y axis. A blast directly below the brick
		// gives 0°.
		float angle = Mathf.Atan2(transform.position.x-pos.x, transform.position.y-pos.y) * Mathf.Rad2Deg;
		// Beyond the radius this goes negative, but Damage raises it to minimalDamage.
		damage *= 1 - Vector2.Distance(transform.position, pos)/radius;
		StartCoroutine(BlowWait(damage, angle));
	}

	private IEnumerator BlowWait(float damage, float angle)
	{
		// Short delay before the blast wave reaches neighbours.
		yield return new WaitForSeconds(0.15f);
		Damage(angle, damage);
		yield return null;
	}

	private void ApplyDamage(float damage)
	{
		// Damage applies only if a Ball or Bullet is in contact. The first such contact supplies
		// the angle.
		contNum = rb.GetContacts(contacts);
		for (var i=0; i < contNum; i++) 
		{
			if ((contacts[i].collider.tag == "Ball")||(contacts[i].collider.tag == "Bullet"))
			{
				float angle = Mathf.Atan2(contacts[i].normal.x, contacts[i].normal.y) * Mathf.Rad2Deg;
				Damage (angle, damage);
				break;
			}
		}
	}

	private void Damage(float angle, float damage)
	{
		if(armored)
		{
			// Armor removes a fraction: 20 damage at armorPercent 0.25 becomes 15, before the
			// minimalDamage floor.
			damage -= damage * armorPercent;
		}
		if(damage < minimalDamage)
		{
			damage = minimalDamage;
		}
		actHealth -= damage;
		float percent = actHealth/startHealth;
		UpdateSprite(percent);
		// Shards play only when the brick survives and drops to a worse tier, and never restart
		// while they are already playing.
		if ((damageParts != null)&&(actHealth > float.Epsilon)&&(prevSprite < actSprite))
		{
			if (!damageParts.isPlaying)
			{
				damageParts.transform.position = transform.position;
				damageParts.transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle + 45));
				damageParts.Play ();
			}
			if (spriteChangeSound != null)
			{
				localPSS.PlaySound (1, spriteChangeSound);
			}
		}
		prevSprite = actSprite;
		if (actHealth <= float.Epsilon)
		{
			// Negated so the crash effect points away from the impact.
			Smash(-angle);
		}
	}

	public void Detonate(Vector3 pos)
	{
		// Forces a kill regardless of armor or health.
		actHealth = -1;

		float angle = Mathf.Atan2(transform.position.x-pos.x, transform.position.y-pos.y) * Mathf.Rad2Deg;

		Smash(-angle);
	}
}
