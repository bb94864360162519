/*
 * Base behaviour for the character's offhand throw weapons. Start resolves the bullet prefab from
 * bulletName or the weapon's type and reads the mana cost and offhand data. StartOffhandAttack
 * runs one attack as a coroutine: it checks cooldown, state and mana, starts the animation, and
 * schedules the subclass's Use after a scaled prepare delay, before it releases movement and calls
 * StopAttack. Subclasses set type before calling base.Start and override Use, FindClosetTarget and
 * the delay ratios.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

using LitJson;

public class ThrowWeapon : MonoBehaviour
{
	public bool isTargetRequired;
	public string bulletName;
	public GameObject bulletPref;
	protected GameObject so;
	public OffhandEnum type;
	public Character character;
	public LifeUnit lifeUnit;
	public float CoolDown;
	public float damage = 10f;
	public float range = 20f;
	public float startAttackTimeRatio = 1f;
	public float mana;
	protected float attackTime;
	public bool isChanneling;
	public bool nonAct;
	/// <summary>
	/// With isSingleBullet set, a new attack is refused while so still holds an object; OnDisable
	/// destroys that object.
	/// </summary>
	protected bool isSingleBullet;
	public float attackCooldownTime;
	public string animType;
	public JsonData offhandData;
	public float attackStartTime;
	public float attackStartPrepareTime;
	public int startAttackDirection;

	public virtual void Start(){
		if (bulletName == null)
			bulletName = type.ToString ();
		character = GetComponent<Character> ();
		lifeUnit = GetComponent<LifeUnit> ();
		bulletPref = Resources.Load ("Prefabs/ThrowWeapons/" + bulletName + "Bullet") as GameObject;
		mana = character.characterEquiment.GetOffhandUsedMana ();
		offhandData = character.offhandData;
	}

	void OnDisable ()
	{
		if (so != null)
		{
			Destroy (so);
		}
	}

	public virtual void Update(){
		// Counts down the cooldown that StartOffhandAttack sets to one attack time and checks
		// before each attack.
		if (attackCooldownTime > 0) {
			attackCooldownTime -= Time.deltaTime;		
		}
	}

	protected virtual bool IsCanAttack ()
	{
		
		// No offhand attack while the main weapon object is active.
		if (character.weaponObj.activeSelf) 
		{
			return false;
		}
		return true;
	}

	public virtual void Use (Transform target)
	{
	}

	protected virtual void UpdateTimeScaleDelayStart (string clipName)
	{
		if (clipName.Contains ("jump"))
		{
			startAttackTimeRatio = 1.4f;
		} else if (clipName.Contains ("run"))
		{
			startAttackTimeRatio = 1.4f;
		} else
		{
			startAttackTimeRatio = 1;
		}
	}

	public virtual IEnumerator StartOffhandAttack ()
	{
		if (attackCooldownTime > 0 || character.attacking || character.offhandAttacking ||
			(isSingleBullet && so != null)) {
			yield break;
		}			
		if (offhandData == null)
			yield break;
		animType = offhandData ["animType"].ToString ();
		// Mid-air use is allowed only when the animation config marks this animType as usable
		// mid-air.
		if (!character.isGrounded && !ConfigManager.AnimationConfig ["offhand"] [animType] ["canUseMidAir"].ToBool ())
			yield break;
		// When UseMana returns false, no attack flags are set; the low-mana sound and the mana
		// text flash play instead.
		if (!lifeUnit.UseMana (mana))
		{
			SoundManager.Play3dSound (gameObject, "Sounds/SFX/mana_low", true, true, 1, false, true, 60f);
			var tw = UIIngame.instance.manaText.GetComponent<TweenAlpha> ();
			tw.ResetToBeginning ();
			tw.PlayForward ();
			yield break;
		}
		character.offhandAttacking = true;	
		character.offhandObj.SetActive (true);

		// The facing is captured here, so Use and its subclasses throw the way the character faced
		// at the start even if it turns later.
		startAttackDirection = character.GetDirection ();
		Transform target = null;
		if (isTargetRequired)
		{
			target = FindClosetTarget ();
		}
		character.StartAttackAnim ((byte)type);
		AttackTimeInfo baseAttackTimeInfo = ConfigManager.OffhandBaseAttackTimeInfo [animType];
		// Timing example: offhandAttackS 2 gives attackTime 0.5 s; startPercent 40 gives
		// attackStartTime 0.2 s; preparePercent 50 gives a 0.1 s prepare time, and the cooldown is
		// the full 0.5 s.
		attackTime = 1 / character.characterEquiment.characterStats.offhandAttackS;
		attackCooldownTime = attackTime;
		attackStartTime = attackTime * (baseAttackTimeInfo.startPercent / 100);
		attackStartPrepareTime = attackStartTime * (baseAttackTimeInfo.preparePercent / 100);

		character.isOnTurningLock = true;
		if (character.animator.GetCurrentAnimatorClipInfo (0).Length >0)
		{
			// This waits, for at most one attack time, for a clip containing "_start", so the ratio
			// comes from the real start clip; an attack ended meanwhile (a dash) throws nothing.
			float clipWaitStartTime = Time.time;
			while (character.offhandAttacking && !character.animator.GetCurrentAnimatorClipInfo (0) [0].clip.name.Contains ("_start") &&
				Time.time - clipWaitStartTime < attackTime)
			{
				yield return null;
			}
			if (!character.offhandAttacking)
				yield break;
			string clipName = character.animator.GetCurrentAnimatorClipInfo (0) [0].clip.name;
			UpdateTimeScaleDelayStart (clipName);
		}

		// Use runs from the delay callback, not from this coroutine, after the prepare time times
		// startAttackTimeRatio, such as 0.03 s for a 0.1 s prepare and ratio 0.3.
		GameManager.instance.StartDelay (attackStartPrepareTime *startAttackTimeRatio, delegate
		{
			Use (target);
		});
		yield return new WaitForSeconds (attackStartPrepareTime);

		if (character.offhandAttacking)
		{			
			float remainingAttackStartTime = attackStartTime - attackStartPrepareTime;
			if (remainingAttackStartTime > 0)
			{
				yield return new WaitForSeconds (remainingAttackStartTime);
			}
			// Continuing the example, movementRestrictEndPercent 50 splits the remaining 0.3 s so
			// that movement and turning are freed after 0.15 s, and StopAttack follows 0.15 s
			// later.
			float attackEndTime = attackTime - (attackStartPrepareTime + remainingAttackStartTime);
			float attackEndTimeWithOffset = attackEndTime * (baseAttackTimeInfo.movementRestrictEndPercent / 100);
			yield return new WaitForSeconds (attackEndTimeWithOffset);
			if (!isChanneling)
			{
				character.isOnMovementRestrict = false;
				character.isOnTurningLock = false;
				character.SetDirection (character.GetDirection ());

			}
			yield return new WaitForSeconds (attackEndTime-attackEndTimeWithOffset);
		}
		// Channeling weapons keep movement locked and skip StopAttack here.
		if (!isChanneling)


		{
			StopAttack ();
		}
	}

	public virtual void StartAttack ()
	{

	}

	public virtual void StopAttack ()
	{
		
		character.offhandAttacking = false;
		character.isOnMovementRestrict = false;
		character.isOnTurningLock = false;
		character.offhandObj.SetActive (false);	
		character.SetDirection (character.GetDirection ());
	}

	public virtual Transform FindClosetTarget ()
	{
		float closetDist = 0;
		int mask = (1 << LayerMask.NameToLayer ("Default"));
		Collider2D[] colliders = Physics2D.OverlapCircleAll (transform.position, range, mask);
		Collider2D closetCollider = null;
		foreach (Collider2D collider in colliders)
		{
			HitBox hitBox = collider.GetComponent<HitBox> ();
			if (hitBox == null || hitBox.lifeUnit == null || hitBox.lifeUnit.teamId == this.lifeUnit.teamId)
				continue;
			if (closetCollider == null)
			{
				closetDist = Vector3.Distance (transform.position, collider.transform.position);
				// Only enemies ahead of the facing direction qualify, and ties go to the later
				// collider because of <=; if the first hostile checked is behind, the next one is
				// treated as the first again.
				if ((collider.transform.position.x - transform.position.x) * character.GetDirection () > 0)
				{
					closetCollider = collider;
				}
			} else
			{
				float dist = Vector3.Distance (transform.position, collider.transform.position);
				if ((collider.transform.position.x - transform.position.x) * character.GetDirection () > 0 && dist <= closetDist)
				{
					closetCollider = collider;
					closetDist = dist;
				}
			}
		}
		if (closetCollider == null)
			return null;
		else
			return closetCollider.transform;

	}

	public virtual void CancelAttack ()
	{
	}

	public void UpdateBulletDamageTrigger (DamageTrigger damageTrigger)
	{
		damage = character.characterStats.offhandDamage;
		damageTrigger.damage = character.characterStats.offhandDamage;
		damageTrigger.critC = character.characterStats.offhandCritC;
		damageTrigger.critD = character.characterStats.offhandCritD;
		damageTrigger.knockB = character.characterStats.offhandKnockB;
	}

	public static Vector3 GetTargetCenter (Transform target)
	{
		BoxCollider2D boxCollider2D = target.GetComponent<BoxCollider2D> ();
		if (boxCollider2D == null)
			return target.transform.position;
		Vector2 offset = boxCollider2D.offset;
		// Moves the point up by half the box collider's y offset: an offset of 2 raises it by 1.
		return target.transform.position + new Vector3 (0, offset.y / 2, 0);
	}
}
