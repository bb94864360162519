/*
 * A light beam whose box collider grows downward when it is on and shrinks away when it is off,
 * while its sprites fade in. Start registers it with GameManager and applies startStatus without
 * animation. ApplyLightSettings records the full collider size that Update grows toward. Switching
 * the light on through OnSwitchTrigger also feeds progress stats, achievements and a room side
 * quest.
 */
using UnityEngine;
public class LightObject : MonoBehaviour {
	public bool startStatus=false;
	private bool _status=false;
	public float angle;
	public float length;

	public float sizeMin;

	public float sizeMax;
	private BoxCollider2D box;
	private Vector2 boxSize;

	private SpriteRenderer[] sprites;
	private float scaleSpeed=200;

	private bool isNew=true;
	/// <summary>
	/// Each assignment, on or off, raises onLightTurnedOn if a handler is registered.
	/// </summary>
	public bool status{
		get{return _status;}
		set{
			_status=value;

			if(EventManager.instance.onLightTurnedOn!=null)
			{
				EventManager.instance.onLightTurnedOn(this);
			}
		}
	}
	// Use this for initialization
	void Start () {
		GameManager.instance.AddLight(this);
		if(Room.instance.roomData.inited)
		{
			isNew=false;
		}
		SetStatus(startStatus);
	}
	void OnDestroy()
	{
		if(GameManager.instance!=null)
		{
			GameManager.instance.RemoveLight(this);
		}
	}
	// Update is called once per frame
	void Update () {
		if(box!=null)
		{
			if(status)
			{
				// box is set only by ApplyLightSettings, so nothing animates before that call.
				// Growth is 200 units per second, and an overshoot is clamped to boxSize on the
				// next frame.
				if(box.size.y<boxSize.y)
				{
					box.size+=Vector2.up*scaleSpeed*Time.deltaTime;
				}
				else if(box.size.y>boxSize.y)
				{
					box.size=boxSize;
				}
			}
			else
			{
				if(box.size.y>0&&GetComponent<Collider2D>().enabled)
				{
					box.size-=Vector2.up*scaleSpeed*Time.deltaTime;
					// Once the height floors to zero or below, the collider is disabled, which
					// also stops the shrinking because the check above tests it.
					if(Mathf.FloorToInt(box.size.y)<=0)
					{
						GetComponent<Collider2D>().enabled=false;
					}
				}
			}
			// An offset of minus half the height keeps the top edge at the origin, so the beam
			// extends downward.
			box.offset=-Vector2.up*box.size.y/2;
		}
	}
	void FixedUpdate () {
		
	}
	public void ApplyLightSettings()
	{
		if(transform.childCount>0)
		{
			Transform centerQuad=transform.FindChild("Center");
			Transform leftQuad=transform.FindChild("Left");
			Transform rightQuad=transform.FindChild("Right");
			// With sizeMin 10 and length 30, the centre quad gets width scale 1 and height scale
			// 1, and the side quads sit at x -4 and 4.
			centerQuad.transform.localScale=new Vector3((sizeMin-2)/8,length/30,1);
			leftQuad.transform.localScale=new Vector3(leftQuad.transform.localScale.x,length/30,1);
			rightQuad.transform.localScale=new Vector3(rightQuad.transform.localScale.x,length/30,1);
			
			leftQuad.transform.localPosition=new Vector3(-(sizeMin-2)/2,0,0);
			rightQuad.transform.localPosition=new Vector3((sizeMin-2)/2,0,0);
		}
		box=GetComponent<Collider2D>() as BoxCollider2D;
		if(box)
		{
			box.size=new Vector2(sizeMin,length);
			box.offset=new Vector2(0,-box.size.y/2);
			boxSize=box.size;
		}

	}
	public void SetStatusWithAnim(bool status,bool playAnim)
	{
		if(sprites==null)
		{
			sprites=GetComponentsInChildren<SpriteRenderer>();
		}
		this.status=status;
		if(status)
		{
			// Switching off leaves the collider enabled so that Update can shrink it first.
			GetComponent<Collider2D>().enabled=status;
		}
		foreach(SpriteRenderer sp in sprites)
		{
			Color c=sp.color;
			// Alpha starts at 0, so switching on either fades in or jumps to 1, and switching off
			// leaves the sprites invisible with their tween stopped.
			c.a=0;
			sp.color=c;
			TweenAlphaUnitySprite twAlpha=sp.GetComponent<TweenAlphaUnitySprite>();
			if(status)
			{
				if(playAnim)
				{
					twAlpha.ResetToBeginning();
					twAlpha.PlayForward();
				}
				else
				{
					c.a=1;
					sp.color=c;
				}
			}
			else
			{
				if(twAlpha.enabled)
				{
					twAlpha.enabled=false;
				}
			}
		}
	}
	public void SetStatus(bool status)
	{
		SetStatusWithAnim(status,false);
	}
	public void SetStatus(bool status,bool playAnim)
	{
		SetStatusWithAnim(status,playAnim);
	}
    void OnSwitchTrigger() {
		SetStatusWithAnim(!status,true);
		if(status)
		{
			// isNew counts only the first switch-on of a light created in a room whose data was
			// not yet inited, and only when ProgressStats exists.
			if(isNew)
			{
				if(ConfigManager.InventoryPlayerConfig.ContainsKey("ProgressStats"))
				{
					ConfigManager.InventoryPlayerConfig["ProgressStats"]["Light"]=1+(int)ConfigManager.InventoryPlayerConfig["ProgressStats"]["Light"];
					isNew=false;
				}
			}

			if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("TurnOnALightSwitchForThe1stTime"))
			{
				AchievementManager.instance.UpdateAchievement("TurnOnALightSwitchForThe1stTime",1);
			}
			if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("SwitchTheLightOn100Times"))
			{
				AchievementManager.instance.UpdateAchievement("SwitchTheLightOn100Times",1);
			}
						
			if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("TurnOnAllLightsInOnePlayThrough"))
			{
				
				if (GameManager.instance.GetNumberOfLightsOff()==0&&MiniMap.instances[0].GetNumberOfUnvisitRoom()==0)
				{
					
					AchievementManager.instance.UpdateAchievement("TurnOnAllLightsInOnePlayThrough",1);
				}
			}
			// The room's Scout quest advances when the number of lights on equals the child count
			// of lightsGroup.
			if(Room.instance.GetLightsOn()==Room.instance.lightsGroup.childCount)
			{
				QuestManager.instance.UpdateSideQuests("Scout"+Room.instance.roomData.name,"scout",1);
				
				
				
			}
		}

	}
}
