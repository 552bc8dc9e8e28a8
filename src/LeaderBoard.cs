/*
 * Slides in a leaderboard panel, asks the BRequest component for ranking data for one game mode,
 * and fills the HiScorePlayer rows from the JSON reply. Show and the mode buttons both go through
 * RequestDatas, which stores the name, score and mode in fields. The success handler reads those
 * fields later, so they always describe the request that was sent last. When the server's best
 * score for the mode beats the local one, it is written back to the local save. Start looks up
 * bRequest and subscribes to its events, so a request made before Start would have no component to
 * send through.
 */
using UnityEngine;
using EvmeTo;
using SimpleJSON;
using System;
using System.Linq;

public class LeaderBoard : MonoBehaviour, PKButton.IPKButtonListener {
    /// <summary>
    /// PlayerPrefs key for the generated device id; once it is set, every later request reuses the
    /// same id.
    /// </summary>
    public const string DEVICE_ID_KEY = "comddsentertainmentgameblockpuzzlelight";
    public const string GAME_NAME = "BlockPuzzle";
    public const string MODE_CLASSIC = "Classic";
    public const string MODE_BOMB = "Bomb";
    public const string MODE_TIME = "Time";

    /// <summary>
    /// Each button's buttonIndex is its array position, so the order here must match the modeButton
    /// values that PKButton_Clicked compares against.
    /// </summary>
    public PKButton[] pkButtons;
	public GameObject[] titleObjects;
	public Sprite[] titleSprites;
	public HiScorePlayer[] hiScorePlayers;

    private BRequest bRequest;
    private string yourname;
    /// <summary>
    /// m_score and m_mode hold the local score and mode of the last request, and
    /// BRequest_RequestSuccess compares the reply against them.
    /// </summary>
    private int m_score;
    private string m_mode;
    public bool isShowing { get; set; }

    public GameObject loading;
	// Use this for initialization
	void Start () 
	{
        for (int i = 0; i < pkButtons.Length; i++) {
			pkButtons[i].addPKButtonListener(this);
			pkButtons[i].buttonIndex = i;
		}
		// Start applies the Classic layout (title sprites 0, 4, 5, with the Classic button
		// hidden), the same as the Classic case of PKButton_Clicked, because Show asks for Classic
		// data first.
		titleObjects[0].GetComponent<SpriteRenderer>().sprite = titleSprites[0];
		titleObjects[1].GetComponent<SpriteRenderer>().sprite = titleSprites[4];
		titleObjects[2].GetComponent<SpriteRenderer>().sprite = titleSprites[5];
		pkButtons[0].gameObject.SetActive(false);
		pkButtons[1].gameObject.SetActive(true);
		pkButtons[2].gameObject.SetActive(true);

        bRequest = this.gameObject.GetComponent<BRequest>();
        bRequest.RequestSuccess += BRequest_RequestSuccess;
        bRequest.RequestError += BRequest_RequestError;
    }

    /// <summary>
    /// On a failed request the rows keep whatever they showed before; only the spinner is hidden
    /// and the network notice is shown, with no callbacks.
    /// </summary>
    private void BRequest_RequestError(string text)
    {
        loading.SetActive(false);
        Notice.make().Show(Notice.Notice_Net, null, null);
    }

    private void BRequest_RequestSuccess(string text)
    {
        loading.SetActive(false);
        JSONNode jsonResult = JSONNode.Parse(text);
        int cur_pos = jsonResult["current_position"].AsInt;
        // If the server's score beats the local one, it is saved and shown. For example, server
        // 1200 against local 900 saves and shows 1200. Otherwise row 0 shows the local score.
        int top_score = jsonResult["score"].AsInt;
        if(top_score > m_score)
        {
            SaveNewScore(top_score, m_mode);
        }
        else
        {
            top_score = m_score;
        }
        // Row 0 is the player's own row and rows 1 onward are pre_player entries, so
        // hiScorePlayers needs pre_player.Count + 1 entries. Rows past them are hidden.
        hiScorePlayers[0].SetColor(Color.white);
        hiScorePlayers[0].gameObject.SetActive(true);
        // Row 0's rank is the position the server reports for this player, not a row index.
        hiScorePlayers[0].setStt(cur_pos);
        hiScorePlayers[0].setPlayer(yourname, top_score);

        JSONNode prePlayers = jsonResult["pre_player"];
        // Rows with no entry in the reply are hidden. With 5 rows and 2 pre_player entries, rows 3
        // and 4 are hidden.
        for (int i = prePlayers.Count + 1; i < hiScorePlayers.Length; i++)
        {
            hiScorePlayers[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < prePlayers.Count; i++)
        {
            JSONNode item = prePlayers[i];
            int score = item["score"].AsInt;
            string name = item["player_name"].Value;

            // An entry whose one-based rank equals cur_pos is drawn in red. For example, cur_pos 3
            // marks the entry at i = 2, shown in row 3.
            if(i + 1 == cur_pos)
            {
                hiScorePlayers[i + 1].SetColor(Color.red);
            }
            else
            {
                hiScorePlayers[i + 1].SetColor(Color.white);
            }

            hiScorePlayers[i + 1].gameObject.SetActive(true);
            hiScorePlayers[i + 1].setStt(i + 1);
            hiScorePlayers[i + 1].setPlayer(name, score);
        }
    }

    /// <summary>
    /// Maps the mode to the same save key that Show and PKButton_Clicked read from. An unknown mode
    /// writes nothing, but Data.Save still runs.
    /// </summary>
    private void SaveNewScore(int score, string mode)
    {
        switch (mode)
        {
            case MODE_CLASSIC:
                Data.SaveData("Classicentertainment010417", score);
                break;
            case MODE_BOMB:
                Data.SaveData("Bombentertainment010417", score);
                break;
            case MODE_TIME:
                Data.SaveData("Timeentertainment010417", score);
                break;
        }
        Data.Save();
    }

    /// <summary>
    /// Creates a new instance from the "LeaderBoard" prefab each time it is called; the caller must
    /// then call Show.
    /// </summary>
    public static LeaderBoard make()
    {
        GameObject leaderBoardObject = Instantiate(Resources.Load<GameObject>("LeaderBoard"));
        return leaderBoardObject.GetComponent<LeaderBoard>();
    }

    public void Show()
    {
        isShowing = true;
        Actor actor = this.gameObject.GetComponent<Actor>();
        // The request is sent by the runnable, so it only starts after the 0.5 second slide to the
        // origin has finished.
        actor.addAction(new ActionSequence(new EvmeTo.Action[]{
            new ActionMoveTo(0, 0, 0.5f, Interpolation.exp10Out),
            new ActionRunnable(new Runnable(() => {
                RequestDatas(Data.GetData("Classicentertainment010417"), GAME_NAME, MODE_CLASSIC);
            })),
        }));
    }

    private void RequestDatas(int score, string gamename, string mode)
    {
        loading.SetActive(true);
        // The device id is made once, from the current tick count followed by 7 random characters,
        // then stored and saved so later runs send the same id.
        string deviceId = string.Empty;
        if (PlayerPrefs.GetString(DEVICE_ID_KEY) == string.Empty)
        {
            deviceId = DateTime.Now.Ticks.ToString();
            deviceId += RandomString(7);
            PlayerPrefs.SetString(DEVICE_ID_KEY, deviceId);
            PlayerPrefs.Save();
        }
        else
        {
            deviceId = PlayerPrefs.GetString(DEVICE_ID_KEY);
        }

        // The name is read fresh on every request, so a rename made in the menu is used on the
        // next leaderboard request.
        yourname = PlayerPrefs.GetString("Nameentertainment010417");
        m_score = score;
        m_mode = mode;
        bRequest.SendRequest(deviceId, yourname, score, gamename, mode);
    }

    public void PKButton_Clicked(int buttonIndex) {
		// Each mode case uses title sprite 0, 1 or 2 for its own title slot and 3, 4 or 5 for the
		// other two. It also hides the button of the current mode and requests that mode's data.
		// The Brand case does nothing.
		switch (buttonIndex) {
			case (int)modeButton.Button_Classic:
				titleObjects[0].GetComponent<SpriteRenderer>().sprite = titleSprites[0];
				titleObjects[1].GetComponent<SpriteRenderer>().sprite = titleSprites[4];
				titleObjects[2].GetComponent<SpriteRenderer>().sprite = titleSprites[5];
				pkButtons[0].gameObject.SetActive(false);
				pkButtons[1].gameObject.SetActive(true);
				pkButtons[2].gameObject.SetActive(true);
				RequestDatas(Data.GetData("Classicentertainment010417"), GAME_NAME, MODE_CLASSIC);
                break;
            case (int)modeButton.Button_Bomb:
				titleObjects[0].GetComponent<SpriteRenderer>().sprite = titleSprites[3];
				titleObjects[1].GetComponent<SpriteRenderer>().sprite = titleSprites[1];
				titleObjects[2].GetComponent<SpriteRenderer>().sprite = titleSprites[5];
				pkButtons[0].gameObject.SetActive(true);
				pkButtons[1].gameObject.SetActive(false);
				pkButtons[2].gameObject.SetActive(true);
				RequestDatas(Data.GetData("Bombentertainment010417"), GAME_NAME, MODE_BOMB);
				break;
			case (int)modeButton.Button_Time:
				titleObjects[0].GetComponent<SpriteRenderer>().sprite = titleSprites[3];
				titleObjects[1].GetComponent<SpriteRenderer>().sprite = titleSprites[4];
				titleObjects[2].GetComponent<SpriteRenderer>().sprite = titleSprites[2];
				pkButtons[0].gameObject.SetActive(true);
				pkButtons[1].gameObject.SetActive(true);
				pkButtons[2].gameObject.SetActive(false);
				RequestDatas(Data.GetData("Timeentertainment010417"), GAME_NAME, MODE_TIME);
				break;
			case (int)modeButton.Button_Back:
				Hide();
                break;
            case (int)modeButton.Button_Brand:
                break;
		}
	}

    /// <summary>
    /// isShowing is cleared at once, while the panel slides left to x -7.2 over 0.3 seconds and is
    /// then destroyed.
    /// </summary>
    public void Hide()
    {
        isShowing = false;
        Actor actor = this.gameObject.GetComponent<Actor>();
        actor.addAction(new ActionSequence(new EvmeTo.Action[]{
            new ActionMoveTo(-7.2f, 0, 0.3f, Interpolation.exp10In),
            new ActionRunnable(new Runnable(() => {
            Destroy(this.gameObject);
        }))
        }));
    }

    /// <summary>
    /// Each character is picked independently from the 36 uppercase letters and digits; the int
    /// Random.Range excludes its upper bound, so every index stays in range.
    /// </summary>
    private string RandomString(int length)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        return new string(Enumerable.Repeat(chars, length)
          .Select(s => s[UnityEngine.Random.Range(0, s.Length)]).ToArray());
    }
}
