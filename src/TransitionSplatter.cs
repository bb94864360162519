/*
 * Animates a screen transition using the child UI2DSprite splatters collected in Awake.
 * PlayAnimation scatters each splatter to a random point within the GUI root size. It then tweens
 * each splatter's alpha toward opaque or transparent and its scale toward 1.2 or 1, with sBlack on
 * a fixed timing. MakeAllVisible instead snaps every splatter to full alpha.
 */
using UnityEngine;

public class TransitionSplatter : MonoBehaviour
{

	public UI2DSprite[] splatters;

	// Use this for initialization

	void Awake ()
	{
		splatters = transform.GetComponentsInChildren<UI2DSprite> ();
	}

	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public void MakeAllVisible ()
	{
		for (int i = 0; i < splatters.Length; i++) {
			splatters [i].alpha = 1;
		}
	}

	public UI2DSprite sBlack;

	public void PlayAnimation (bool toBlack = true, float addDur = 0)
	{
		for (int i = 0; i < splatters.Length; i++) {
			// Random.value is in 0–1, and subtracting half the size centres the range; for a width
			// of 1280, x falls between -640 and 640.
			splatters [i].transform.localPosition = new Vector3 (Random.value * GUIManager.instance.rootSize.width - GUIManager.instance.rootSize.width / 2,
			                                                   Random.value * GUIManager.instance.rootSize.height - GUIManager.instance.rootSize.height / 2);

			// sBlack fades in 2 seconds plus addDur with no delay. Others take 1, 2 or 3 seconds
			// with up to 1.5 seconds of delay. All of these are then divided by 5.
			float dur = (splatters [i] == sBlack ? 2 : Random.Range (1, 4)) + addDur;
			float delay = splatters [i] == sBlack ? 0 : Random.Range (0, 1.5f);


			dur /= 5;
			delay /= 5;
			// Existing tweens are reused and reset, so each call starts from the sprite's current
			// alpha.
			TweenAlpha tw = splatters [i].gameObject.GetOrAddComponent<TweenAlpha> ();
			tw.from = splatters [i].alpha;
			tw.to = toBlack ? 1 : 0;
			tw.duration = dur;
			tw.delay = delay;
			tw.ResetToBeginning ();
			tw.PlayForward ();

			TweenScale twScale = splatters [i].gameObject.GetOrAddComponent<TweenScale> ();
			twScale.from = splatters [i].transform.localScale;
			twScale.to = toBlack ? Vector3.one * 1.2f : Vector3.one;
			// The scale tween always takes 4 seconds, not the divided duration.
			twScale.duration = 4;
			twScale.delay = delay;
			twScale.ResetToBeginning ();
			twScale.PlayForward ();
		}
	}
}
