/*
 * A popup notice built from a prefab. make creates it, and Show picks the sprite "Notices/<type>"
 * and stores the OK and Cancel callbacks. A button press runs the matching callback. Unless the
 * four-argument Show set isLeave, the press also destroys the notice.
 */
using UnityEngine;
using EvmeTo;

public class Notice : MonoBehaviour, PKButton.IPKButtonListener {
	public GameObject noticeText;

	public PKButton[] pkButtons;

	public delegate void NoticeDelegate();

    /// <summary>
    /// These type strings are the sprite names loaded from the Notices resource folder.
    /// </summary>
    public const string Notice_Bomb = "bomb";
    public const string Notice_Time = "time";
    public const string Notice_Exit = "exit";
    public const string Notice_Net = "net";

    private NoticeDelegate okEvent;
	private NoticeDelegate cancelEvent;
    /// <summary>
    /// Only the four-argument Show sets isLeave. When true, the notice stays alive after a press,
    /// and removing it is up to the callback or caller.
    /// </summary>
    private bool isLeave = false;
    // Use this for initialization
    void Start () 
	{
        for (int i = 0; i < pkButtons.Length; i++) {
			pkButtons[i].addPKButtonListener(this);
			pkButtons[i].buttonIndex = i;
		}

	}

    public static Notice make()
    {
        GameObject notice = Instantiate(Resources.Load<GameObject>("Notice"));
        return notice.GetComponent<Notice>();
    }

    public void Show(string type, NoticeDelegate positive, NoticeDelegate negative)
    {
		okEvent = positive;
		cancelEvent = negative;
        noticeText.gameObject.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Notices/"+ type);
    }

    public void Show(string type, NoticeDelegate positive, NoticeDelegate negative, bool isLeave)
    {
        okEvent = positive;
        cancelEvent = negative;
        this.isLeave = isLeave;
        noticeText.gameObject.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Notices/" + type);
    }

    public void PKButton_Clicked(int buttonIndex) {
		switch (buttonIndex) {
			case (int)noticeButton.Button_Ok:
                // Unity's Destroy takes effect at the end of the frame, so the callback below
                // still runs after it is called.
                if(!isLeave)
                    Destroy(this.gameObject);
                if (okEvent != null)
                {
                    okEvent();
                }
                break;
            case (int)noticeButton.Button_Cancel:
                if (!isLeave)
                    Destroy(this.gameObject);
                if (cancelEvent != null)
                {
                    cancelEvent();
                }
                break;
		}
	}
}
