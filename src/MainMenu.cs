/*
 * Runs the main menu scene. Awake initialises Data so that Start can read saved scores and
 * settings. Start wires up the buttons and the name field, creates a default player name, locks
 * the Bomb and Time modes by score thresholds, and applies the music and background settings.
 * Button presses set BlockLayer.mode and load the game scene, or open the leaderboard, settings,
 * skin screen or share sheet. The menu is also the listener for SettingLayer and BInputField, and
 * SkinSelectScrenController calls SetNightBG on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvmeTo;

public class MainMenu : MonoBehaviour, PKButton.IPKButtonListener, SettingLayer.ISettingLayerListener
    , BInputField.IBInputFieldListener
{
    public PKButton[] pkButtons;
    public GameObject lockBomb;
    public GameObject lockTime;
    public AudioSource BgMusic;

    public GameObject bgObject;
    public Sprite[] lightSprites;
    public Sprite[] stateSprites;

    public GameObject skinSelectScren;

    public BInputField bInputField;

    void Awake()
    {
        // Data.Init runs in Awake because Start, here and in other components, reads values
        // through Data.GetData.
        Data.Init();
    }
    void SetInit()
    {
    }

    void OnHideUnity(bool isGameShow)
    {
    }

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < pkButtons.Length; i++)
        {
            pkButtons[i].addPKButtonListener(this);
            // Button indices are array positions, compared with MenuButton values in
            // PKButton_Clicked.
            pkButtons[i].buttonIndex = i;
        }
        bInputField.addBInputFieldListener(this);
        string name = PlayerPrefs.GetString("Nameentertainment010417");
        if (name == string.Empty)
        {
            // The generated name is "Player" plus a number from 100 to 1999, since the int
            // Random.Range upper bound is exclusive. PlayerPrefs.Save is not called here.
            PlayerPrefs.SetString("Nameentertainment010417", "Player" + Random.Range(100, 2000));
        }

        // Bomb unlocks once the Classic best reaches 8000, and Time once the Bomb best reaches
        // 5000. A Classic best of 7999 keeps Bomb locked.
        if (Data.GetData("Classicentertainment010417") < 8000)
        {
            lockBomb.SetActive(true);
        }
        else
        {
            lockBomb.SetActive(false);
        }
        if (Data.GetData("Bombentertainment010417") < 5000)
        {
            lockTime.SetActive(true);
        }
        else
        {
            lockTime.SetActive(false);
        }

        if (SoundManager.MusicEnabled)
        {
            BgMusic.Play();
        }
        else
        {
            BgMusic.Pause();
        }
        int isLight = Data.GetData("Lightentertainment010417");
        // The saved light value is used directly as an index into lightSprites and stateSprites,
        // so both arrays need an entry for 0 and for 1, the values the toggle writes.
        bgObject.GetComponent<SpriteRenderer>().sprite = lightSprites[isLight];
        pkButtons[(int)MenuButton.BT_State].gameObject.GetComponent<SpriteRenderer>().sprite = stateSprites[isLight];
    }

    public void PKButton_Clicked(int buttonIndex)
    {
        switch (buttonIndex)
        {
            case (int)MenuButton.BT_Classic:
                BlockLayer.mode = (int)GameMode.CLASSIC;
                Application.LoadLevel("GameScreen");
                break;
            case (int)MenuButton.BT_Bomb:
                // The lock objects' active state, set only in Start, decides access. A locked mode
                // shows its notice and returns without loading the scene.
                if (lockBomb.activeSelf)
                {
                    Notice.make().Show(Notice.Notice_Bomb, null, null);
                    return;
                }
                BlockLayer.mode = (int)GameMode.BOMB;
                Application.LoadLevel("GameScreen");
                break;
            case (int)MenuButton.BT_Time:
                if (lockTime.activeSelf)
                {
                    Notice.make().Show(Notice.Notice_Time, null, null);
                    return;
                }
                BlockLayer.mode = (int)GameMode.TIME;
                Application.LoadLevel("GameScreen");
                break;
            case (int)MenuButton.BT_State:
                // The light/dark toggle only works with skin 0; with any other skin the press does
                // nothing.
                if (Data.GetData("Skinentertainment010417") == 0)
                {
                    int isLight = Data.GetData("Lightentertainment010417");
                    if (isLight == 0) isLight = 1;
                    else isLight = 0;
                    Data.SaveData("Lightentertainment010417", isLight);
                    Data.Save();
                    bgObject.GetComponent<SpriteRenderer>().sprite = lightSprites[isLight];
                    pkButtons[(int)MenuButton.BT_State].gameObject.GetComponent<SpriteRenderer>().sprite = stateSprites[isLight];
                }
                break;
            case (int)MenuButton.BT_More:
                Application.OpenURL("https://itunes.apple.com/us/app/block-mania-blast/id1193103288?ls=1&mt=8");
                break;
            case (int)MenuButton.BT_Callender:
                // The interstitial is requested first, then a new leaderboard instance is created
                // and shown on every press.
                AdMobController.instansce.ShowInterstitial();
                LeaderBoard.make().Show();
                break;
            case (int)MenuButton.BT_Share:
                StartCoroutine(this.ShareAndroidText());
                break;
            case (int)MenuButton.BT_Back:
                Application.Quit();
                break;
            case (int)MenuButton.BT_Skin:
                // The banner is hidden while the skin screen is open; SkinSelectScrenController
                // shows it again when that screen closes.
                AdMobController.instansce.bannerView.Hide();
                skinSelectScren.SetActive(true);
                break;
            case (int)MenuButton.BT_Setting:
                // A new SettingLayer instance is made on every press, with this menu as its
                // listener.
                SettingLayer settingLayer = SettingLayer.make();
                settingLayer.addSettingLayerListener(this);
                settingLayer.Show();
                break;
        }
    }

    public void SettingLayer_ChangeMusic()
    {
        if (SoundManager.MusicEnabled)
        {
            BgMusic.Play();
        }
        else
        {
            BgMusic.Pause();
        }
    }

    public void SettingLayer_Rename()
    {
        bInputField.gameObject.SetActive(true);
    }

    public void SettingLayer_ShowLeaderBoard()
    {
        // Goes through the BT_Callender case, so opening the leaderboard from settings also
        // requests the interstitial.
        PKButton_Clicked((int)MenuButton.BT_Callender);
    }

    public void BInputField_Cancel()
    {
        bInputField.gameObject.SetActive(false);
    }

    public void BInputField_Ok(string text)
    {
        // The name is stored and saved at once. An empty name is stored as it is, and the next
        // Start replaces it with a generated one.
        PlayerPrefs.SetString("Nameentertainment010417", text);
        PlayerPrefs.Save();

        bInputField.gameObject.SetActive(false);
    }

    /// <summary>
    /// Forces light value 0, saves it and updates the background and state button sprites to match.
    /// </summary>
    public void SetNightBG()
    {
        Data.SaveData("Lightentertainment010417", 0);
        Data.Save();
        bgObject.GetComponent<SpriteRenderer>().sprite = lightSprites[0];
        pkButtons[(int)MenuButton.BT_State].gameObject.GetComponent<SpriteRenderer>().sprite = stateSprites[0];
    }

    /* Parameters */
    string subject = "Go on!"; /* Text that will be sent */
    string body = "https://play.google.com/store/apps/details?id=com.example.blockpuzzle.light";
    /// <summary>
    /// Waits for the end of the frame, then builds an Android ACTION_SEND text intent carrying
    /// subject and body, and starts a chooser from Unity's current activity. It only works in an
    /// Android player.
    /// </summary>
    IEnumerator ShareAndroidText()
    {
        yield return new WaitForEndOfFrame();

        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        //"text/plain" is a MIME (Multipurpose Internet Mail Extensions) type, it'll tell the activity chooser what type of data will be sent by the intent
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), body);
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        //Call Activity
        AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>
            ("createChooser", intentObject, "Share Tetris");
        currentActivity.Call("startActivity", jChooser);
    }
}
