/*
 * Slides a UI icon toward targetPos at 1000 units per second and can hide it on arrival.
 */
using UnityEngine;

public class UpgradedIcon : MonoBehaviour
{
	public string itemId;
	public UISprite uiSprite;
	public Vector3 targetPos;
	public bool hideWhenReachTarget = false;
	
	
	void Start ()
	{
		
	}

	void Update ()
	{
		transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetPos, Time.deltaTime * 1000);
		
		if (hideWhenReachTarget && Vector3.Distance(transform.localPosition, targetPos) <0.05f)
		{
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Clears the hide flag on every disable, so each new trip must set it again.
	/// </summary>
	void OnDisable()
	{
		hideWhenReachTarget = false;
	}
	
	
	public void SetItemId(string itemId)
	{
		this.itemId = itemId;
		// The item id is also the sprite name in the atlas.
		uiSprite.spriteName = itemId;
	}
}
