/*
 * Plays the movie on this object's UITexture and preloads scene 1, switching to it about four
 * seconds after Start.
 */
using UnityEngine;
using System.Collections;

public class Splash : MonoBehaviour {

	private float startTime;
	// Use this for initialization
	void Start () {
		MovieTexture movie = GetComponent<UITexture>().mainTexture as MovieTexture;
		movie.Play();
		startTime = Time.realtimeSinceStartup;
		StartCoroutine(StartGame(4));
	}

	IEnumerator StartGame(float time){
		AsyncOperation op = Application.LoadLevelAsync(1);
		op.allowSceneActivation = false;
		// With activation held back, load progress stops at 0.9, which this loop waits for.
		while(op.progress < 0.9f){
			yield return null;
		}
		float loadTime = Time.realtimeSinceStartup - startTime;
		yield return new WaitForSeconds(time - loadTime);
		op.allowSceneActivation = true;
	}
	// Update is called once per frame
	void Update () {
	
	}
}
