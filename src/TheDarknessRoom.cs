/*
 * Holds the boss room's anchor transforms and gives the boss aggregate light operations: counting
 * lit lights and switching all of them off.
 */
using UnityEngine;

public class TheDarknessRoom : MonoBehaviour {

	public Transform lightGroupTrans;
	public Transform bossTrans;
	public Transform enemiesGroup;
	public Transform enemyPositions;
	public Transform enemySpawns;

	// Use this for initialization
	void Start () {
	}
	
	/// <summary>
	/// A light counts as lit while isInteracted is set, until AllLightsDown resets it.
	/// </summary>
	public int GetNumberOfFixedLights() {
		int n = 0;
		foreach(TheDarknessLight light in lightGroupTrans.GetComponentsInChildren<TheDarknessLight>()) {
			if(light.isInteracted) {
				n++;
			}
		}
		return n;
	}

	public void AllLightsDown() {
		foreach(TheDarknessLight light in lightGroupTrans.GetComponentsInChildren<TheDarknessLight>()) {
			light.SetStatus(false);
			light.RemoveLightUnit();
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
}
