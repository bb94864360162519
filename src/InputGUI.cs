/*
 * Extends CustomButton with an overlay sprite loaded from the GUI/ButtonImageTop prefab. The
 * overlay is kept on the same sprite name as the base button each time the base picks a new key
 * image.
 */
using UnityEngine;
using LitJson;

public class InputGUI : CustomButton {

    public UISprite progressSprite;


    public InputGUI() {
    }
    public override void Start() {
        GameObject prefTopImage = Resources.Load("GUI/ButtonImageTop") as GameObject;
        var topImageObj = (GameObject)Instantiate(prefTopImage);
        // Parenting under twScale's transform makes the overlay scale with the button's tween.
        // Resetting local scale and position centres it at unit size.
        topImageObj.transform.parent = twScale.transform;
        topImageObj.transform.localScale = Vector3.one;
        topImageObj.transform.localPosition = Vector3.zero;
        progressSprite = topImageObj.GetComponent<UISprite>();
        // A fillAmount of 0 leaves the overlay fully unfilled until something raises it.
        progressSprite.fillAmount = 0;
        base.Start();
    }
    #region action methods

    protected override string UpdateButtonImage(string keyCode) {
        // The overlay takes the key code the base returns, not the one passed in.
        keyCode = base.UpdateButtonImage(keyCode);
        progressSprite.spriteName = keyCode;
        progressSprite.MakePixelPerfect();
        return keyCode;
    }



    #endregion

    public override void Update() {
        base.Update();

    }

}
