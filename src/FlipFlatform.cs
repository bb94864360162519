/*
 * Tweens a platform root between a closed and an open angle and, when a rotation finishes, leaves
 * at most one of the flatform entries active and solid. Start mirrors the visual for pieces not
 * named Center, applies any JSON passed to SetData beforehand, sets up the tween and its finish
 * handler, then calls SetStatus. A switch trigger or, with isAuto, a countdown toggles the status.
 */
using UnityEngine;
using LitJson;
public class FlipFlatform : MonoBehaviour {
	public SwitchController switchController;
	public Transform rotateRoot;
	public GameObject[] flatform=new GameObject[4];
	public float waitTime;
	private float waitTimer=0;
	public float rotateTime;
	public float closeAngle;
	public float openAngle;
	private TweenRotation twRot;
	public bool status;
	public bool isAuto;
	private JsonData data;
	// Use this for initialization
	void Start () {
		if(!name.Contains("Center"))
		{
			Transform flipVisual=transform.FindChild("rotateRoot").FindChild("FlatformVisual");
			Vector3 visualScale=flipVisual.localScale;
			visualScale.x*=-1;
			flipVisual.localScale=visualScale;
			// Negating x scale mirrors the visual around its pivot, so it is moved right by one
			// tile width to cover the same area.
			flipVisual.transform.localPosition+=Vector3.right*flipVisual.GetComponent<SpriteTiling>().tileSize.x;
		}
		if(data!=null)
		{
			Debug.Log("Reload"+name);
			waitTime=(float)((double)data["waitTime"]);
			rotateTime=(float)((double)data["rotateTime"]);
			closeAngle=(float)((double)data["closeAngle"]);
			openAngle=(float)((double)data["openAngle"]);
		}
		waitTimer=waitTime;
		twRot=rotateRoot.GetComponent<TweenRotation>();
		twRot.from=new Vector3(0,0,closeAngle);
		twRot.to=new Vector3(0,0,openAngle);
		twRot.duration=rotateTime;
		EventDelegate.Add(twRot.onFinished,()=>{
			if(twRot.direction==AnimationOrTween.Direction.Forward)
			{
				for(int i=0;i<flatform.Length;i++)
				{
					// The chosen index is the angle over 90, modulo 4: openAngle 180 selects entry
					// 2. A negative angle or one that is not a multiple of 90 matches no index, so
					// every entry is deactivated.
					if(i==(openAngle/90)%4)
					{
						if(!flatform[i].activeSelf)
						{
							flatform[i].SetActive(true);
						}
						if(flatform[i].layer!=LayerMask.NameToLayer("Flatform"))
						{
							flatform[i].layer=LayerMask.NameToLayer("Flatform");
						}
					}
					else
					{
						flatform[i].SetActive(false);
					}
				}
			}
			else
			{
				for(int i=0;i<flatform.Length;i++)
				{
					if(i==(closeAngle/90)%4)
					{
						if(!flatform[i].activeSelf)
						{
							flatform[i].SetActive(true);
						}
						if(flatform[i].layer!=LayerMask.NameToLayer("Flatform"))
						{
							flatform[i].layer=LayerMask.NameToLayer("Flatform");
						}
					}
					else
					{
						flatform[i].SetActive(false);
					}
				}
			}
		});
		SetStatus(status);
	}
	public void SetData(JsonData data)
	{
		this.data=data;
	}
	void SetStatus(bool status)
	{
		this.status=status;
		// All child colliders drop to Default before the turn starts, so none is solid until the
		// finish handler restores one.
		Collider2D[] colliders=GetComponentsInChildren<Collider2D>();
		foreach(Collider2D col in colliders)
		{
			col.gameObject.layer=LayerMask.NameToLayer("Default");
		}
		if(status)
		{
			twRot.enabled=true;
			twRot.PlayForward();
			waitTimer=waitTime;
		}
		else
		{
			twRot.enabled=true;
			twRot.PlayReverse();
			waitTimer=waitTime;
		}
	}
	void OnChangeStatus(bool status)
	{
		SetStatus(status);
	}
	// Update is called once per frame
	void Update () {
		if(isAuto)
		{
			// Toggling resets waitTimer through SetStatus, so the countdown restarts at once and
			// the status alternates every waitTime.
			if(waitTimer>=0)
			{
				waitTimer-=Time.deltaTime;
				if(waitTimer<0)
				{
					OnChangeStatus(!status);
				}
			}
		}
	}
    void OnSwitchTrigger() {
		OnChangeStatus(!status);
	}
}
