/*
 * Shows the end-of-game panel, created from the "GameOver" resource by make and then filled by
 * Show with the final score. The static isNew, set beforehand by the game screen, decides whether
 * the blinking best marker appears. When isNew is set, the score is also sent to the leaderboard
 * with a device id kept in PlayerPrefs. The buttons restart, open the leaderboard or return to the
 * main menu.
 */
using UnityEngine;
using EvmeTo;
using System.Linq;
using System;

public class GameOver : MonoBehaviour, PKButton.IPKButtonListener
{
    public PKButton[] pkButtons;
    public LabelGui scoreLabel;
    public GameObject newbest;
    public static bool isNew;

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < pkButtons.Length; i++)
        {
            pkButtons[i].addPKButtonListener(this);
            // The array position is the index PKButton_Clicked switches on: 0 replays, 1
            // leaderboard, 2 main menu.
            pkButtons[i].buttonIndex = i;
        }

        // Blinks the marker by toggling its scale between 0 and 1 every 0.2 s, repeatedly.
        newbest.GetComponent<Actor>().addAction(
            new ActionRepeat(-1,
                new ActionSequence(
                new ActionScaleTo(0f, 0f, 0f),
                new ActionDelay(0.2f),
                new ActionScaleTo(1f, 1f, 0f),
                new ActionDelay(0.2f)
                )));
    }

    static public GameOver make()
    {
        GameObject g = Instantiate(Resources.Load<GameObject>("GameOver"));
        return g.GetComponent<GameOver>();
    }

    public void Show(int score)
    {
        // Slides the panel to the origin over 0.5 s.
        gameObject.GetComponent<Actor>().addAction(new ActionMoveTo(0f, 0f, 0.5f, Interpolation.exp10Out));
        scoreLabel.setText(string.Empty + score);
        scoreLabel.Build();
        //new best
        newbest.SetActive(isNew);
        if (isNew)
        {
            SoundManager.PlaySound("newbest");
            string playerId = string.Empty;
            // The id is built once from the current tick count plus seven random characters, then
            // reused on later games.
            if (PlayerPrefs.GetString(LeaderBoard.DEVICE_ID_KEY) == string.Empty)
            {
                playerId = System.DateTime.Now.Ticks.ToString();
                playerId += RandomString(7);
                PlayerPrefs.SetString(LeaderBoard.DEVICE_ID_KEY, playerId);
                PlayerPrefs.Save();
            }
            else
            {
                playerId = PlayerPrefs.GetString(LeaderBoard.DEVICE_ID_KEY);
            }

            string playerName = PlayerPrefs.GetString("Nameentertainment010417");
            string mode = string.Empty;
            // Any other mode value leaves the mode string empty.
            switch (BlockLayer.mode)
            {
                case BlockLayer.MODE_CLASSIC:
                    mode = LeaderBoard.MODE_CLASSIC;
                    break;
                case BlockLayer.MODE_BOMB:
                    mode = LeaderBoard.MODE_BOMB;
                    break;
                case BlockLayer.MODE_TIME:
                    mode = LeaderBoard.MODE_TIME;
                    break;
            }

            gameObject.AddComponent<BRequest>().SendRequest(playerId, playerName, score, LeaderBoard.GAME_NAME, mode);
        }
    }

    public void PKButton_Clicked(int buttonIndex)
    {
        switch (buttonIndex)
        {
            case 0:
                Application.LoadLevel("GameScreen");
                break;
            case 1:
                LeaderBoard.make().Show();
                break;
            case 2:
                Application.LoadLevel("MainMenu");
                break;
        }
    }

    private string RandomString(int length)
    {
        // Repeats the character set length times and takes one random character from each copy.
        var chars = Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length);
        return new string(chars.Select(s => s[UnityEngine.Random.Range(0, s.Length)]).ToArray());
    }
}
