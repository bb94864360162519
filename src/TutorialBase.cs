using UnityEngine;

/// <summary>
/// Base for tutorials; step is the progress counter that subclasses drive from Update.
/// </summary>
public class TutorialBase : MonoBehaviour {
	public int step;

	// Use this for initialization
	protected virtual void Start () {

	}
	
	// Update is called once per frame
	protected virtual void Update () {
	
	}
	/// <summary>
	/// Subclasses call this base and then set their first step.
	/// </summary>
	public virtual void StartTutorial () {

	}
}
