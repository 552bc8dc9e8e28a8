/*
 * OnMouseUpAsButton fires only when the press and the release land on the same collider. The click
 * then passes buttonIndex to the single registered listener, and a later registration replaces the
 * earlier one.
 */
using UnityEngine;

namespace EvmeTo;

// A clickable object that tells its listener its buttonIndex.
public class PKButton : MonoBehaviour
{
    public interface IPKButtonListener
    {
        void PKButton_Clicked(int buttonIndex);
    }

    public int buttonIndex;
    private IPKButtonListener listener;

    public void addPKButtonListener(IPKButtonListener listener)
    {
        this.listener = listener;
    }

    void OnMouseUpAsButton()
    {
        if (listener != null) listener.PKButton_Clicked(buttonIndex);
    }
}
