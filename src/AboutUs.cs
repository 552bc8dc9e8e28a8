/*
 * make instantiates the AboutUs prefab. In Start the panel registers itself with its close button,
 * and any click it then receives destroys the panel, whatever the index.
 */
using UnityEngine;
using EvmeTo;

// The about panel; its button closes it.
public class AboutUs : MonoBehaviour, PKButton.IPKButtonListener
{
    public PKButton closeButton;

    public static AboutUs make()
    {
        return Instantiate(Resources.Load<GameObject>("AboutUs")).GetComponent<AboutUs>();
    }

    void Start()
    {
        closeButton.addPKButtonListener(this);
    }

    public void PKButton_Clicked(int buttonIndex)
    {
        Destroy(gameObject);
    }
}
