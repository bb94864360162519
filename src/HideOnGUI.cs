/*
 * Hides every child UIRect (alpha 0) while a GUI screen is selected or forceOffHideOnGUI is set,
 * and otherwise restores the alphas recorded in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class HideOnGUI : MonoBehaviour
{
	private UIRect[] uiRects;
	/// <summary>
	/// Recorded once in Start, so any later change to a child's alpha is overwritten on the next
	/// restore.
	/// </summary>
	private Dictionary<UIRect, float> defaultAlphas = new Dictionary<UIRect, float>();
    
    void Start()
    {
		uiRects = GetComponentsInChildren<UIRect>();
		if (uiRects.Length > 0) 
		{
			foreach (UIRect uiRect in uiRects) 
			{
				defaultAlphas[uiRect] = uiRect.alpha;
			}
		}
    }
    
    void Update()
    {
		if (uiRects.Length > 0) 
		{
			if (GUIManager.instance.selectedGUIObject != null || GUIManager.instance.forceOffHideOnGUI == true) 
			{
				foreach (UIRect uiRect in uiRects) 
				{
					uiRect.alpha = 0;
				}	
			}
			else
			{
				foreach (UIRect uiRect in uiRects) 
				{
					uiRect.alpha = defaultAlphas[uiRect];
				}
			}
		}
    }
}
