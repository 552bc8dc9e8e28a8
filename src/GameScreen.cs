/*
 * Controls the play screen. It registers as listener for the settings button, input field,
 * BlockLayer and PauseLayer, then shows the best score for BlockLayer.mode and applies saved music
 * and background settings. It owns the displayed score and, in time mode, a 60 s countdown that
 * BlockLayer bonuses extend and that ends the game at zero. isTime gates the countdown and is
 * cleared by pause, the exit notice and game over. On game over it stores a new best per mode and
 * sets GameOver.isNew.
 */
using UnityEngine;
using EvmeTo;

public class GameScreen : MonoBehaviour, PKButton.IPKButtonListener, BInputField.IBInputFieldListener
    , BlockLayer.IBlockLayerListener, PauseLayer.IPauseLayerListener
{
    public PauseLayer pauseLayer;
    public PKButton settingButton;
    public BlockLayer blockLayer;
    public LabelGui bestLabel;
    public LabelGui scoreLabel;
    public LabelGui timeLabel;

    /// <summary>
    /// True only while the time-mode countdown should run.
    /// </summary>
    bool isTime = false;
    
    //score
    private int m_score = 0;

    public BInputField bInputField;

    public Notice notice;

    /// <summary>
    /// Once set, Escape leaves for the main menu.
    /// </summary>
    private bool isGameOver;

    /// <summary>
    /// Kept only so Escape can close a leaderboard opened from the pause layer.
    /// </summary>
    private LeaderBoard leaderBoard;

    public AudioSource BgMusic;
    public AudioSource soundTimer;

    public GameObject bgObject;
    public Sprite[] bgSprites;

    /// <summary>
    /// Remaining seconds; bonuses from BlockLayer_AddScoreAndTime can raise it.
    /// </summary>
    float m_time = 60f;
    // Use this for initialization
    void Start()
    {
        settingButton.addPKButtonListener(this);
        blockLayer.addBlockLayerListener(this);
        bInputField.addBInputFieldListener(this);
        pauseLayer.addPauseLayerListener(this);
        int best = 0;
        switch (BlockLayer.mode)
        {
            case BlockLayer.MODE_CLASSIC:
                best = Data.GetData("Classicentertainment010417");
                timeLabel.gameObject.transform.parent.gameObject.SetActive(false);
                print("score classic : " + best);
                break;
            case BlockLayer.MODE_BOMB:
                best = Data.GetData("Bombentertainment010417");
                timeLabel.gameObject.transform.parent.gameObject.SetActive(false);
                break;
            case BlockLayer.MODE_TIME:
                best = Data.GetData("Timeentertainment010417");
                timeLabel.gameObject.transform.parent.gameObject.SetActive(true);
                isTime = true;
                break;
        }

        bestLabel.setText(string.Empty + best);
        bestLabel.Build();
        //music
        if (SoundManager.MusicEnabled)
        {
            BgMusic.Play();
        }
        else
        {
            BgMusic.Pause();
        }

        // The saved index must be within bgSprites.
        bgObject.GetComponent<SpriteRenderer>().sprite = bgSprites[Data.GetData("Lightentertainment010417")];
    }

    void Update()
    {
        if (isTime && m_time > 0)
        {
            // The warning sound starts at ten seconds or less and stops if a bonus lifts time
            // above ten.
            if (SoundManager.SoundEnabled && m_time <= 10f && !soundTimer.isPlaying)
            {
                soundTimer.PlayScheduled(1);
            }
            else if (m_time > 10f && soundTimer.isPlaying)
            {
                soundTimer.Pause();
            }
            m_time -= Time.deltaTime;
            // Clamping to zero makes the m_time > 0 guard stop a second game over on later frames.
            if (m_time <= 0f)
            {
                m_time = 0f;

                //lose 
                blockLayer.LoseGameOver();
                Toast.make().Show(Toast.Toast_Time, delegate()
                {
                    GameOver.make().Show(m_score);
                });
            }
            timeLabel.setText(string.Empty + Mathf.RoundToInt(m_time));
            timeLabel.Build();
        }
        // Each press handles only the topmost layer: input field, then leaderboard, pause layer
        // and notice, then leaving after game over; otherwise it asks to exit.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (bInputField.gameObject.activeSelf)
            {
                bInputField.gameObject.SetActive(false);
                return;
            }
            if (leaderBoard != null && leaderBoard.isShowing)
            {
                leaderBoard.Hide();
                return;
            }
            if (pauseLayer.isShowing)
            {
                pauseLayer.Hide();
                return;
            }
            
            if (notice.gameObject.activeSelf)
            {
                notice.gameObject.SetActive(false);
                // Closing the notice resumes the countdown only in time mode with the pause layer
                // closed.
                if (!pauseLayer.isShowing)
                {
                    //time mode
                    if (BlockLayer.mode == BlockLayer.MODE_TIME)
                    {
                        isTime = true;
                    }
                }
                return;
            }
            if (isGameOver)
            {
                Application.LoadLevel("MainMenu");
                return;
            }
            // Countdown and timer sound stop while the exit notice is open; its cancel callback
            // resumes time mode.
            if (BlockLayer.mode == BlockLayer.MODE_TIME)
            {
                soundTimer.Pause();
                isTime = false;
            }
            notice.gameObject.SetActive(true);
            notice.Show(Notice.Notice_Exit,
                delegate()
                {
                    Application.LoadLevel("MainMenu");
                },
                delegate()
                {
                    if (BlockLayer.mode == BlockLayer.MODE_TIME)
                    {
                        isTime = true;
                    }
                    notice.gameObject.SetActive(false);
                }, true);
        }
    }

    /// <summary>
    /// Only the settings button registers here, so any index pauses.
    /// </summary>
    public void PKButton_Clicked(int buttonIndex)
    {
        //pause
        isTime = false;
        soundTimer.Pause();
        pauseLayer.Show();
    }

    public int BlockLayer_GetScore()
    {
        return m_score;
    }

    public void BlockLayer_AddScoreAndTime(int score, int time)
    {
        m_score += score;
        // Time is added in every mode but counted down only in time mode.
        m_time += time;
        scoreLabel.setText(string.Empty + m_score);
        scoreLabel.Build();
    }

    /// <summary>
    /// Called from BlockLayer.LoseGameOver before the toast callback opens GameOver, so isNew is
    /// ready for the panel; a score equal to the best does not count.
    /// </summary>
    public void BlockLayer_GameOver()
    {
        BgMusic.Pause();
        isGameOver = true;
        // Stops the pause layer from opening after the game ends.
        settingButton.gameObject.GetComponent<Collider2D>().enabled = false;
        //check new best
        GameOver.isNew = false;
        int currentBest = 0;
        switch (BlockLayer.mode)
        {
            case BlockLayer.MODE_CLASSIC:
                currentBest = Data.GetData("Classicentertainment010417");
                if (m_score > currentBest)
                {
                    Data.SaveData("Classicentertainment010417", m_score);
                    GameOver.isNew = true;
                }
                break;
            case BlockLayer.MODE_BOMB:
                currentBest = Data.GetData("Bombentertainment010417");
                if (m_score > currentBest)
                {
                    Data.SaveData("Bombentertainment010417", m_score);
                    GameOver.isNew = true;
                }
                break;
            case BlockLayer.MODE_TIME:
                currentBest = Data.GetData("Timeentertainment010417");
                if (m_score > currentBest)
                {
                    Data.SaveData("Timeentertainment010417", m_score);
                    GameOver.isNew = true;
                }
                isTime = false;
                soundTimer.Pause();
                break;
        }
    }

    //Input field
    public void BInputField_Cancel()
    {
        bInputField.gameObject.SetActive(false);
    }

    public void BInputField_Ok(string text)
    {
        // GameOver reads this name when submitting a new best.
        PlayerPrefs.SetString("Nameentertainment010417", text);
        PlayerPrefs.Save();

        bInputField.gameObject.SetActive(false);
    }

    //Pause Layer
    public void PauseLayer_Hidden()
    {
        //time mode
        if (BlockLayer.mode == BlockLayer.MODE_TIME)
        {
            isTime = true;
        }
    }

    public void PauseLayer_ShowInput()
    {
        bInputField.gameObject.SetActive(true);
    }

    public void PauseLayer_Home()
    {
        notice.gameObject.SetActive(true);
        notice.Show(Notice.Notice_Exit, 
            delegate ()
            {
                Application.LoadLevel("MainMenu");
            }, 
            delegate()
            {
                notice.gameObject.SetActive(false);
            }, true);
    }

    public void PauseLayer_ShowLeaderBoard()
    {
        // A fresh leaderboard is created on each request.
        leaderBoard = LeaderBoard.make();
        leaderBoard.Show();
    }

    public void PauseLayer_ChangeMusic()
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

    public void PauseLayer_ChangeLight(int light)
    {
        bgObject.GetComponent<SpriteRenderer>().sprite = bgSprites[light];
    }
}
