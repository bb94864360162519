/*
 * Chooses and runs one of an enemy's special attacks and reports whether any of them is running.
 * Start collects every EnemySpecialAttacking on this object and its parents. CheckAttack keeps the
 * enabled ones whose IsCanAttack passes for the target's position and starts one of them at
 * random. SetStun stops whichever attacks are running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpecialAttackingManager : MonoBehaviour {

	public EnemySpecialAttacking[] specialAttackings;

	public bool attacking
	{
		get
		{
			// The property is true as long as at least one collected attack still has its
			// attacking flag set.
			foreach(EnemySpecialAttacking att in specialAttackings) {
				if(att.attacking) {
					return true;
				}
			}
			return false;
		}
	}

	public GameObject target;

	public virtual void Start()
	{
		specialAttackings = GetComponentsInParent<EnemySpecialAttacking>();
	}

	public List<EnemySpecialAttacking> currentAttackingList = new List<EnemySpecialAttacking>();

	//Chon danh sach skill.
	public virtual bool CheckAttack(GameObject target) {
		if(specialAttackings.Length == 0) {
			return false;
		}

		currentAttackingList.Clear();
		foreach(EnemySpecialAttacking att in specialAttackings) {
			if(att.enabled && att.IsCanAttack(target.transform.position)) {
				currentAttackingList.Add(att);
			}
		}

		if(currentAttackingList.Count == 0) {
			return false;
		}

		// The integer Range excludes its upper bound. With 3 candidates it picks index 0, 1 or 2
		// with equal chance.
		int random = UnityEngine.Random.Range(0, currentAttackingList.Count);
		currentAttackingList[random].StartAttack(target);
		// Returns true once an attack has started.
		return true;
	}

	public void ResetSpecialAttacking()
	{
		// This only clears the flag. Unlike SetStun it does not call StopAttack, so status, time
		// and the movement lock keep their values.
		foreach(EnemySpecialAttacking special in specialAttackings) {
			if(special.attacking) {
				special.attacking = false;
			}
		}
	}

	void Update () {
	
	}

	public void SetStun() {
		foreach(EnemySpecialAttacking special in specialAttackings) {
			if(special.attacking) {
				special.StopAttack();
			}
		}
	}

}
