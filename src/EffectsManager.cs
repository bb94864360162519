/*
 * Caches the Animator of the Attack child under effectsGroup and shows it on demand. Each time it
 * fires the hit trigger and hides the effect again after half a second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EffectsManager : MonoBehaviour {
	public 	Transform effectsGroup;
	private Dictionary<string, Animator> effects;
	// Use this for initialization
	void Start () {
		effects = new Dictionary<string, Animator>();
		Animator animator = GetComponent<Animator>();
		// Only the attack key is registered, so Show with any other name throws
		// KeyNotFoundException.
		effects["attack"] = effectsGroup.FindChild("Attack").gameObject.GetComponent<Animator>();
		effects["attack"].gameObject.SetActive(false);
	}
	
	void Awake()
	{
	}

	public void Show(string name)
	{
		effects[name].gameObject.SetActive(true);
		effects["attack"].SetTrigger("hit");
		StartCoroutine(HideEffect("attack"));
	}

	IEnumerator HideEffect(string name)
	{
		yield return new WaitForSeconds(0.5f);
		effects[name].gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update () {
	
	}
}
