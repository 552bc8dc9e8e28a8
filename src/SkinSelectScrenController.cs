/*
 * A skin picker with one chose mark per skin. Start marks the saved skin. A pick moves the mark,
 * stores the index, and makes the main menu switch to the night background for any skin but 0.
 * Button 5 closes the screen and brings the banner back.
 */
using UnityEngine;
using EvmeTo;

public class SkinSelectScrenController : MonoBehaviour, PKButton.IPKButtonListener
{
    public PKButton[] pkButtons;
    public GameObject[] choseButtons;
    public MainMenu mainMenu;

    // Use this for initialization
    void Start ()
    {
        // The saved skin index is used directly as an index into choseButtons, so the array needs
        // an entry for every index that can be stored.
        choseButtons[Data.GetData("Skinentertainment010417")].SetActive(true);
        for (int i = 0; i < pkButtons.Length; i++) {
			pkButtons[i].addPKButtonListener(this);
			pkButtons[i].buttonIndex = i;
		}
    }

    public void PKButton_Clicked(int buttonIndex)
    {
        // Buttons 0 to 4 are skins and also index choseButtons; button 5 is the close button.
        if (buttonIndex != 5)
        {
            // All marks are cleared first so that only the new pick stays marked.
            resetChose();
            PlayerPrefs.SetInt("Skinentertainment010417", buttonIndex);
            choseButtons[buttonIndex].SetActive(true);
            if (buttonIndex != 0)
            {
                mainMenu.SetNightBG();
            }
            Data.Save();
        }
        else
        {
            this.gameObject.SetActive(false);
            AdMobController.instansce.ShowBanner();
        }
    }

    private void resetChose()
    {
        foreach (GameObject item in choseButtons)
        {
            item.SetActive(false);
        }
    }
}
