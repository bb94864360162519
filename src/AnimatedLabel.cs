/*
 * Reveals a UILabel's text as a typewriter effect. SetText or PlayAnim stores the full text in
 * crContent and empties the label. While the reveal is running, Update subtracts
 * RealTime.deltaTime from a countdown and calls OnNextChar when it reaches zero. OnNextChar
 * appends the next part of the text until the label is as long as crContent, then calls
 * OnComplete. SkipAnim shows the whole text at once and stops the reveal.
 */
using UnityEngine;
using System;

public class AnimatedLabel : MonoBehaviour {

    public UILabel contentText;

    public Action OnComplete = null;

    public float textDelay = 0.025f;
    private float TEXT_DELAY = 0.025f;

    private bool isEnd = false;

    public string crContent;
    public bool isStarted = false;

    public void SetText(string content, Action OnComplete = null) {
        crContent = content;
        contentText.text = content;
        if(OnComplete != null) {
            this.OnComplete = OnComplete;
        }
        PlayAnim();
    }

    public void PlayAnim() {
        // The full text is read back from the label, so the label must still hold the complete
        // text when this runs; SetText ensures that by assigning it just before.
        crContent = contentText.text;
        TEXT_DELAY = textDelay;
        isStarted = true;
        if (string.IsNullOrEmpty(crContent)) {
            crContent = contentText.text;
        }
        contentText.text = string.Empty;
        isEnd = false;
    }

    public void SkipAnim() {
        if (!string.IsNullOrEmpty(crContent)) {
            contentText.text = crContent;
        }
        isEnd = true;
    }

    void Awake() {
        if (contentText == null) {
            contentText = gameObject.GetComponent<UILabel>();
        }
    }
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        if(isStarted && !isEnd && !string.IsNullOrEmpty(crContent)) {
            // At most one step runs per frame, however far below zero the countdown falls.
            TEXT_DELAY -= RealTime.deltaTime;
            if (TEXT_DELAY <= 0) {
                OnNextChar();
            }
        }
    }

    void OnNextChar() {
        // Completion is decided only by comparing lengths, so the label must grow exactly in step
        // with crContent.
        if (contentText.text.Length == crContent.Length) {
            isEnd = true;
	        if (OnComplete != null) {
                OnComplete();
            }
        } else {
            char[] chars = crContent.ToCharArray(0, crContent.Length);
            // custom command for colored text
            if(chars[contentText.text.Length] == '[') {
                string s = "[";
                for(int i=contentText.text.Length+1;i<chars.Length;i++) {
                    if(chars[i] == '[') {
                        s += "[-]";
                        break;
                    }
                    s += chars[i];
                }
                contentText.text += s;
                // A tag run waits ten times longer, for example 0.25 seconds when textDelay is
                // 0.025.
                TEXT_DELAY = textDelay*10;
            } else {
                contentText.text += chars[contentText.text.Length];
                TEXT_DELAY = textDelay;
            }
        }
    }
}
