/*
 * Settings screen that exposes itself through a static instance. On each enable it writes a hint
 * about resetting keys, naming the key that matches the current control type.
 */
using UnityEngine;

public class ScreenSetting : ScreenBase
{
	public static ScreenSetting instance;
    public UILabel hintLabel;
    public FormSettings formSettings;
    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        string resetKeysHint = ConfigManager.GetGUIString("resetKeysHint");
        if (ConfigManager.controlType == 0)
        {
            hintLabel.text = string.Format(resetKeysHint, "Backspace");
        }
        else
        {
            hintLabel.text = string.Format(resetKeysHint, ConfigManager.GetGUIString("Pause"));
        }
    }
}
