/*
 * A settings panel created from a prefab. make creates it, Show slides it to the origin, and the
 * Back button slides it off to the left without destroying it. Rename and leaderboard presses go
 * to the single registered ISettingLayerListener. The sound and music toggles flip the global
 * SoundManager flags and show the state by mirroring the button.
 */
using UnityEngine;
using EvmeTo;

public class SettingLayer : MonoBehaviour, PKButton.IPKButtonListener {
	public delegate void SettingLayerDelegate();
	public interface ISettingLayerListener {
		void SettingLayer_Rename();
		void SettingLayer_ShowLeaderBoard();
        void SettingLayer_ChangeMusic();
    }

	public PKButton[] pkButtons;

	private ISettingLayerListener settingLayerListener;

	/// <summary>
	/// Only one listener is kept; each call replaces the previous one.
	/// </summary>
	public void addSettingLayerListener(ISettingLayerListener settingLayerListener) {
		this.settingLayerListener = settingLayerListener;
	}

    public static SettingLayer make()
    {
        GameObject settingLayerObject = Instantiate(Resources.Load<GameObject>("SettingLayer"));
        return settingLayerObject.GetComponent<SettingLayer>();
    }

    public void Show()
    {

        Actor actor = this.gameObject.GetComponent<Actor>();
        // Clearing the actions stops a Back slide that is in progress before moving to the origin
        // over 0.3 seconds.
        actor.ClearActions();
        actor.addAction(new ActionMoveTo(0, 0, 0.3f, Interpolation.sine));
    }
    // Use this for initialization
    void Start () 
	{
        for (int i = 0; i < pkButtons.Length; i++) {
			pkButtons[i].addPKButtonListener(this);
			pkButtons[i].buttonIndex = i;
		}


        // A toggle's state is shown by its x scale: 1 when enabled, -1 (mirrored) when disabled.
        // The y and z scale are kept.
        pkButtons[(int)settingItemButton.TB_Sound].gameObject.transform.localScale = new Vector3(SoundManager.SoundEnabled ? 1 : -1, pkButtons[(int)settingItemButton.TB_Sound].gameObject.transform.localScale.y, pkButtons[(int)settingItemButton.TB_Sound].gameObject.transform.localScale.z);
        pkButtons[(int)settingItemButton.TB_Music].gameObject.transform.localScale = new Vector3(SoundManager.MusicEnabled ? 1 : -1, pkButtons[(int)settingItemButton.TB_Music].gameObject.transform.localScale.y, pkButtons[(int)settingItemButton.TB_Music].gameObject.transform.localScale.z);
    }

    public void PKButton_Clicked(int buttonIndex)
    {
        switch (buttonIndex)
        {
            case (int)settingItemButton.TB_Rename:
                if (settingLayerListener != null)
                {
                    settingLayerListener.SettingLayer_Rename();
                }
                break;
            case (int)settingItemButton.TB_LeaderBoard:
                if (settingLayerListener != null)
                {
                    settingLayerListener.SettingLayer_ShowLeaderBoard();
                }
                break;
            case (int)settingItemButton.TB_AboutUs:
                // AboutUs.make is only called; nothing more is set up here.
                AboutUs.make();
                break;
            case (int)settingItemButton.TB_Brand:
                Application.OpenURL("https://play.google.com/store/apps/developer?id=DorveVia");
                break;
            case (int)settingItemButton.TB_Sound:
                // The sound toggle does not notify the listener, because nothing here depends on
                // it.
                SoundManager.SoundEnabled = !SoundManager.SoundEnabled;
                pkButtons[(int)settingItemButton.TB_Sound].gameObject.transform.localScale = new Vector3(SoundManager.SoundEnabled ? 1 : -1, pkButtons[(int)settingItemButton.TB_Sound].gameObject.transform.localScale.y, pkButtons[(int)settingItemButton.TB_Sound].gameObject.transform.localScale.z);
                break;
            case (int)settingItemButton.TB_Music:
                SoundManager.MusicEnabled = !SoundManager.MusicEnabled;
                pkButtons[(int)settingItemButton.TB_Music].gameObject.transform.localScale = new Vector3(SoundManager.MusicEnabled ? 1 : -1, pkButtons[(int)settingItemButton.TB_Music].gameObject.transform.localScale.y, pkButtons[(int)settingItemButton.TB_Music].gameObject.transform.localScale.z);
                // The music toggle notifies the listener so the menu can play or pause its
                // BgMusic.
                if (settingLayerListener != null)
                {
                    settingLayerListener.SettingLayer_ChangeMusic();
                }
                break;
            case (int)settingItemButton.TB_Back:
                // Back only slides the panel to x -7.2; it stays in the scene, and each later make
                // creates another instance.
                Actor actor = this.gameObject.GetComponent<Actor>();
                actor.ClearActions();
                actor.addAction(new ActionMoveTo(-7.2f, 0, 0.3f, Interpolation.sine));
                break;
        }
    }
}
