/*
 * Reads the typed text from Input.inputString each frame. A backspace removes the last character,
 * any other character is added to the end, and then the label is rebuilt. In Start the OK and
 * Cancel buttons get indexes 0 and 1 and report to this object. Index 0 is passed on as
 * BInputField_Ok with the text, and any other index as BInputField_Cancel. A listener must be
 * added before either button is clicked.
 */
using UnityEngine;

namespace EvmeTo;

// A text field typed through the keyboard, with OK and Cancel buttons.
public class BInputField : MonoBehaviour, PKButton.IPKButtonListener
{
    public interface IBInputFieldListener
    {
        void BInputField_Ok(string text);

        void BInputField_Cancel();
    }

    public LabelGui label;
    public PKButton okButton;
    public PKButton cancelButton;
    private IBInputFieldListener listener;
    private string text = string.Empty;

    public void addBInputFieldListener(IBInputFieldListener listener)
    {
        this.listener = listener;
    }

    void Start()
    {
        okButton.buttonIndex = 0;
        cancelButton.buttonIndex = 1;
        okButton.addPKButtonListener(this);
        cancelButton.addPKButtonListener(this);
    }

    void Update()
    {
        foreach (char c in Input.inputString)
        {
            if (c != '\b') text += c;
            else if (text.Length > 0) text = text.Substring(0, text.Length - 1);
        }
        label.setText(text);
        label.Build();
    }

    public void PKButton_Clicked(int buttonIndex)
    {
        if (buttonIndex == 0) listener.BInputField_Ok(text);
        else listener.BInputField_Cancel();
    }
}
