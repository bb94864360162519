/*
 * Rolls events whose odds climb after each miss: a roll's chance is tries divided by a maximum
 * derived from the expected chance, and a hit resets the count. Static methods keep one roller per
 * string key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PRD
{
	public static Dictionary<string, PRD> PRDs = new Dictionary<string, PRD>();
	public string prdId;

	private int maxTries;
	private int currentTries;

	private float actualChance;

	private float _expectedChance = -1f;

	public float expectedChance
	{
		get
		{
			return _expectedChance;
		}
		set
		{
			bool isUpdated = _expectedChance != value;
			_expectedChance = value;

			if (isUpdated) {
				// Only a changed value resets the streak; for example, 0.25 gives maxTries 4, so
				// rolls succeed with chance 0.25, 0.5, 0.75, then 1.
				maxTries = Mathf.CeilToInt (1f / expectedChance);
				currentTries = 0;
				actualChance = expectedChance;
			}
		}
	}

	public PRD(float expectedChance){
		this.expectedChance = expectedChance;
	}

	public static bool GetPRD(string prdId, float expectedChance = -1)
	{
		// An existing key keeps its first chance and ignores the argument, which is only used on
		// creation, where a negative value becomes 1.
		if (PRDs.ContainsKey (prdId)) {
			return PRDs [prdId].GetNextChance ();
		} else {
			if (expectedChance < 0) {
				expectedChance = 1f;
			}

			PRD prd = new PRD (expectedChance);
			prd.prdId = prdId;
			PRDs.Add (prdId, prd);

			return prd.GetNextChance ();
		}
	}

	public static bool DisposePRD(string prdId){
		if (PRDs.ContainsKey(prdId)) {
			PRDs.Remove (prdId);
			return true;
		}

		return false;
	}

	public bool GetNextChance(){
		currentTries++;
		actualChance = (float)currentTries / (float)maxTries;

		bool isOccured = actualChance >= UnityEngine.Random.value;

		if (isOccured) {
			currentTries = 0;
			actualChance = expectedChance;
		}


		return isOccured;
	}
}
