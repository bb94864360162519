/*
 * Scales an NPC head icon with its TweenScale each frame toward the state set by Enlarge. The
 * tween plays forward while enlarged and in reverse otherwise, and the icon deactivates once a
 * reverse tween finishes.
 */
using UnityEngine;

/// <summary>
/// Quan ly cac icon hien thi tren dau NPC.
/// </summary>
public class StatusIcon : MonoBehaviour {

    bool isEnlarge;
    TweenScale tw;

    void Start() {
        tw = gameObject.GetComponent<TweenScale>();
        EventDelegate.Add(tw.onFinished, () =>
        {
            if (tw.direction == AnimationOrTween.Direction.Reverse) {
                gameObject.SetActive(false);
            }
        });
    }

    void Update() {
        if (isEnlarge) {
            tw.PlayForward();
        } else {
            tw.PlayReverse();
        }
    }

    public void Enlarge(bool b) {
        isEnlarge = b;
    }
}
