/*
 * Keeps a UI arrow tied to a world target. While the target is on screen, within a 100-pixel
 * margin, the arrow hovers above the target's screen position with its position tween running.
 * Once the target leaves that area, the arrow switches to pointing mode: it sits along the
 * direction from the character to the target, clamped to a rectangle at 90% of the UI size. Update
 * runs the current mode every frame and switches modes through SetStatus. It also copies the
 * target's active state and destroys the arrow when the target is gone.
 */
using UnityEngine;

public class ArrowIndicator : MonoBehaviour {

	public Transform targetTrans;

	public UISprite targetIcon;
	public Transform arrowTrans;
	public TweenPosition twPos;

	private float distance;

	private ArrowStatus status;

	public bool destroyOnFound = false;

	/// <summary>
	/// Fraction of the UI's half-width and half-height that bounds the arrow in pointing mode.
	/// </summary>
	float RATIO=0.9f;
	/// <summary>
	/// Vertical offset in UI units above the target's projected position in follow mode.
	/// </summary>
	public float ARROW_HEIGHT = 100f;
	void Start () {
		SetStatus(ArrowStatus.FOLLOW);
	}

	/// <summary>
	/// Stores the mode first, then runs that mode's entry step; Start enters FOLLOW.
	/// </summary>
	public void SetStatus(ArrowStatus status){
		this.status = status;
		if (status == ArrowStatus.POINT){
			OnPoint();
		}
		else if (status == ArrowStatus.FOLLOW){
			OnFollow();
		}
	}

	void OnPoint(){
		twPos.enabled = false;
	}

	void OnFollow(){
		// Follow mode uses a fixed -90 degree z rotation and lets the position tween animate the
		// arrow.
		arrowTrans.rotation = Quaternion.Euler(0,0, -90);
		twPos.enabled = true;
	}

	void Update () {

		if(Character.instance !=null && targetTrans!=null){

			
			if (status == ArrowStatus.POINT){
				Vector3 pcPos = Character.instance.transform.position + Vector3.up * 2;
				// Raises the reference point 2 units, then lowers its y by its own z value.
				pcPos = pcPos + Vector3.down * pcPos.z;
				float targetX = targetTrans.position.x - pcPos.x;
				float targetY = targetTrans.position.y - pcPos.y;
				Vector3 vtt = targetTrans.position - pcPos;
				Vector3 vt1 = Vector3.right;
				Vector3 deg = Vector3.forward * Vector3.Angle(vtt,vt1);
				// Vector3.Angle is unsigned (0 to 180), so multiplying by the sign of targetY
				// gives a signed angle; for example, vtt = (0,-5,0) gives 90, which becomes -90.
				arrowTrans.rotation = Quaternion.Euler(deg.x,deg.y,deg.z * targetY / Mathf.Abs(targetY));
				
				float sH = GameManager.instance.uiRoot.manualHeight;
				float sW = sH * Screen.width / Screen.height;
				float dia = Mathf.Sqrt(sH*sH + sW*sW)/2;
				// With manualHeight 720 at 16:9, sW = 1280 and dia = sqrt(720² + 1280²) / 2 ≈
				// 734.3, so the arrow starts 734.3 * 0.9 ≈ 660.9 units out along the direction.
				transform.localPosition = Vector3.Normalize(vtt) * dia * RATIO;
				
				// When x passes 0.9 * sW / 2 (576 in the example), x snaps to ±576 and y is scaled
				// by the same ratio, so the point stays on the same ray.
				if (Mathf.Abs(transform.localPosition.x) > sW * RATIO/2){//Chi?u ngang
					
					float rat = sW * RATIO/(2*transform.localPosition.x) ;
					transform.localPosition = new Vector3(sW * RATIO / 2 * Mathf.Abs(targetX) / targetX, transform.localPosition.y * Mathf.Abs(rat), transform.localPosition.z);
					
				}//end if
				
				// Same clamp on the vertical bound, applied after the horizontal one.
				if (Mathf.Abs(transform.localPosition.y) > sH * RATIO/2){//Chi?u d?c
					
					float rat = sH * RATIO/(2*transform.localPosition.y) ;
					transform.localPosition = new Vector3(transform.localPosition.x * Mathf.Abs(rat), sH * RATIO / 2 * Mathf.Abs(targetY) / targetY, transform.localPosition.z);
				}//end if

				// Returns to follow mode once the target is back within the 100-pixel margin.
				if (CheckOnScreen(targetTrans.position,100)){
					SetStatus(ArrowStatus.FOLLOW);
				}
				
			}


			if (status == ArrowStatus.FOLLOW){

				if (destroyOnFound){
					// With destroyOnFound set, the arrow removes itself once the character is
					// within 10 world units; the return skips the rest of the frame.
					if (Vector3.Distance(targetTrans.position , Character.instance.transform.position) < 10){
						Destroy (gameObject);
						return;
					}
				}

				Vector3 s = Camera.main.WorldToScreenPoint(targetTrans.position);
				// Converts the target's pixel position to UI coordinates, then lifts it by
				// ARROW_HEIGHT.
				transform.localPosition = ScreenPosToCameraPos(s) + Vector3.up * ARROW_HEIGHT ;
				if (!CheckOnScreen(targetTrans.position,100)){
					SetStatus(ArrowStatus.POINT);
				}
				
			}
		}

		// A destroyed target removes the arrow; otherwise the arrow follows the target's active
		// state.
		if (targetTrans == null){
			Destroy(gameObject);
		}else{
			if (targetTrans.gameObject.activeSelf != gameObject.activeSelf){
				gameObject.SetActive(targetTrans.gameObject.activeSelf);
			}	
		}
	}

	bool CheckOnScreen(Vector3 pos){
		Vector3 s = Camera.main.WorldToScreenPoint(pos);
		
		if(s.x > 0 && s.x < Screen.width && s.y > 0 && s.y < Screen.height){
			return true;
		}else {
			return false;
		}
	}

	/// <summary>
	/// Same test as the overload above, but the screen rectangle is widened by space pixels on
	/// every side.
	/// </summary>
	bool CheckOnScreen(Vector3 pos, float space){
		Vector3 scrPos = Camera.main.WorldToScreenPoint(pos);
		if(scrPos.x > 0-space && scrPos.x < Screen.width+space && scrPos.y > 0-space && scrPos.y < Screen.height+space){
			return true;
		}else {
			return false;
		}
	}

	Vector3 ScreenPosToCameraPos(Vector3 scrPos){
		Vector3 localPos;
		
		float sH = GameManager.instance.uiRoot.manualHeight;
		float sW = sH * Screen.width/Screen.height;
		// Maps pixels to UI units centred on the screen; with 1920 px across and sW = 1280, pixel
		// 0 gives -640 and pixel 960 gives 0. The z value is dropped.
		float localPosX = -(sW/2) + (scrPos.x * sW / Screen.width);
		float localPosY = -(GameManager.instance.uiRoot.manualHeight/2) + (scrPos.y * sH / Screen.height);
		
		localPos = new Vector3(localPosX,localPosY,0);
		
		return localPos;
	}
	

}
