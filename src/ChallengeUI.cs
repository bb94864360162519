/*
 * Plays a challenge banner's intro animation, then docks the banner as a small corner display.
 * Update waits half a second, then starts a crossing slide of the title and name labels. When the
 * title's slide ends, both labels move under the bottom-right anchor and fade and scale in. When
 * the name's fade ends, the name starts pulsing and the clock and goal counters appear. InitClock
 * and InitGoals build those counters inactive, so they must be called before that fade ends or
 * they are never shown.
 */
using UnityEngine;

public class ChallengeUI : MonoBehaviour
{
	public ChallengeUIStatus status;
	public UILabel challengeName;
	public UILabel challengeDescription;
	public UILabel challengeTitle;
	public ChallengeClock challengeClock;
	public ChallengeGoalsCount challengeGoals;
	public GameObject clockPref;
	public GameObject goalsPref;
	public string description;
	/// <summary>
	/// Seconds Update counts down before starting AWAKE1; it is only read while prepare is true.
	/// </summary>
	private float delayTime = 0.5f;
	public bool prepare;

	void Start() {
		this.prepare = true;
		// Only a forward finish advances to AWAKE2, so the end of the title's slide is what moves
		// the banner to its docked layout.
		EventDelegate.Add(challengeTitle.GetComponent<TweenPosition>().onFinished, new EventDelegate.Callback(() => {
			if(challengeTitle.GetComponent<TweenPosition>().direction == AnimationOrTween.Direction.Forward) {
				SetStatus(ChallengeUIStatus.AWAKE2);
			}
		}));
		EventDelegate.Add(challengeName.GetComponent<TweenAlpha>().onFinished, new EventDelegate.Callback(() => {
			if(challengeName.GetComponent<TweenAlpha>().direction == AnimationOrTween.Direction.Forward) {
				// Once faded in, the name switches to a short ping-pong from 0.75 toward its
				// target alpha, and the counters are activated here rather than when they were
				// created.
				challengeName.GetComponent<TweenAlpha>().from = 0.75f;
				challengeName.GetComponent<TweenAlpha>().duration = 0.3f;
				challengeName.GetComponent<TweenAlpha>().style = UITweener.Style.PingPong;
				challengeName.GetComponent<TweenAlpha>().enabled = true;
				if(this.challengeClock != null)
					this.challengeClock.gameObject.SetActive(true);
				if(this.challengeGoals != null)
					this.challengeGoals.gameObject.SetActive(true);
			}
		}));
	}

	/// <summary>
	/// The labels are reparented under UIIngame anchors in OnAwake2 and the counters are created
	/// there, so destroying this object would not take them along; they are destroyed explicitly.
	/// </summary>
	private void OnDestroy() {
		GameObject.Destroy(this.challengeName.gameObject);
		GameObject.Destroy(this.challengeTitle.gameObject);
		if(this.challengeClock != null)
			GameObject.Destroy(this.challengeClock.gameObject);
		if(this.challengeGoals != null)
			GameObject.Destroy(this.challengeGoals.gameObject);
	}

	/// <summary>
	/// These objects sit outside this object's hierarchy, so disabling the banner hides them one by
	/// one.
	/// </summary>
	private void OnDisable() {
		if(this.challengeName != null)
			this.challengeName.gameObject.SetActive(false);
		if(this.challengeTitle != null)
			this.challengeTitle.gameObject.SetActive(false);
		if(this.challengeClock != null)
			this.challengeClock.gameObject.SetActive(false);
		if(this.challengeGoals != null)
			this.challengeGoals.gameObject.SetActive(false);
	}
	
	private void OnEnable() {
	}

	/// <summary>
	/// Creates the clock under the bottom anchor and keeps a reference for the name-fade callback
	/// and later label updates. The label shows the raw float, so 37.5 appears as "37.5" until the
	/// caller overwrites it.
	/// </summary>
	public GameObject InitClock(float time) {
		GameObject instance = (GameObject)GameObject.Instantiate(this.clockPref);
		this.challengeClock = instance.GetComponent<ChallengeClock>();
		instance.transform.parent = UIIngame.instance.bottom;
		instance.transform.localScale = Vector3.one;
		this.challengeClock.clockLabel.text = time.ToString();
		instance.SetActive(false);
		return instance;
	}

	/// <summary>
	/// Same pattern as InitClock, for the goal counter.
	/// </summary>
	public GameObject InitGoals(int number) {
		GameObject instance = (GameObject)GameObject.Instantiate(this.goalsPref);
		this.challengeGoals = instance.GetComponent<ChallengeGoalsCount>();
		instance.transform.parent = UIIngame.instance.bottom;
		instance.transform.localScale = Vector3.one;
		this.challengeGoals.goalLabel.text = number.ToString();
		instance.SetActive(false);
		return instance;
	}

	private void SetStatus(ChallengeUIStatus status) {
		this.status = status;
		switch(status) {
		case ChallengeUIStatus.AWAKE1:
			OnAwake1();
			break;
		case ChallengeUIStatus.AWAKE2:
			OnAwake2();
			break;
		}
	}

	private void OnAwake1() {
		this.challengeTitle.gameObject.SetActive(true);
		// The title and name start on opposite sides and cross: the title goes from x -2150 to
		// 1850 at y 190, and the name goes from 1850 to -2150 at y 150.
		SetTweenPositionValue(this.challengeTitle.GetComponent<TweenPosition>(),new Vector3(-2150,190,0),new Vector3(1850,190,0),.5f); //title;
		this.challengeTitle.GetComponent<TweenScale>().enabled = false;
		this.challengeTitle.GetComponent<TweenAlpha>().enabled = false;
		this.challengeTitle.GetComponent<TweenPosition>().enabled = true;
		this.challengeName.gameObject.SetActive(true);
		SetTweenPositionValue(this.challengeName.GetComponent<TweenPosition>(),new Vector3(1850,150,0),new Vector3(-2150,150,0),.5f); //name
		this.challengeName.GetComponent<TweenScale>().enabled = false;
		this.challengeName.GetComponent<TweenAlpha>().enabled = false;
		this.challengeName.GetComponent<TweenPosition>().enabled = true;
	}

	private void OnAwake2() {
		if(this.description != null)
			this.challengeTitle.text = this.description;
		this.challengeTitle.alpha = 0f;
		this.challengeTitle.GetComponent<TweenAlpha>().from = 0;
		this.challengeTitle.GetComponent<TweenAlpha>().to = 1;
		this.challengeTitle.GetComponent<TweenScale>().from = new Vector3(1.5f,1.5f,1.5f);
		this.challengeTitle.GetComponent<TweenScale>().to = new Vector3(1f,1f,1f);
		this.challengeTitle.transform.parent = UIIngame.instance.bottomRight;
		// Right-aligns against the bottom-right anchor: a label 300 wide lands at x -320, 20 units
		// in from the edge.
		this.challengeTitle.transform.localPosition = new Vector3(-20 - this.challengeTitle.width,50,0);
		this.challengeTitle.GetComponent<TweenScale>().enabled = true;
		this.challengeTitle.GetComponent<TweenAlpha>().enabled = true;
		this.challengeTitle.GetComponent<TweenPosition>().enabled = false;
		if(this.description != null)
			this.challengeTitle.text = this.description;
		this.challengeName.alpha = 0f;
		this.challengeName.GetComponent<TweenAlpha>().from = 0;
		this.challengeName.GetComponent<TweenAlpha>().to = 1;
		this.challengeName.GetComponent<TweenScale>().from = new Vector3(1.5f,1.5f,1.5f);
		this.challengeName.GetComponent<TweenScale>().to = new Vector3(1f,1f,1f);
		this.challengeName.transform.parent = UIIngame.instance.bottomRight;
		this.challengeName.transform.localPosition = new Vector3(-20 - this.challengeName.width,75,0);
		this.challengeName.GetComponent<TweenScale>().enabled = true;
		this.challengeName.GetComponent<TweenAlpha>().enabled = true;
		this.challengeName.GetComponent<TweenPosition>().enabled = false;
	}

	void SetTweenPositionValue(TweenPosition twPos,Vector3 fromPos,Vector3 toPos,float duration = 0.5f) {
		twPos.from = fromPos;
		twPos.to = toPos;
		twPos.duration = duration;
	}

	void Update() {
		if(this.prepare) {
			this.delayTime -= Time.deltaTime;
			if(this.delayTime < 0) {
				SetStatus(ChallengeUIStatus.AWAKE1);
				this.prepare = false;
			}
			return;
		}
		if(this.status == ChallengeUIStatus.AWAKE1) {
			// While the two sliding labels are within 75 units of each other in x, both durations
			// jump to 100, so they almost stop where they overlap. Elsewhere a duration of 2 moves
			// them quickly. The 0.5 set in OnAwake1 is overwritten here on every frame of AWAKE1.
			if(Mathf.Abs( this.challengeTitle.transform.localPosition.x - this.challengeName.transform.localPosition.x) < 75) {
				this.challengeTitle.GetComponent<TweenPosition>().duration = 100;
				this.challengeName.GetComponent<TweenPosition>().duration = 100;
			} else {
				this.challengeTitle.GetComponent<TweenPosition>().duration = 2;
				this.challengeName.GetComponent<TweenPosition>().duration = 2;
			}
		}
	}
}
