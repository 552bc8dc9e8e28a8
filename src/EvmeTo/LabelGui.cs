using UnityEngine;

namespace EvmeTo;

// A text label: Build shows the text and colour set on it through the TextMesh on its object.
public class LabelGui : MonoBehaviour
{
    private string text;
    private Color? color;

    public void setText(string text)
    {
        this.text = text;
    }

    public void setColor(Color color)
    {
        this.color = color;
    }

    public void Build()
    {
        TextMesh mesh = GetComponent<TextMesh>();
        mesh.text = text;
        if (color.HasValue) mesh.color = color.Value;
    }
}
