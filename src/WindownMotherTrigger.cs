/*
 * Tracks whether the player character is inside this trigger. entered is set on enter and cleared
 * on exit, and WindowMother polls it to decide whether the window is actived.
 */
using UnityEngine;

public class WindownMotherTrigger : MonoBehaviour {
    public WindowMother window;
    public bool entered;
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    void OnTriggerEnter2D(Collider2D collision2D)
    {
        if (collision2D.gameObject == Character.instance.gameObject)
        {
            entered = true;
        }
    }
    void OnTriggerExit2D(Collider2D collision2D)
    {
        if (collision2D.gameObject == Character.instance.gameObject)
        {
            entered = false;
        } 
    }
}
