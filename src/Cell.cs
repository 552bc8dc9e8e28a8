/*
 * Represents one board square that BlockLayer toggles as filled or empty, flags with CanEat for
 * clearing, and can arm as a bomb. An armed square shows child 1's LabelGui counter starting at
 * 10, counted down by each checkBombExplosive call while filled. Eat clears the bomb and animates
 * a temporary copy, and addBombEffect blinks child 0 before spawning an explosion.
 */
using UnityEngine;
using EvmeTo;

public class Cell : MonoBehaviour {

    public bool CanEat
    {
        get;
        set;
    }

    public bool IsBomb
    {
        get;
        set;
    }

    private LabelGui numberLabel;

    private int number;

    // Use this for initialization
    void Start()
    {
        // Child 1 must carry the counter label; setBomb fetches it again if Start has not yet run.
        numberLabel = transform.GetChild(1).gameObject.GetComponent<LabelGui>();
    }

    public void setDrawable(Sprite sprite)
    {
        gameObject.GetComponent<SpriteRenderer>().sprite = sprite;
    }

    public void Eat()
    {
        //bomb
        IsBomb = false;
        // Hides both bomb children so a later refill shows a plain square.
        transform.GetChild(0).gameObject.SetActive(false);
        transform.GetChild(1).gameObject.SetActive(false);
        number = 10;

        // The caller has already hidden this square, so a copy with the same sprite shrinks to
        // zero over 0.3 s and then destroys itself.
        GameObject cellObject = Instantiate(Resources.Load<GameObject>("Cell"));
        cellObject.transform.position = transform.position;
        cellObject.GetComponent<SpriteRenderer>().sprite = gameObject.GetComponent<SpriteRenderer>().sprite;

        Actor actor = cellObject.AddComponent<Actor>();
        actor.addAction(new ActionSequence(
            new ActionScaleTo(0f, 0f, 0.3f, Interpolation.swingIn),
            new ActionRunnable(delegate()
            {
                Destroy(cellObject);
            }
            )));
    }

    //bomb effect
    public void setBomb()
    {
        IsBomb = true;
        transform.GetChild(0).gameObject.SetActive(true);
        transform.GetChild(1).gameObject.SetActive(true);
        number = 10;
        if (numberLabel == null)
        {
            numberLabel = transform.GetChild(1).gameObject.GetComponent<LabelGui>();
        }
        numberLabel.setText(string.Empty + number);
        numberLabel.Build();
    }

    public bool checkBombExplosive()
    {
        if (gameObject.activeSelf && IsBomb)
        {
            number -= 1;
            numberLabel.setText(string.Empty + number);
            numberLabel.Build();
            // E.g. armed at 10, the tenth call while filled returns true; empty or unarmed squares
            // are never counted.
            return number == 0;
        }
        return false;
    }

    public void addBombEffect()
    {
        SoundManager.PlaySound("boom");
        // Toggles child 0's scale between 0 and 1 every 0.05 s, then hides the counter and spawns
        // BombEffect 0.3 nearer in z, removed after 0.5 s.
        transform.GetChild(0).gameObject.AddComponent<Actor>().addAction(
            new ActionSequence(
                new ActionScaleTo(0f, 0f, 0f),
                new ActionDelay(0.05f),
                new ActionScaleTo(1f, 1f, 0f),
                new ActionDelay(0.05f),
                new ActionScaleTo(0f, 0f, 0f),
                new ActionDelay(0.05f),
                new ActionScaleTo(1f, 1f, 0f),
                new ActionDelay(0.05f),
                new ActionScaleTo(0f, 0f, 0f),
                 new ActionDelay(0.05f),
                new ActionScaleTo(1f, 1f, 0f),
                new ActionDelay(0.05f),
                new ActionScaleTo(0f, 0f, 0f),
                new ActionRunnable(delegate()
                {
                    transform.GetChild(1).gameObject.SetActive(false);
                    GameObject effect = Instantiate(Resources.Load<GameObject>("BombEffect"));
                    effect.transform.position = transform.position + new Vector3(0f, 0f, -0.3f);

                    Destroy(effect, 0.5f);
                })
                ));
    }
}
