/*
 * Shows one tutorial speech bubble built from a JSON entry: Start reads the entry once to place
 * the bubble, build its text and inline buttons, and set up the optional skip button, arrow sprite
 * and frame. Text containing {name} markers is split into alternating label and button widgets
 * kept in listComp, and each frame Update lays them out in one centred row. Update also keeps the
 * bubble over a scene target when isFollowTarget is set, and removes itself from TutorialManager's
 * lists once that target is gone. It also re-places the arrow each frame from the arrow sprite
 * name.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class TutorialItem : MonoBehaviour
{
	
	
	private string tutKey;
	
	public GameObject buttonPref;
	public GameObject tutLabelPref;
	
	public UISprite bubble;
	public UISprite mark;
	public UILabel tutLabel;
	public UISprite arrow;
	public UISprite frame;
	
	/// <summary>
	/// Total horizontal padding in pixels added to the text width to get the bubble width.
	/// </summary>
	private static int BORDER_SPACE = 100;
	private static float SPACE_WIDTH = 4;
	private static float CHAR_WIDTH = 7;
	
	/// <summary>
	/// Moves the pulsing mark in from the bubble's top-right corner: a 300x150 bubble puts it at
	/// (142.5, 62.5).
	/// </summary>
	static Vector3 markOffset = new Vector3(-7.5f,-12.5f,0);
	
	public Transform target;
	public bool isFollowTarget = false;
	
	/// <summary>
	/// Label and button widgets, kept in reading order so UpdateButtonPos can lay them out left to
	/// right.
	/// </summary>
	private List<UIWidget> listComp = new List<UIWidget>();
	
	public JsonData tutData;
	
	public bool onGUI = false;
	
	/// <summary>
	/// Set only when the text holds button markers; widget widths are then read every frame and the
	/// row and bubble are re-sized from them.
	/// </summary>
	private bool needUpdatePos = false;
	
	
	void Start ()
	{
		TweenAlpha tweenAlpha = mark.gameObject.GetOrAddComponent<TweenAlpha>();
		tweenAlpha.from = 0.5f;
		tweenAlpha.to = 1f;
		tweenAlpha.duration = 0.25f;
		tweenAlpha.style = UITweener.Style.PingPong;
		
		tweenAlpha.PlayForward();
		
		if (tutData != null)
		{
			
			
			// "pos" is a space-separated "x y" pair; see ParsePosition.
			if (tutData.ContainsKey("pos"))
				transform.localPosition = ParsePosition(tutData["pos"].ToString());
			
			
			string label = tutData["label"].ToString();
			// Multi-line text wraps at the configured "size" width and grows downward, while the
			// bubble keeps a fixed 150 height.
			if (tutData["type"].ToString() == "MulLine")
			{
				GameObject lb = InitLabel(label);
				
				tutLabel = lb.GetComponent<UILabel>();
				
				tutLabel.transform.localPosition = Vector3.zero;
				tutLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
				
				tutLabel.width = tutData["size"].ToInt();
				
				bubble.height = 150;
				
				needUpdatePos = false;
			}
			else
			{
				if (label.IndexOf("{", 0) < 0)
				{
					GameObject lb = InitLabel(label);
					
					tutLabel = lb.GetComponent<UILabel>();
					
					tutLabel.transform.localPosition = Vector3.zero;
					tutLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
					
					needUpdatePos = false;
				}
				else
				{
					int count = 0;
					
					int startIndex= 0;
					// Each pass cuts out the first {name}, making a label from the text before it
					// and a button named by the text inside it. For "A {B} C {D} E" the first pass
					// makes "A " and button B and leaves "A  C {D} E". The second pass makes " C "
					// and button D. The tail " E" becomes the last label.
					while(label.IndexOf("{", 0) >= 0)
					{
						
						int s =  label.IndexOf("{", 0);
						int e =  label.IndexOf("}", 0);
						
						string part = label.Substring(startIndex, s-startIndex);
						
						GameObject lb = InitLabel(part);
						
						listComp.Add(lb.GetComponent<UIWidget>());
						
						
						string btLabel = label.Substring(s+1, e-s-1);


						GameObject bt = InitButton(btLabel);
						listComp.Add(bt.GetComponent<UIWidget>());
						
						
						// Removing the marker makes the next brace search start from the text that
						// follows it, and the kept start index s is where that text now begins.
						label = label.Replace("{"+btLabel+"}", string.Empty);
						
						
						
						startIndex = s;
						
						if (label.IndexOf("{", 0) < 0)
						{
							string part2 = label.Substring(startIndex, label.Length - startIndex);
							GameObject lb2 = InitLabel(part2);
							listComp.Add(lb2.GetComponent<UIWidget>());
						}
						
						
						
						
						
						
						
						count ++;
						// Stops after 100 passes so a label whose braces never shrink cannot hang
						// the frame.
						if (count > 100)
						{
							Debug.Log("endless loop");
							break;
						}
						
						
					}
					
					needUpdatePos = true;
					
				}
			}
		}
		
		
		
		if (!needUpdatePos)
		{
			// Single-widget bubbles are sized once here, because Update will not re-size them.
			bubble.width = tutLabel.width + BORDER_SPACE;
			
			mark.transform.localPosition = new Vector3(bubble.width/2, bubble.height/2, 0) + markOffset;
		}
		
		
		if (tutData.ContainsKey("pressToSkip"))
		{
			GameObject skipButton = InitButton(tutData["pressToSkip"].ToString());
			
			skipButton.transform.localPosition = new Vector3(0, -bubble.height/2, 0);
		}
		
		if (tutData.ContainsKey("arrow"))
		{
			arrow.gameObject.SetActive(true);
			arrow.spriteName = tutData["arrow"].ToString();
			arrow.MakePixelPerfect();
			
			
		}
		
		if (tutData.ContainsKey("frame"))
		{
			frame.gameObject.SetActive(true);
			Vector2 framePos = (Vector2)ParsePosition(tutData["frame"].ToString());
			frame.width = Mathf.FloorToInt(framePos.x);
			frame.height = Mathf.FloorToInt(framePos.y);
			
			// Puts the frame below the bubble with a 20-pixel gap split between both halves.
			// Unless "frameFollow" is true, it also cancels the item's own x offset.
			frame.transform.localPosition = Vector3.down * (framePos.y + bubble.height + 20)/2 
				+ (tutData["frameFollow"].ToBool() ? Vector3.zero : Vector3.left * transform.localPosition.x);
			
		}
		else
		{
			frame.gameObject.SetActive(false);
		}
	}

	GameObject InitButton(string buttonName)
	{
		GameObject button = Instantiate(buttonPref) as GameObject;
		button.transform.parent = transform;
		button.transform.localScale = Vector3.one;
		
		button.GetComponent<CustomButton>().buttonName = buttonName;
		button.GetComponent<CustomButton>().actionName = string.Empty;
		
		return button;
	}

	GameObject InitLabel(string text)
	{
		GameObject lb = Instantiate(tutLabelPref) as GameObject;
		lb.transform.parent = transform;
		lb.transform.localScale = Vector3.one;
		
		lb.GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ResizeFreely;
		
		lb.GetComponent<UILabel>().text = text;
		
		return lb;
	}
	
	/// <summary>
	/// Expects at least two space-separated numbers; the z coordinate is always 0.
	/// </summary>
	Vector3 ParsePosition(string str)
	{
		string[] splitVToStr = str.Split(' ');
		return new Vector3(float.Parse(splitVToStr[0]), float.Parse(splitVToStr[1]), 0);
	}
	
	/// <summary>
	/// Needs a main camera and a 2D collider on the target. For a box collider it aims at the top
	/// centre of the box plus one world unit, then places the bubble at the converted UI position.
	/// </summary>
	void UpdateTextPosition()
	{
		if (Camera.main == null)
			return;
		
		if (target.GetComponent<Collider2D>() == null)
			return;
		
		
		Vector3 offset = Vector3.zero;
		if (target.GetComponent<Collider2D>() as BoxCollider2D != null)
		{
			BoxCollider2D box = (BoxCollider2D)target.GetComponent<Collider2D>();
			
			offset = Vector3.up * (box.offset.y + box.size.y/2);
			offset += Vector3.right * box.offset.x;
			offset += Vector3.up; //padding
			
		}
		
		
		Vector3 targetNGUIPos = UIIngame.GetNGUIPosFromWorldPos(target.position + offset);
		
		
		
		transform.position = targetNGUIPos;
		
		
		
		
	}
	
	
	/// <summary>
	/// Two passes: the first adds up the label and button widths, and the second sets each widget's
	/// centre from the left edge. For widths 60, 40 and 80 the total is 180, the centres are -60,
	/// 10 and 90, and the bubble is 280 wide.
	/// </summary>
	void UpdateButtonPos()
	{
		int totalWidth = 0;
		for (int i = 0 ; i < listComp.Count; i++)
		{
			if (listComp[i].GetComponent<CustomButton>() == null)//la label
			{
				totalWidth += listComp[i].width;
			}
			else
			{
				totalWidth += (int)listComp[i].GetComponent<CustomButton>().GetButtonWidth();
			}
		}
		
		float startX = -totalWidth * 0.5f;
		
		for (int i = 0 ; i < listComp.Count; i++)
		{
			int compWidth = 0;
			
			if (listComp[i].GetComponent<CustomButton>() == null)//la label
			{
				compWidth = listComp[i].width;
			}
			else
			{
				compWidth = (int)listComp[i].GetComponent<CustomButton>().GetButtonWidth();
			}
			
			listComp[i].transform.localPosition = Vector3.right * (startX + compWidth*0.5f);
			startX += compWidth;
		}
		
		bubble.width = totalWidth + BORDER_SPACE;
		mark.transform.localPosition = new Vector3(bubble.width/2, bubble.height/2, 0) + markOffset;
	}
	
	
	float GetStringWidth(string aString, float fontSize)
	{
		float width = 0;
		for (int i = 0; i < aString.Length; i++)
		{
			char c = aString.ToCharArray(0, aString.Length)[i];
			if (c == ' ')
			{
				width += fontSize * 0.25f;
			}
			else if (char.IsUpper(c) && c != 'I')
			{
				width += fontSize * 0.7f;
			}
			else
			{
				width += fontSize * 0.5f;
			}
		}
		
		return width;
	}
	
	
	void Update ()
	{
		
		
		if (needUpdatePos)
		{
			UpdateButtonPos();
		}
		
		if (isFollowTarget)
		{
			if (target != null)
			{
				UpdateTextPosition();
			}
			else
			{
				
				// A lost target ends this tutorial: it drops out of both manager registries and
				// destroys its own object.
				TutorialManager.instance.listItem.Remove(this);
				TutorialManager.instance.listTut.Remove(this.gameObject.name);
				Destroy(this.gameObject);
			}
		}
		
		if (tutData.ContainsKey("arrow"))
		{
			float x = 0;
			float y = 0;
			switch (arrow.spriteName)
			{
				// The left-edge arrow is pinned 10.5 in from the bubble's left side, and its
				// height comes from "arrowPos". The other two arrow sprites take x from "arrowPos"
				// and a fixed y that depends on whether the bubble is multi-line.
				case "arrow3":
					x = -bubble.width/2 + 10.5f;
					y = tutData["arrowPos"].ToFloat();
					break;
				case "arrow2":
						x = tutData["arrowPos"].ToFloat();
						y = tutData["type"].ToString() == "MulLine" ? -66 : -41;
					break;
				case "arrow1":
						x = tutData["arrowPos"].ToFloat();
						y = tutData["type"].ToString() == "MulLine" ? 55.5f : 43;
					break;
			}
			
			arrow.transform.localPosition = new Vector3(x,y,0);
			
		}
	}
}
