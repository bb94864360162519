/*
 * Plays a sequence of NPC lines one character at a time. SetTalkingData loads the entries, each
 * with npc, content and optional audio, and starts at the first. Update reveals characters on a
 * real-time timer, and Jump or Pause first completes the current line, then advances. After the
 * last line the next press runs OnComplete once.
 */
using LitJson;
using UnityEngine;

public class TalkingDialogue : MonoBehaviour {
    public JsonData talkingsData;
    public UILabel contentText;
    public UISprite npcAvatar;

    int index = 0;

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened dialogue.
    /// </summary>
    public static TalkingDialogue instance;
    public System.Action OnComplete;

    float TEXT_DELAY = 0.025f;
    float delayCount = 0;

    bool isEnd = false;
    string crContent;

    private AudioSource crAudio;

    void Awake()
    {
        instance = this;
    }

    void OnEnable() {

    }
    // Use this for initialization
    void Start () {

    }

    // Update is called once per frame
    void Update()
    {
        if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause"))
        {
            if (isEnd)
            {
                OnNextButtonClick();
            }
            else
            {
                contentText.text = crContent;
                isEnd = true;
            }
        }
        
        if(!isEnd)
        {
            // RealTime.deltaTime ignores time scale, so text keeps typing while the game is
            // paused.
            delayCount -= RealTime.deltaTime;
            if(delayCount < 0)
            {
                OnNextChar();
            }
        }
    }

    public void SetTalkingData(JsonData talkingsData, System.Action OnComplete)
    {
        this.talkingsData = talkingsData;
        this.OnComplete = OnComplete;
        SetTalkingIndex(0);
    }

    void SetTalkingIndex(int index)
    {     
        this.index = index;
        JsonData data = talkingsData[index];

        string npcName = (string)data["npc"];
        string content = (string)data["content"];
        content = ConfigManager.ReplaceCodeName(content);

        if (data.ContainsKey("audio"))
        {
            // The previous voice line is stopped only when the new entry has audio of its own.
            if (crAudio != null)
                crAudio.Stop();

            string audioName = (string)data["audio"];
            crAudio = SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject,"Sounds/Voice/"+audioName, false, true, 300);
        }

        crContent = content;
        SetContent(npcName, content);
    }

    void SetContent(string npcName, string content)
    {
        isEnd = false;
        contentText.text = string.Empty;
        crContent = content;
        npcAvatar.spriteName = npcName;
    }

    public void OnNextButtonClick()
    {
        // On the last entry the dialogue stays where it is. OnComplete is cleared after running,
        // so extra presses do nothing.
        if(index == talkingsData.Count-1)
        {
            if(OnComplete!=null)
            {
                OnComplete();
                OnComplete = null;
            }
            return;
        }
        SetTalkingIndex(index + 1);
    }

    void OnNextChar()
    {
        if(contentText.text.Length == crContent.Length)
        {
            isEnd = true;
        }
        else
        {
            char[] data = crContent.ToCharArray(0, crContent.Length);
            // An NGUI markup code is revealed at once: everything from this '[' up to the next '['
            // is appended, followed by "[-]". For "[FF0000]red[-] ok" this appends
            // "[FF0000]red[-]" in one step, keeping the shown length in step with crContent, then
            // waits four times the usual delay.
            if(data[contentText.text.Length] == '[')
            {
                string customCode = "[";
                for (int i = contentText.text.Length + 1; i < data.Length; i++)
                {
                    if (data[i] == '[')
                    {
                        customCode += "[-]";
                        break;
                    }
                    customCode += data[i];
                }
                contentText.text += customCode;
                delayCount = TEXT_DELAY * 4;
            }
            else {
                contentText.text += data[contentText.text.Length];
                delayCount = TEXT_DELAY;
            }
        }
    }
}
