/*
 * The in-game pause panel. Start wires up the buttons and applies the saved light value and music
 * state to the background and tick sprites. Show and Hide slide the panel in and out through its
 * Actor. Button presses either act directly (replay, music toggle, light toggle) or forward to the
 * single registered IPauseLayerListener. isShowing turns true as soon as Show is called, but only
 * turns false once the Hide slide has finished.
 */
using UnityEngine;
using EvmeTo;
using System;

public class PauseLayer : MonoBehaviour, PKButton.IPKButtonListener {
	public delegate void PauseLayerDelegate();
	public interface IPauseLayerListener {
		void PauseLayer_Hidden();
		void PauseLayer_ShowInput();
        void PauseLayer_Home();
        void PauseLayer_ShowLeaderBoard();
        void PauseLayer_ChangeMusic();
        /// <summary>
        /// Receives the new light value, 0 or 1, after the panel has already updated its own
        /// sprites.
        /// </summary>
        void PauseLayer_ChangeLight(int light);
    }

	public PKButton[] pkButtons;

	public bool isShowing { get; set; }

	private IPauseLayerListener pauseLayerListener;

	/// <summary>
	/// Only one listener is kept; each call replaces the previous one.
	/// </summary>
	public void addPauseLayerListener(IPauseLayerListener pauseLayerListener) {
		this.pauseLayerListener = pauseLayerListener;
	}
    public GameObject bgObject;
    public GameObject tickAudio;
    public GameObject tickLight;
    public Sprite[] bgSprites;
    public Sprite[] tickSprites;
	// Use this for initialization
	void Start () 
	{
        for (int i = 0; i < pkButtons.Length; i++) {
			pkButtons[i].addPKButtonListener(this);
			pkButtons[i].buttonIndex = i;
		}
        // The light value indexes bgSprites and tickSprites. The light tick is shown only for
        // value 1, and the audio tick mirrors MusicEnabled.
        int isLight = Data.GetData("Lightentertainment010417");
        bgObject.GetComponent<SpriteRenderer>().sprite = bgSprites[isLight];
        tickAudio.GetComponent<SpriteRenderer>().sprite = tickSprites[isLight];
        tickLight.GetComponent<SpriteRenderer>().sprite = tickSprites[isLight];
        tickLight.SetActive(isLight == 1);
        tickAudio.SetActive(SoundManager.MusicEnabled);
    }

	public void Show() {
		isShowing = true;
		Actor actor = this.gameObject.GetComponent<Actor>();
		// Clearing the actions stops a Hide that is still running, so its runnable never fires and
		// PauseLayer_Hidden is not sent.
		actor.ClearActions();
		actor.addAction(new ActionMoveTo(0.25f, 0, 0.3f, Interpolation.sine));
	}

	public void PKButton_Clicked(int buttonIndex) {
		switch (buttonIndex) {
            case (int)pauseButton.BT_Back:
                if(pauseLayerListener != null)
                {
                    pauseLayerListener.PauseLayer_Home();
                }
                break;
            case (int)pauseButton.BT_Replay:
                AdMobController.instansce.ShowInterstitial();
                // Replay reloads the game scene directly after the interstitial request, without
                // telling the listener.
                Application.LoadLevel("GameScreen");
                break;
            case (int)pauseButton.BT_Share:
                if (pauseLayerListener != null)
                {
                    pauseLayerListener.PauseLayer_ShowInput();
                }
                break;
            case (int)pauseButton.BT_Callender:
                if (pauseLayerListener != null)
                {
                    pauseLayerListener.PauseLayer_ShowLeaderBoard();
                }
                break;
            case (int)pauseButton.BT_Sound:
                // The global music flag is flipped first, so the listener sees the new value when
                // it plays or pauses its own music.
                SoundManager.MusicEnabled = !SoundManager.MusicEnabled;
                if (pauseLayerListener != null)
                {
                    pauseLayerListener.PauseLayer_ChangeMusic();
                }
                tickAudio.SetActive(SoundManager.MusicEnabled);
                break;
            case (int)pauseButton.BT_Like:
                // Same rule as the main menu: the light toggle only applies with skin 0. The
                // sprites are updated before the listener is told.
                if (Data.GetData("Skinentertainment010417") == 0)
                {
                    int isLight = Data.GetData("Lightentertainment010417");
                    if (isLight == 0) isLight = 1;
                    else isLight = 0;

                    bgObject.GetComponent<SpriteRenderer>().sprite = bgSprites[isLight];
                    tickAudio.GetComponent<SpriteRenderer>().sprite = tickSprites[isLight];
                    tickLight.GetComponent<SpriteRenderer>().sprite = tickSprites[isLight];
                    tickLight.SetActive(isLight == 1);

                    Data.SaveData("Lightentertainment010417", isLight);
                    if (pauseLayerListener != null)
                    {
                        pauseLayerListener.PauseLayer_ChangeLight(isLight);
                    }
                }
             
                break;
            case (int)pauseButton.BT_Play:
                Hide();
                break;
        }
    }

    public void Hide()
    {
        // The slide to x 8 takes 0.3 seconds. isShowing stays true until it ends, then the
        // listener's PauseLayer_Hidden runs.
        Actor actor = this.gameObject.GetComponent<Actor>();
        actor.ClearActions();
        actor.addAction(new ActionSequence(new EvmeTo.Action[]{
            new ActionMoveTo(8, 0, 0.3f, Interpolation.sine)
               ,new ActionRunnable(new Runnable(() => {
				isShowing = false;
				   if (pauseLayerListener != null) {
					   pauseLayerListener.PauseLayer_Hidden();
				}
			}))
		}));
	}
}
