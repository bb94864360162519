/*
 * Holds a list of bone names set in the Inspector.
 */
using UnityEngine;

public class ElementBoneData : MonoBehaviour
{
	public string[] boneNames;

	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}
}
