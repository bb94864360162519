/*
 * Shows an on-screen prompt for one input binding. It reads the bound key from
 * ConfigManager.OptionsConfig and turns gamepad names into short coloured labels. It then sizes a
 * circle and a shadow sprite to the label and shows a matching image from a prefab that all
 * buttons share. Start and OnEnable both replay the scale tween and then call UpdateCurrentKey.
 * The inited flag keeps OnEnable from refreshing until Start has run once.
 */
using System;
using UnityEngine;

public class CustomButton : GUIObject
{
    public const bool useImageKey = true;
    public UILabel keyCodeLabel;
    public UISprite buttonSprite;
    public UISprite circleSprite;
    public UISprite shadowSprite;
    public UILabel targetLabel;
    public UILabel actionLabel;
    public Color buttonAColor;
    public Color buttonBColor;
    public Color buttonXColor;
    public Color buttonYColor;
    public Color keyboardColor;
    public Color circleColor;
    public Color textColor;
    public string buttonName;
    public string actionName;
    public TweenScale twScale;
    public bool isFilledButton;
    /// <summary>
    /// Static, so the prefab is loaded from Resources once and then reused by every button.
    /// </summary>
    public static GameObject buttonImagePref;
    /// <summary>
    /// Created on the first UpdateButtonImage call and reused on later refreshes.
    /// </summary>
    private UISprite buttonImage;
    /// <summary>
    /// Unity calls OnEnable before Start on first activation, so this flag makes that first
    /// OnEnable return early.
    /// </summary>
    private bool inited;
    /// <summary>
    /// The initial "R" is overwritten by UpdateCurrentKey before anything is shown.
    /// </summary>
    public string keyCode = "R";
    public bool autoUpdateLabelPos = true;

    public virtual void Start()
    {
        // The key is remapped before any config lookup, so its bindings are read under "Map".
        if (buttonName == "Inventory2")
        {
            buttonName = "Map";
        }
        twScale.enabled = true;
        twScale.ResetToBeginning();
        twScale.PlayForward();
        // The circle, shadow and key label start hidden, but UpdateCurrentKey still colours and
        // sizes them, and their size drives the action label position.
        circleSprite.gameObject.SetActive(false);
        shadowSprite.gameObject.SetActive(false);
        keyCodeLabel.gameObject.SetActive(false);
        UpdateCurrentKey();
        inited = true;
    }

    void OnDisable()
    {
    }

    void OnEnable()
    {
        if (!inited)
        {
            return;
        }
        twScale.enabled = true;
        twScale.ResetToBeginning();
        twScale.PlayForward();
        UpdateCurrentKey();
    }

    /// <summary>
    /// Each controls entry stores two bindings per control type: the primary at index controlType*2
    /// and the fallback just after it. For example, controlType 1 reads index 2, then index 3 if
    /// index 2 is empty.
    /// </summary>
    public virtual void UpdateCurrentKey()
    {
        if (buttonName == "Escape")
        {
            // For "Escape", type 0 always shows Escape and type 1 borrows the Technique binding;
            // any other type leaves keyCode as it was.
            if (ConfigManager.controlType == 0)
            {
                keyCode = "Escape";
            }
            if (ConfigManager.controlType == 1)
            {
                keyCode = ConfigManager.OptionsConfig["controls"]["Technique"][ConfigManager.controlType * 2].ToString();
            }
        }
        else
        {
            keyCode = ConfigManager.OptionsConfig["controls"][buttonName][ConfigManager.controlType * 2].ToString();
            if (string.IsNullOrEmpty(keyCode))
            {
                keyCode = ConfigManager.OptionsConfig["controls"][buttonName][ConfigManager.controlType * 2 + 1].ToString();
            }
        }
        // Colours are reset to the defaults first, so a button that was showing a face button
        // loses that colour when rebound to another key.
        keyCodeLabel.color = textColor;
        circleSprite.color = circleColor;
        shadowSprite.color = circleColor;
        // Keys that the switch does not match are shown by their raw name, for example "R".
        string label = keyCode;
        switch (keyCode)
        {
            case "Button A":
                label = "A";
                keyCodeLabel.color = buttonAColor;
                circleSprite.color = buttonAColor;
                shadowSprite.color = circleSprite.color;
                break;
            case "Button B":
                label = "B";
                keyCodeLabel.color = buttonBColor;
                circleSprite.color = buttonBColor;
                shadowSprite.color = circleSprite.color;
                break;
            case "Button X":
                label = "X";
                keyCodeLabel.color = buttonXColor;
                circleSprite.color = buttonXColor;
                shadowSprite.color = circleSprite.color;
                break;
            case "Button Y":
                label = "Y";
                keyCodeLabel.color = buttonYColor;
                circleSprite.color = buttonYColor;
                shadowSprite.color = circleSprite.color;
                break;
            case "Left Analog: Up":
                label = "LS Up";
                break;
            case "Left Analog: Down":
                label = "LS Down";
                break;
            case "Left Analog: Left":
                label = "LS Left";
                break;
            case "Left Analog: Right":
                label = "LS Right";
                break;
        }
        keyCodeLabel.text = label;
        keyCodeLabel.MakePixelPerfect();
        // A multi-character label gets a stretchable sprite 50 wider than the text. For example,
        // an "LS Up" label 60 wide makes both sprites 110 wide. A single character keeps a square
        // sprite whose width equals its height.
        if (label.Length > 1)
        {
            if (isFilledButton)
            {
                circleSprite.type = UISprite.Type.SliceFilled;
                shadowSprite.type = UISprite.Type.SliceFilled;
            }
            else
            {
                circleSprite.type = UISprite.Type.Sliced;
                shadowSprite.type = UISprite.Type.Sliced;
            }
            int width = keyCodeLabel.width + 50;
            circleSprite.width = width;
            shadowSprite.width = width;
        }
        else
        {
            if (isFilledButton)
            {
                circleSprite.type = UISprite.Type.Filled;
                shadowSprite.type = UISprite.Type.Filled;
            }
            else
            {
                circleSprite.type = UISprite.Type.Simple;
                shadowSprite.type = UISprite.Type.Simple;
            }
            circleSprite.width = circleSprite.height;
            shadowSprite.width = shadowSprite.height;
        }
        if (autoUpdateLabelPos)
        {
            // Places the action label 10 units past the circle's right edge. A circle 110 wide
            // puts it at x = 65, and the integer division drops any odd half unit.
            actionLabel.transform.localPosition = Vector3.zero + Vector3.right * (10 + circleSprite.width / 2);
        }
        // When a MultiLangueLabel component is present, that component owns the text. An empty
        // actionName also leaves the current text in place.
        if (actionLabel.GetComponent<MultiLangueLabel>() == null && !string.IsNullOrEmpty(actionName))
        {
            actionLabel.text = actionName;
        }
        shadowSprite.alpha = 0.5f;
        // The raw keyCode is passed here, not the shortened label. The string this method returns
        // is not used.
        UpdateButtonImage(keyCode);
    }

    protected virtual string UpdateButtonImage(string keyCode)
    {
        // Every analog direction shares one image, so "Left Analog: Up" becomes "Left Analog".
        if (keyCode.Contains("Right Analog"))
        {
            keyCode = "Right Analog";
        }
        if (keyCode.Contains("Left Analog"))
        {
            keyCode = "Left Analog";
        }
        if (buttonImage == null)
        {
            if (buttonImagePref == null)
            {
                buttonImagePref = Resources.Load("GUI/ButtonImage") as GameObject;
            }
            GameObject instance = Instantiate<GameObject>(buttonImagePref);
            // Parenting under the tween's transform makes the image scale with the pop-in
            // animation. It sits at the circle's position and depth.
            instance.transform.parent = twScale.transform;
            instance.transform.localPosition = circleSprite.transform.localPosition;
            instance.transform.localScale = Vector3.one;
            buttonImage = instance.GetComponent<UISprite>();
            buttonImage.depth = circleSprite.depth;
        }
        buttonImage.spriteName = keyCode;
        buttonImage.MakePixelPerfect();
        return keyCode;
    }

    /// <summary>
    /// Reads the image sprite, which exists only after UpdateCurrentKey has run at least once.
    /// </summary>
    public float GetButtonWidth()
    {
        return buttonImage.width;
    }

    public virtual void Update()
    {
    }
}
