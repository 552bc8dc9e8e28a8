/*
 * Provides animation steps that Actor drives. Each act call receives the frame's elapsed time and
 * returns true once the step is finished. ActionTo and its move and scale forms capture the start
 * value on their first call and blend toward the target, optionally through an Interpolation
 * curve. Sequences, delays, repeats and callbacks combine these steps. restart resets a step's
 * progress so it can run again, and ActionRepeat depends on that.
 */
using UnityEngine;

namespace EvmeTo;

public delegate void Runnable();

// Easing curves: sine, swing in (s = 2), exponential (base 2, power 10) in and out.
public class Interpolation
{
    /// <summary>
    /// 2^(10(a-1)) is 1/1024 at a = 0. Subtracting MIN and multiplying by SCALE makes the curve
    /// exactly 0 at a = 0 and exactly 1 at a = 1.
    /// </summary>
    private const float MIN = 1f / 1024f, SCALE = 1f / (1f - MIN);
    public static readonly Interpolation sine = new Interpolation(a => (1 - Mathf.Cos(a * Mathf.PI)) / 2);
    /// <summary>
    /// The curve dips below zero before rising. At a = 0.5 it gives 0.25 * (-0.5) = -0.125, and at
    /// a = 1 it gives 1.
    /// </summary>
    public static readonly Interpolation swingIn = new Interpolation(a => a * a * (3 * a - 2));
    public static readonly Interpolation exp10In = new Interpolation(a => (Mathf.Pow(2, 10 * (a - 1)) - MIN) * SCALE);
    public static readonly Interpolation exp10Out = new Interpolation(a => 1 - (Mathf.Pow(2, -10 * a) - MIN) * SCALE);
    private readonly System.Func<float, float> f;

    private Interpolation(System.Func<float, float> f)
    {
        this.f = f;
    }

    public float apply(float a) => f(a);
}

// A step an Actor runs on its transform until act returns true; restart makes it run again.
public abstract class Action
{
    public abstract bool act(Transform t, float delta);

    public virtual void restart()
    {
    }
}

public class ActionSequence : Action
{
    private readonly Action[] actions;
    private int index;

    public ActionSequence(params Action[] actions)
    {
        this.actions = actions;
    }

    public override bool act(Transform t, float delta)
    {
        while (index < actions.Length)
        {
            // After a child finishes, delta is set to 0. The next child then starts in the same
            // frame without counting the time twice. So in AScore, Destroy runs in the frame the
            // move ends.
            if (!actions[index].act(t, delta)) return false;
            index++;
            delta = 0;
        }
        return true;
    }

    public override void restart()
    {
        index = 0;
        foreach (Action a in actions) a.restart();
    }
}

// Takes x and y from their value at the first step to the target over the duration, z kept.
public abstract class ActionTo : Action
{
    private readonly float x, y, duration;
    private readonly Interpolation interpolation;
    private float time;
    private bool started;
    private Vector3 start;

    protected ActionTo(float x, float y, float duration, Interpolation interpolation)
    {
        this.x = x;
        this.y = y;
        this.duration = duration;
        this.interpolation = interpolation;
    }

    protected abstract Vector3 get(Transform t);

    protected abstract void set(Transform t, Vector3 v);

    public override bool act(Transform t, float delta)
    {
        if (!started)
        {
            started = true;
            start = get(t);
        }
        time += delta;
        // Once the time reaches the duration, a is exactly 1 and the curve is skipped, so the step
        // lands on the target even if it overshoots. A duration of 0 finishes on the first call.
        bool done = time >= duration;
        float a = done ? 1 : time / duration;
        if (!done && interpolation != null) a = interpolation.apply(a);
        set(t, new Vector3(start.x + (x - start.x) * a, start.y + (y - start.y) * a, get(t).z));
        return done;
    }

    public override void restart()
    {
        time = 0;
        started = false;
    }
}

public class ActionMoveTo : ActionTo
{
    public ActionMoveTo(float x, float y, float duration, Interpolation interpolation = null) : base(x, y, duration, interpolation)
    {
    }

    protected override Vector3 get(Transform t) => t.position;

    protected override void set(Transform t, Vector3 v) => t.position = v;
}

public class ActionScaleTo : ActionTo
{
    public ActionScaleTo(float x, float y, float duration, Interpolation interpolation = null) : base(x, y, duration, interpolation)
    {
    }

    protected override Vector3 get(Transform t) => t.localScale;

    protected override void set(Transform t, Vector3 v) => t.localScale = v;
}

public class ActionDelay : Action
{
    private readonly float duration;
    private float time;

    public ActionDelay(float duration)
    {
        this.duration = duration;
    }

    /// <summary>
    /// Time that runs past the duration is not carried over to the next step.
    /// </summary>
    public override bool act(Transform t, float delta) => (time += delta) >= duration;

    public override void restart() => time = 0;
}

// Runs its action count times (-1: for ever).
public class ActionRepeat : Action
{
    private readonly int count;
    private readonly Action action;
    private int done;

    public ActionRepeat(int count, Action action)
    {
        this.count = count;
        this.action = action;
    }

    public override bool act(Transform t, float delta)
    {
        if (!action.act(t, delta)) return false;
        // done counts completed runs. After every run but the last, restart rewinds the inner
        // action. With a count of -1, done never equals count.
        if (++done == count) return true;
        action.restart();
        return false;
    }

    public override void restart()
    {
        done = 0;
        action.restart();
    }
}

public class ActionRunnable : Action
{
    private readonly Runnable runnable;

    public ActionRunnable(Runnable runnable)
    {
        this.runnable = runnable;
    }

    public override bool act(Transform t, float delta)
    {
        // This step has no restart override. Inside a repeat, the callback runs again on every
        // pass.
        runnable();
        return true;
    }
}
