/*
 * Moves a companion that follows the character, can fly to a point and run a callback there, and
 * can run a circling skill flight that ends by using the character's Blast. Update checks the
 * skill flight first, then the alert hover, then the status mode. ObjectGuide flies the companion
 * to an object, makes it pulse in colour, stops game time and plays talk lines from DescConfig. It
 * also records the object name in the player's guidedObjects list, so each guide plays once. Start
 * sets the static instance and caches Character.instance.
 */
using LitJson;
using System;
using UnityEngine;

public class Buck : MonoBehaviour 
{

	public static Buck instance;
	Character character;

	public Transform model;
	public float speed = 5f;
	public float angle = 180f;
	public float startOmega = 600f;
	public float activeSkillDelayTime = 1;

	public bool done;

	public Action onComplete;
	public Action onFinished;
	int direction = 0;
	/// <summary>
	/// Follow offset from the character; x is mirrored by the character's facing.
	/// </summary>
	Vector3 deltaPos = new Vector3(1,3,0);
	public Transform center;

	public bool alert;

	public bool activeSkill;

	Animator animator;
	public int skillDirection;

	public Vector3 oldCharPos;
	public Vector3 deltaPosWhenActiveSkill = Vector3.zero;
	// Use this for initialization
	BuckStatus status;


	Vector3 targetPosition;
	float flySpeed;
	void Start () {
		animator = GetComponentInChildren<Animator>();
		instance = this;
		character = Character.instance;
		SetStatus(BuckStatus.FOLLOW);
	}

	/// <summary>
	/// Maps each status to the animator's flyTo and flyAround flags; FOLLOW clears both.
	/// </summary>
	public void SetStatus(BuckStatus status){
		this.status = status;
		if (status == BuckStatus.FOLLOW){
			animator.SetBool("flyTo",false);
			animator.SetBool("flyAround",false);
		}else if(status == BuckStatus.FLYAROUND){
			animator.SetBool("flyTo",false);
			animator.SetBool("flyAround",true);
		}else if (status == BuckStatus.MOVETOTARGET){
			animator.SetBool("flyTo",true);
			animator.SetBool("flyAround",false);
		}
	}

	/// <summary>
	/// Resets the skill flight: the turn direction is opposite the character's facing, the start
	/// angle is 180, and the spin rate is 600 degrees per second signed by that direction.
	/// </summary>
	public void SetActiveSkill(){
		speed = 5;
		activeSkillDelayTime = 1;
		activeSkill = true;
		skillDirection = - character.direction;
		Debug.Log(skillDirection);
		startOmega = 600 * skillDirection;
		angle = 180;
		oldCharPos = character.transform.position;
		deltaPosWhenActiveSkill = transform.position - character.transform.position;
	}

	/// <summary>
	/// Stores the target, the lerp rate and the arrival callback, then switches to MOVETOTARGET.
	/// </summary>
	public void FlyTo(Vector3 targetPos , float flySpeed , Action onFinished){
		targetPosition = targetPos;
		this.flySpeed= flySpeed;
		this.onFinished = onFinished;
		SetStatus(BuckStatus.MOVETOTARGET);
	}
	
	// Update is called once per frame
	void Update () 
	{

		animator.SetBool("activeSkill",activeSkill);
		if (activeSkill){
			activeSkillDelayTime -= Time.deltaTime;
			// When the one-second delay runs out, velocity is zeroed, the skill ends and Blast is
			// used.
			if (activeSkillDelayTime < 0){
				GetComponent<Rigidbody2D>().velocity = Vector3.zero;
				activeSkill = false;
				character.GetComponent<Blast>().Use(null);
			}else{
				float angle2 = angle * Mathf.Deg2Rad;
				// The heading is (sin, cos) of the angle, so 180 degrees starts straight down. The
				// spin rate falls by 300 per second, so the angle advances 600 - 150 = 450 degrees
				// over the one-second delay, while speed grows by 2 per second.
				GetComponent<Rigidbody2D>().velocity = new Vector2(Mathf.Sin(angle2), Mathf.Cos(angle2)) * speed;
				angle += Time.deltaTime * startOmega; 
				startOmega -=300 * Time.deltaTime * skillDirection; 
				speed += Time.deltaTime * 2;
			}

			// Adding the character's velocity makes the circle travel with the character.
			GetComponent<Rigidbody2D>().velocity += character.GetComponent<Rigidbody2D>().velocity;

			if (oldCharPos != character.transform.position){
				 oldCharPos = character.transform.position;
			}
			return;
		}else{
			// Outside the skill flight, physics velocity is held at zero because position is set
			// directly below.
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		}

		if (alert){

		 	// Alert picks a new random target each frame (x offset in deltaPos.x * facing * [-2,
		 	// 2], y in [0.4, 2]), which gives a jittery hover.
		 	transform.position = Vector3.Lerp(transform.position , character.transform.position + 
															new Vector3(deltaPos.x * character.GetDirection() * UnityEngine.Random.Range(-2f,2f), 
															UnityEngine.Random.Range(.4f,2f) , 0),
																5*Time.deltaTime);
			return;
		}

		if (status == BuckStatus.FOLLOW){
			
			
			SetDirection(character.transform.position.x - transform.position.x >= 0 ? 1 : -1);
			transform.position = Vector3.Lerp(transform.position , character.transform.position + new Vector3(deltaPos.x*character.GetDirection(),deltaPos.y + CameraController.instance.deltaY,0),2*Time.deltaTime);
			
			float distance = Vector3.Distance(transform.position , character.transform.position);
			// With deltaPos (1,3,0) the threshold is sqrt(10) + 1 ≈ 4.16 units; done and the
			// nulled callback make onComplete fire once.
			if (!done && distance <= Vector3.Magnitude(deltaPos) + 1){
				done = true;
				if (onComplete != null)
					onComplete();
				onComplete = null;
			}
			
			
		}else if (status == BuckStatus.MOVETOTARGET){
			SetDirection(targetPosition.x - transform.position.x >= 0 ? 1 : -1);
			transform.position = Vector3.Lerp(transform.position , targetPosition,flySpeed*Time.deltaTime);
			// This branch doesn't change status, so onFinished runs on every frame the companion
			// stays within 0.5 units.
			if (Vector3.Distance(transform.position , targetPosition) < .5f){
				if (onFinished != null)
					onFinished();
			}
		}else if (status == BuckStatus.FLYAROUND){
			SetDirection(character.transform.position.x - transform.position.x >= 0 ? 1 : -1);
		}
	}
	public void ObjectGuide(string objName , GameObject guideObj){

		// Skips objects already guided or without a guideObjects entry; "testGuide" is never
		// recorded, so it can repeat.
		if (ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString(objName))
			return;
		if(!ConfigManager.DescConfig["guideObjects"].ContainsKey(objName))
			return;
		if (objName != "testGuide")
		ConfigManager.InventoryPlayerConfig["guidedObjects"].Add(objName);

		TweenColorUnitySprite twColor = guideObj.AddComponent<TweenColorUnitySprite>();
		twColor.style = UITweener.Style.PingPong;
		twColor.from = Color.grey;
		twColor.to = Color.white;
		twColor.duration = 0.25f;
		twColor.ignoreTimeScale = true;
		twColor.PlayForward();

		// On arrival there are three cases. If a GUI object is selected, the guide is abandoned.
		// If the object is still active, the game pauses, the camera locks on the companion and
		// the talk plays. Otherwise the companion simply returns to follow.
		FlyTo(guideObj.transform.position , 2 ,delegate(){
			if (GUIManager.instance.selectedGUIObject != null){
				CameraController.instance.lockTargetCam = false;
				instance.SetStatus(BuckStatus.FOLLOW);

				if (twColor!=null)
					Destroy(twColor);
			}else if (guideObj != null && guideObj.activeInHierarchy){

				CharController.instance.ClearInput();
				CameraController.instance.lockTargetCam = true;
				Time.timeScale = 0;
				CameraController.instance.targetCamPos = transform.position;
				SetStatus(BuckStatus.FLYAROUND);
				CutSceneScreen.instance.PlayTalking(ConfigManager.DescConfig["guideObjects"][objName]["talks"],delegate(){
					CameraController.instance.lockTargetCam = false;
					// Time stays stopped if the slot machine or a diary page UI is selected when
					// the talk ends.
					if (GUIManager.instance.selectedGUIObject != null && (GUIManager.instance.selectedGUIObject.name.Contains("SlotMachineUI")|| GUIManager.instance.selectedGUIObject.name.Contains("DiaryPage"))){
						
					}else
						Time.timeScale = 1;
					instance.SetStatus(BuckStatus.FOLLOW);
					
					Destroy(twColor);
					// After a 0.1-second real-time delay, the object fades to white over 0.5
					// seconds and the tween removes itself.
					GameManager.instance.StartDelayRealtime(0.1f,delegate(){
						TweenColorUnitySprite finishTw = TweenColorUnitySprite.Begin(guideObj,0.5f,Color.white);
						finishTw.ignoreTimeScale = true;
						EventDelegate.Add(finishTw.onFinished,delegate(){
							Destroy(finishTw);
						});
					});

				});

			}else{
				CameraController.instance.lockTargetCam = false;
				Time.timeScale = 1;
				instance.SetStatus(BuckStatus.FOLLOW);
				Destroy(twColor);
			}
		});

	}

	/// <summary>
	/// Talk-only variant: same once-only bookkeeping, with no flight or highlight.
	/// </summary>
	public void ObjectGuide(string objName ){
		
		if (ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString(objName))
			return;
		if(!ConfigManager.DescConfig["guideObjects"].ContainsKey(objName))
			return;
		if (objName != "testGuide")
			ConfigManager.InventoryPlayerConfig["guidedObjects"].Add(objName);
		CutSceneScreen.instance.PlayTalking(ConfigManager.DescConfig["guideObjects"][objName]["talks"],null);
		
	}


	/// <summary>
	/// Flips the model by the sign of its y scale and does nothing when the direction is unchanged.
	/// </summary>
	void SetDirection(int direction){
		if (direction == this.direction)
			return;
		this.direction = direction;
		Vector3 modelScale = model.transform.localScale;
		modelScale.y = direction == 1 ? Mathf.Abs(modelScale.y) : -Mathf.Abs(modelScale.y);
		model.transform.localScale = modelScale;
	}
}
