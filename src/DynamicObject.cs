/*
 * Moves a hazard each physics step along a path chosen by type: back and forth along x or y,
 * clockwise around the outside of another box collider, or around a circle. Start works out the
 * path once, from inspector fields or, when data is set, from JSON values. It also sets the
 * attached DamageTrigger's damage from the activities config according to collider size.
 * FixedUpdate then calls the one updater that matches type, which moves transform.position and
 * flips direction or advances the corner index at each limit.
 */
using UnityEngine;
using LitJson;
using System.Globalization;
public class DynamicObject : MonoBehaviour {
	public int direction=1;
	public MoveType type;
	public Vector3 startPos;
	public Vector3 centerPos;
    public float moveSpeed;
	public float startPosDelta;
	public float endPosDelta;
	public Vector3 endPos;
	public BoxCollider2D targetBox;
	private TweenPosition twPos;
	private int currentIndex;
	public float radius;
	public float startAngle;
	private float currentAngle;
	public float rotateSpeed;
	public JsonData data;
	private Vector3 velocity=Vector3.zero;
	public Vector3[] boxCorner=new Vector3[4];
	private BoxCollider2D boxCollider;
	// Use this for initialization
	void Start () {
		// The collider is read as a BoxCollider2D, and a width above 1 selects the "2x2" damage
		// entry; a width of exactly 1 still counts as "1x1".
		boxCollider=GetComponent<Collider2D>() as BoxCollider2D;
		string size4Queue="1x1";
		if(boxCollider.size.x>1)
		{
			size4Queue="2x2";
		}
		gameObject.GetComponent<DamageTrigger>().damage=ConfigManager.activitiesConfig["DynamicObject"][size4Queue]["damage"].ToFloat();
		if(type==MoveType.Horizontal||type==MoveType.Vertical)
		{
			if(data==null)
			{
				// Without data, both limits are offsets along the move axis from the placed
				// position: at x 10 with startPosDelta -2 and endPosDelta 3, startPos.x is 8,
				// endPos.x is 13 and direction starts at -1.
				startPos=transform.position+(type==MoveType.Horizontal?Vector3.right:Vector3.up)*startPosDelta;
				endPos=transform.position+(type==MoveType.Horizontal?Vector3.right:Vector3.up)*endPosDelta;
				direction=startPosDelta>0?1:-1;
				transform.position=startPos+(type==MoveType.Horizontal?Vector3.right:Vector3.up)*startPosDelta*direction;
			}
			else
			{
				// JSON numbers are read as double and narrowed to float; here startPos and endPos
				// are absolute coordinates on the move axis, keeping the current other coordinate
				// and z 0.
				direction=(int)data["direction"];
				moveSpeed=(float)((double)data["moveSpeed"]);
				float fromPosDouble=(float)((double)data["startPos"]);
				float toPosDouble=(float)((double)data["endPos"]);
				if(type==MoveType.Horizontal)
				{
					startPos=new Vector3(fromPosDouble,transform.position.y,0);
					endPos=new Vector3(toPosDouble,transform.position.y,0);
				}
				else
				{
					startPos=new Vector3(transform.position.x,fromPosDouble,0);
					endPos=new Vector3(transform.position.x,toPosDouble,0);
				}
			}
		}
		if(type==MoveType.Around)
		{
			if(data==null)
			{
				// Corners include the target's offset and are pushed outward by half this object's
				// own size: for a 4x2 target at the origin and a 1x1 mover, corner 0 is (-2.5,
				// 1.5), followed by top right, bottom right and bottom left.
				centerPos=targetBox.transform.position+targetBox.offset.x*Vector3.right+targetBox.offset.y*Vector3.up;
				boxCorner[0]=centerPos-targetBox.size.x/2*Vector3.right+targetBox.size.y/2*Vector3.up-boxCollider.size.x/2*Vector3.right+boxCollider.size.y/2*Vector3.up;
				boxCorner[1]=centerPos+targetBox.size.x/2*Vector3.right+targetBox.size.y/2*Vector3.up+boxCollider.size.x/2*Vector3.right+boxCollider.size.y/2*Vector3.up;
				boxCorner[2]=centerPos+targetBox.size.x/2*Vector3.right-targetBox.size.y/2*Vector3.up+boxCollider.size.x/2*Vector3.right-boxCollider.size.y/2*Vector3.up;
				boxCorner[3]=centerPos-targetBox.size.x/2*Vector3.right-targetBox.size.y/2*Vector3.up-boxCollider.size.x/2*Vector3.right-boxCollider.size.y/2*Vector3.up;
			}
			else
			{
                boxCorner[0] = ParsePosition((string)data["corner0"]);
				boxCorner[1] = ParsePosition((string)data["corner1"]);
				boxCorner[2] = ParsePosition((string)data["corner2"]);
				boxCorner[3] = ParsePosition((string)data["corner3"]);
				moveSpeed=(float)((double)data["moveSpeed"]);
			}
			// currentIndex names the corner being left, which UpdateMoveAround uses to pick the
			// edge to travel.
			currentIndex=Random.Range(0,4);
			transform.position=boxCorner[currentIndex];
		}
		if(type==MoveType.Circle)
		{
			// The placed position becomes the centre, so the object jumps out to radius at
			// startAngle.
			centerPos=transform.position;
			currentAngle=startAngle;
			UpdateRotatePos(currentAngle);
		}
	}
	void ClearSquares(Transform objTrans)
	{
		SpriteRenderer[] listSqureTrans=objTrans.GetComponentsInChildren<SpriteRenderer>();
		foreach(SpriteRenderer sp in listSqureTrans)
		{
			if (sp.gameObject.name.Contains("square"))
			{
				Destroy(sp.gameObject);
			}
		}
	}
	/// <summary>
	/// The angle is in degrees, counter-clockwise from +x: 90 with radius 2 puts the object at
	/// centerPos plus (0, 2).
	/// </summary>
	void UpdateRotatePos(float angle)
	{
		float y=Mathf.Sin(angle*Mathf.Deg2Rad);
		float x=Mathf.Cos(angle*Mathf.Deg2Rad);
		Vector3 p=new Vector3(x,y,0);
		p=p.normalized*radius;
		transform.position=centerPos+p;
	}
	void UpdateTweenPositionIndex(int crIndex)
	{
		twPos.from=boxCorner[crIndex];
		int toIndex=(crIndex+1)%4;
		twPos.to=boxCorner[toIndex];
		twPos.duration= (Vector3.Distance(twPos.from,twPos.to)/moveSpeed);
		twPos.ResetToBeginning();
		twPos.enabled=true;
		twPos.PlayForward();
	}
	/// <summary>
	/// Travels clockwise: right from corner 0 to 1, down to 2, left to 3, up to 0. Only the
	/// coordinate along the current edge changes, and an overshoot is clamped to the next corner
	/// before currentIndex advances, so the corners must form an axis-aligned rectangle.
	/// </summary>
	void UpdateMoveAround()
	{
		if(currentIndex==0)
		{
			Vector3 targetPos=transform.position+Vector3.right*moveSpeed*Time.fixedDeltaTime;
			if(targetPos.x>boxCorner[1].x)
			{
				targetPos.x=boxCorner[1].x;
				currentIndex=1;
			}
			transform.position=targetPos;
		}
		else if(currentIndex==1)
		{
			Vector3 targetPos=transform.position+Vector3.down*moveSpeed*Time.fixedDeltaTime;
			if(targetPos.y<boxCorner[2].y)
			{
				targetPos.y=boxCorner[2].y;
				currentIndex=2;
			}
			transform.position=targetPos;
		}
		else if(currentIndex==2)
		{
			Vector3 targetPos=transform.position+Vector3.left*moveSpeed*Time.fixedDeltaTime;
			if(targetPos.x<boxCorner[3].x)
			{
				targetPos.x=boxCorner[3].x;
				currentIndex=3;
			}
			transform.position=targetPos;
		}
		else if(currentIndex==3)
		{
			Vector3 targetPos=transform.position+Vector3.up*moveSpeed*Time.fixedDeltaTime;
			if(targetPos.y>boxCorner[0].y)
			{
				targetPos.y=boxCorner[0].y;
				currentIndex=0;
			}
			transform.position=targetPos;
		}
	}
	/// <summary>
	/// Heads for the larger of the two x limits while direction is 1 and for the smaller otherwise,
	/// so the order of startPos and endPos does not matter; an overshoot is clamped and direction
	/// flips.
	/// </summary>
	void UpdateMoveHorizontal()
	{
		velocity=direction*moveSpeed*Vector3.right;
		Vector3 targetPos=transform.position+velocity*Time.fixedDeltaTime;
		if(direction==1)
		{
			float maxX=Mathf.Max(startPos.x,endPos.x);
			if(targetPos.x>maxX)
			{
				targetPos.x=maxX;
				direction=-direction;
			}
		}
		else
		{
			float minX=Mathf.Min(startPos.x,endPos.x);
			if(targetPos.x<minX)
			{
				targetPos.x=minX;
				direction=-direction;
			}
		}
		transform.position=targetPos;
	}
	void UpdateMoveVertical()
	{
		velocity=direction*moveSpeed*Vector3.up;
		Vector3 targetPos=transform.position+velocity*Time.fixedDeltaTime;
		if(direction==1)
		{
			float maxY=Mathf.Max(startPos.y,endPos.y);
			if(targetPos.y>maxY)
			{
				targetPos.y=maxY;
				direction=-direction;
			}
		}
		else
		{
			float miY=Mathf.Min(startPos.y,endPos.y);
			if(targetPos.y<miY)
			{
				targetPos.y=miY;
				direction=-direction;
			}
		}
		transform.position=targetPos;
	}
	void UpdateMoveCircle()
	{
		// direction 1 raises the angle, turning counter-clockwise; -1 turns clockwise.
		currentAngle+=rotateSpeed*direction*Time.fixedDeltaTime;
		UpdateRotatePos(currentAngle);
	}
	void FixedUpdate()
	{
		if(type==MoveType.Horizontal)
		{
			UpdateMoveHorizontal();
		}
		if(type==MoveType.Vertical)
		{
			UpdateMoveVertical();
		}
		if(type==MoveType.Circle)
		{
			UpdateMoveCircle();
		}
		if(type==MoveType.Around)
		{
			UpdateMoveAround();
		}
	}
    /// <summary>
    /// Expects an "x,y" string; float.Parse uses the invariant culture and throws if either part
    /// is missing.
    /// </summary>
    Vector3 ParsePosition(string str) {
        var posNumStr = str;
        var arrNumsStr = posNumStr.Split(new char[] {','});
        return new Vector3(float.Parse(arrNumsStr[0], CultureInfo.InvariantCulture), float.Parse(arrNumsStr[1], CultureInfo.InvariantCulture), 0f);
    }
// Update is called once per frame
	void Update () {
	}
}
