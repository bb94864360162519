// Stands in for Cartoon FX's CFX_AutoDestructShuriken: once enabled, it removes its particle effect when the
// effect is finished. Particles emit nothing here, so an effect is finished at once: it goes the next frame.
using System.Collections;
using UnityEngine;

public class CFX_AutoDestructShuriken : MonoBehaviour
{
	void OnEnable()
	{
		StartCoroutine(RemoveWhenFinished());
	}

	IEnumerator RemoveWhenFinished()
	{
		yield return null;
		Destroy(gameObject);
	}
}
