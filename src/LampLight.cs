/*
 * Swings a lamp joint through the angles list, pausing waitTime at each angle and taking
 * rotateTime to turn. Start loads any JSON passed earlier to SetData, stretches the scale joint to
 * lightLength, adds its own TweenRotation and points at angles[0]. Update counts down the pause
 * and starts the next turn, and the tween's finish handler restarts the pause.
 */
using UnityEngine;
using LitJson;
public class LampLight : MonoBehaviour {
	public GameObject lampLinePref;
	public Transform jntRotate;
	public Transform jntScale;
	public float lightLength;
	public Vector3 targetPos;
	public float waitTime;
	private float waitTimer;
	public float rotateTime;
	public float[] angles;
	TweenRotation twRot;
	private int crIndex=0;
	private JsonData data;
	// Use this for initialization
	void Start () {
		GameObject lightObject=GetComponentInChildren<LightObject>().gameObject;
		lightObject.name+="_"+transform.position.x+"_"+transform.position.y;
		if(data!=null)
		{
			lightLength=(float)((double)data["lightLength"]);
			waitTime=(float)((double)data["waitTime"]);
			rotateTime=(float)((double)data["rotateTime"]);
			angles=new float[data["angles"].Count];
			for(int i=0;i< data["angles"].Count;i++)
			{
				angles[i]=(float)((double)data["angles"][i]);
			}
		}
		Vector3 targetScale=jntScale.localScale;
		targetScale.y=lightLength;
		jntScale.localScale=targetScale;
		twRot=jntRotate.gameObject.AddComponent<TweenRotation>();
		twRot.enabled=false;
		twRot.style=TweenRotation.Style.Once;
		twRot.duration=rotateTime;
		waitTimer=waitTime;
		EventDelegate.Add(twRot.onFinished,()=>{
			if(twRot.direction==AnimationOrTween.Direction.Forward)
			{
				waitTimer=waitTime;
			}
		});
		// angles needs at least one entry, because the first one is applied here.
		jntRotate.transform.localRotation=Quaternion.Euler(new Vector3(0,0,angles[crIndex]));
	}
	public void SetData(JsonData data){
		this.data=data;
	}
	void UpdateTarget()
	{
		if(jntRotate.position.x>targetPos.x)
		{
			transform.localScale=new Vector3(-1,1,1);
		}
		else
		{
			transform.localScale=new Vector3(1,1,1);
		}
		float angle=Vector3.Angle(Vector3.down,targetPos-jntRotate.position);
		jntRotate.transform.localRotation=Quaternion.Euler(new Vector3(0,0,angle));
	}
	void RotateToAngle(float angle)
	{
		// from is the target plus the signed shortest difference to the current z, so the turn
		// takes the short way: current 350 and target 10 give from -10, a 20 degree turn.
		twRot.from=new Vector3(0,0,angle+Mathf.DeltaAngle(angle,jntRotate.localRotation.eulerAngles.z));
		twRot.to=new Vector3(0,0,angle);
		twRot.enabled=true;
		twRot.ResetToBeginning();
		twRot.PlayForward();
	}
	void RotateToNextAngle()
	{
		crIndex=(crIndex+1)%angles.Length;
		RotateToAngle(angles[crIndex]);
	}
	// Update is called once per frame
	void Update () {
		// After it fires, waitTimer stays negative until the forward tween finishes and resets it.
		if(waitTimer>=0)
		{
			waitTimer-=Time.deltaTime;
			if(waitTimer<0)
			{
				RotateToNextAngle();
			}
		}
	}
}
