/*
 * Plays a movie texture on this object's renderer, or on its UI texture if it has no renderer.
 * showSub shows a subtitle after a real-time delay and clears it after a further delay. Disabling
 * the object stops the movie, and GetLength reports 0 when no movie is set.
 */
using UnityEngine;


[RequireComponent(typeof(AudioSource))]
public class VideoCutScene : MonoBehaviour 
{
	public MovieTexture movie;
	
	public UILabel sub;
	
	void Start () 
	{
		sub.text = string.Empty;
		
		
	}
	
	public void Play()
	{
		if (GetComponent<Renderer>() != null)
		{
			GetComponent<Renderer>().material.mainTexture = movie;
		}
		else
		{
			GetComponent<UITexture>().mainTexture = movie;
		}
		if (movie != null)
		{
			movie.Play();
		}
	}
	
	
	void showSub(string content, float startTime, float duration)
	{
		// Both delays run in real time, so subtitles stay in step with the movie even if the
		// game's time scale changes.
		GameManager.instance.StartDelayRealtime(startTime, delegate() 
		{
			sub.text = content;
			
			GameManager.instance.StartDelayRealtime(duration, delegate() 
			{
				sub.text = string.Empty;
			});
		});
	}
	
	
	void OnDisable()
	{
		if (movie != null)
			movie.Stop();
	}
	
	public float GetLength()
	{
		if (movie == null)
			return 0;
		
		return movie.duration;
	}
	
	void Update () 
	{
	}
}
