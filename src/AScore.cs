/*
 * make instantiates the named prefab and returns its AScore. Show first moves the label to a given
 * position and then writes the score. ShowTime writes "+seconds" wherever the label already is.
 * Both go through show, which builds the text and queues the rise and then Destroy on the Actor.
 */
using UnityEngine;
using EvmeTo;

// A score label that rises 1 unit over 0.6 s and goes.
public class AScore : MonoBehaviour
{
    public static AScore make(string prefabName)
    {
        return Instantiate(Resources.Load<GameObject>(prefabName)).GetComponent<AScore>();
    }

    public void Show(int score, Vector3 position)
    {
        transform.position = position;
        show(string.Empty + score);
    }

    public void ShowTime(int seconds)
    {
        show("+" + seconds);
    }

    private void show(string text)
    {
        LabelGui label = GetComponent<LabelGui>();
        label.setText(text);
        label.Build();
        Vector3 p = transform.position;
        // The rise starts from the current position, so Show has to set the position before
        // calling show.
        GetComponent<Actor>().addAction(new ActionSequence(
            new ActionMoveTo(p.x, p.y + 1, 0.6f),
            new ActionRunnable(() => Destroy(gameObject))));
    }
}
