/*
 * Shows tooltips with a fade, keeping one cached instance per prefab in a static dictionary.
 * CreateTooltip reuses that instance unless a new one is asked for, fills it through ProcessData,
 * which subclasses extend, and fades it in. HideTooltip fades it out.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class TooltipBase : GUIObject 
{
	public UILabel labelLabel;
	public UILabel labelDesc;
	public UISprite background;
	public GameObject prefab;
	public bool isTooltipShown;
	public string mainStat;
	public TweenAlpha twnAlpha;
	
	public static Dictionary<GameObject, TooltipBase> tooltipCache = new Dictionary<GameObject, TooltipBase>();

	public static TooltipBase CreateTooltip(GameObject tooltipPrefab, JsonData tooltipData = null, bool newInstance = false, GameObject targetParent = null, string mainStat = null)
	{
		TooltipBase ttb = null;

		// A new instance replaces the cached entry, so later calls reuse the newest one.
		if (newInstance || !tooltipCache.ContainsKey(tooltipPrefab))
		{
			if (targetParent == null)
				targetParent = GUIManager.instance.tooltipContainer;

			ttb = targetParent.InstantiatePrefab<TooltipBase>(tooltipPrefab);

			if (tooltipCache.ContainsKey(tooltipPrefab))
			{
				tooltipCache[tooltipPrefab] = ttb;
			}
			else
			{
				tooltipCache.Add(tooltipPrefab, ttb);
			}
		}
		else
		{
			ttb = tooltipCache[tooltipPrefab];
		}

		ttb.mainStat = mainStat;
		ttb.ShowTooltip(tooltipData);
		
		return ttb;
	}

	public void HideTooltip()
	{
		PlayAnimShowTooltip(false);
		isTooltipShown = false;
	}

	public void ShowTooltip(JsonData tooltipData)
	{
		data = tooltipData;
		
		// Null data skips ProcessData and leaves the previous texts in place.
		if (data != null)
			ProcessData();

		PlayAnimShowTooltip();
		isTooltipShown = true;
	}

	public virtual void ProcessData()
	{
		if (data.ContainsKey("label"))
		{
			labelLabel.gameObject.SetActive(true);
			labelLabel.text = data["label"].ToString();
		}
		else
			labelLabel.gameObject.SetActive(false);

		if (data.ContainsKey("desc"))
		{
			labelDesc.gameObject.SetActive(true);
			labelDesc.text = data["desc"].ToString();
		}
		else
			labelDesc.gameObject.SetActive(false);
	}

	public virtual void PlayAnimShowTooltip(bool isShown = true)
	{
		// Hiding an inactive tooltip does nothing; otherwise hiding only reverses the fade, and
		// the object stays active.
		if (!isShown && !gameObject.activeSelf)
			return;
		
		gameObject.SetActive(true);
		
		if (widget == null)
			gameObject.AddComponent<UIWidget>();
		
		// Created once, fading from 0 to 1 over 0.2 s; playing it in reverse fades out.
		if (twnAlpha == null)
		{
			twnAlpha = gameObject.GetOrAddComponent<TweenAlpha>();
			twnAlpha.from = 0;
			twnAlpha.to = 1;
			twnAlpha.duration = 0.2f;
		}
		
		if (isShown)
		{
			twnAlpha.PlayForward();
		}
		else
		{
			twnAlpha.PlayReverse();
		}
	}

	void OnDestroy()
	{
		// Clears the entries for every prefab, so the next CreateTooltip call builds fresh
		// instances.
		tooltipCache.Clear();
	}

}
