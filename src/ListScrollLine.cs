/*
 * A ListBase subclass that adds nothing of its own; its Start and Update are empty.
 */
using UnityEngine;

public class ListScrollLine : ListBase
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
