/*
 * Hold indicator that shows the localized "ResettingKeys" text beside a circular progress bar. It
 * is shown and hidden by toggling its GameObject.
 */
using UnityEngine;

public class ButtonHoldIndicator : GUIObject {
    
    public UILabel label;
    public CircularProgressBar progBar;

    protected override void Start() {
        base.Start();
        label.text = ConfigManager.GetGUIString("ResettingKeys");
    }

    public void show() {
        gameObject.SetActive(true);
    }

    public void hide() {
        gameObject.SetActive(false);
    }

}
