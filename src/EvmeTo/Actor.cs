using System.Collections.Generic;
using UnityEngine;

namespace EvmeTo;

// Runs its actions side by side on its transform each frame, dropping each when done.
public class Actor : MonoBehaviour
{
    private readonly List<Action> actions = new List<Action>();

    public void addAction(Action action)
    {
        actions.Add(action);
    }

    public void ClearActions()
    {
        actions.Clear();
    }

    void Update()
    {
        foreach (Action a in actions.ToArray())
        {
            if (actions.Contains(a) && a.act(transform, Time.deltaTime))
            {
                actions.Remove(a);
            }
        }
    }
}
