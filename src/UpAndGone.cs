/*
 * Floating text that fades out and rises 20 units over 0.3 s after twnDelay, then destroys itself.
 * A missing label is taken from the same object.
 */
using LitJson;
using UnityEngine;

public class UpAndGone : MonoBehaviour {
	public UILabel label;
	public TweenAlpha twnAlpha;
	public TweenPosition twnPos;
	public float twnDelay;
	void Awake(){

	}


	void onFinished(){
		DestroyImmediate(gameObject);
	}

	// Use this for initialization
	void Start () {
		if (label == null)
		{
			label = gameObject.GetComponent<UILabel>();
		}

		// Tweens assigned in the Inspector are kept as they are; only a created alpha tween gets
		// the destroy hook.
		if (twnAlpha == null)
		{
			twnAlpha = gameObject.AddComponent<TweenAlpha>();
			twnAlpha.from = 1;
			twnAlpha.to = 0;
			twnAlpha.duration = 0.3f;
			twnAlpha.delay = twnDelay;
			EventDelegate.Add(twnAlpha.onFinished, onFinished);
		}

		if (twnPos == null)
		{
			twnPos = gameObject.AddComponent<TweenPosition>();
			twnPos.from = transform.localPosition;
			twnPos.to = transform.localPosition + Vector3.up * 20;
			twnPos.duration = 0.3f;
			twnPos.delay = twnDelay;
		}
	}

	// Update is called once per frame
	void Update () {

	}
}
