/*
 * Drives the enlarged map screen. Enabling it shows its buttons, makes it the selected GUI object
 * and writes the night counter from the player inventory config, and disabling it undoes this.
 * Each frame, held direction buttons add a fixed pan velocity to the minimap's local position, and
 * a controller button or the middle mouse button recentres it. Interact fades the icon and quest
 * boards in or out, and showGuide keeps that choice for the next enable.
 */
using UnityEngine;
using System;
using LitJson;
using System.Linq;

public class MiniMapLarge : GUIObject {
    /// <summary>
    /// Local units added per frame while a pan button is held. It is not scaled by frame time, so
    /// panning speed follows the frame rate.
    /// </summary>
    private static float panSpeed = 5f;
    public GameObject CloseButton;
    public GameObject IconsButton;
    public GameObject IconBoard;
    public GameObject questBoard;
    public UILabel nightText;
    private Vector3 panVelocity = Vector3.zero;
    public bool showGuide = true;
    private GameObject iconBoardTutorial;

    void Start() {
    }

    void OnEnable() {
        IconBoard.SetActive(showGuide);
        IconBoard.GetComponent<UIWidget>().alpha = showGuide ? 1 : 0;
        CloseButton.SetActive(true);
        IconsButton.SetActive(true);
        GUIManager.instance.selectedGUIObject = this;
        int counterNight = (int)ConfigManager.InventoryPlayerConfig["night"];
        nightText.text = string.Empty + counterNight;
    }

    void OnDisable() {
        CloseButton.SetActive(false);
        IconsButton.SetActive(false);
        IconBoard.SetActive(false);
        GUIManager.instance.selectedGUIObject = null;
    }

    void Update() {
        // The recentre button depends on controllerMode. GetMouseButton is true on every frame the
        // middle button is held, so the map stays pinned at the origin while it is down.
        if ((ConfigManager.controllerMode == 0 && Input.GetKeyDown(KeyCode.JoystickButton9))
           || (ConfigManager.controllerMode == 1 && Input.GetKeyDown(KeyCode.JoystickButton11))
           || Input.GetMouseButton(2))
        {
            panVelocity = Vector3.zero;
            UIIngame.instance.miniMap.transform.localPosition = Vector3.zero;
        }

        if (KeyManager.GetButtonDown("Rotate Left")) {
            panVelocity.x = panSpeed;
        }
        if (KeyManager.GetButtonDown("Rotate Right")) {
            panVelocity.x = -panSpeed;
        }
        // Releasing either horizontal button stops horizontal panning, even if the opposite button
        // is still held.
        if (KeyManager.GetButtonUp("Rotate Right") || KeyManager.GetButtonUp("Rotate Left")) {
            panVelocity.x = 0;
        }

        if (KeyManager.GetButtonDown("Look Above")) {
            panVelocity.y = -panSpeed;
        }
        if (KeyManager.GetButtonDown("Look Below")) {
            panVelocity.y = panSpeed;
        }
        if (KeyManager.GetButtonUp("Look Above") || KeyManager.GetButtonUp("Look Below")) {
            panVelocity.y = 0;
        }



        if (panVelocity != Vector3.zero) {
            UIIngame.instance.miniMap.transform.localPosition += panVelocity;
        }
    }
    public void onMouseDrag(Vector2 delta) {
        // Moves the world position rather than the local one. The delta is divided by 540, so a
        // 540-pixel drag moves the map one world unit.
        UIIngame.instance.miniMap.transform.position += new Vector3(delta.x, delta.y, 0) / 540;
    }

    public override bool OnKeyPressed() {
        if (KeyManager.GetButtonDown("Interact")) {
            // The board counts as shown only when its alpha is exactly 1, so a press during a fade
            // takes the show branch.
            if (IconBoard.GetComponent<UIWidget>().alpha == 1) {
                showGuide = false;
                TweenAlpha.Begin(questBoard, .2f, 0);
                TweenAlpha.Begin(IconBoard, .2f, 0);
                GameManager.instance.questBoard.HideQuestBoard();
            } else {
                showGuide = true;
                GameManager.instance.questBoard.ShowQuestBoard();
                TweenAlpha.Begin(questBoard, .2f, 1);
                IconBoard.SetActive(true);
                TweenAlpha.Begin(IconBoard, .2f, 1);

                if (iconBoardTutorial != null) {
                    Destroy(iconBoardTutorial);
                    PlayerPrefs.SetInt("IconBoardTutorial", 0);
                }
            }

            return true;
        }
        if (base.OnKeyPressed()) {
            return true;
        }
        return false;
    }

    public void OnIconBoardTransitionComplete() {
        // Only a tween that finished in reverse deactivates the board. Forward fades leave it
        // active.
        if (UITweener.current.direction == AnimationOrTween.Direction.Reverse) {
            IconBoard.SetActive(false);
        }
    }
}
