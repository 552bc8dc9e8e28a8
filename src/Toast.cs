/*
 * Spawns a popup from the "Toast" prefab, picks its sprite by name, slides it to the origin, holds
 * it, slides it off, then shows an interstitial, destroys itself and runs the caller's callback;
 * call make() before Show().
 */
using EvmeTo;
using System;
using UnityEngine;

/// <summary>
/// トーストのクラス
/// トースト（小型のポップアップウィンドウ）
/// </summary>
public class Toast : MonoBehaviour {
    /// <summary>
    /// These values are sprite names under Resources/Toasts, passed to Show.
    /// </summary>
    public const string Toast_Bomb =  "bomb";
    public const String Toast_Out = "out";
    public const String Toast_Time = "time";
    public delegate void ToastDelegate();

    public static Toast make() {
        GameObject gameObject = Instantiate(Resources.Load<GameObject> ("Toast"));

        return gameObject.GetComponent<Toast> ();
    }

    public void Show(String toastname, ToastDelegate toastDelegate){
        gameObject.GetComponent<SpriteRenderer> ().sprite = Resources.Load<Sprite> ("Toasts/"+toastname);
        Actor actor = gameObject.GetComponent<Actor> ();
        // Sequence timing is 0.5s in, 1.5s hold and 0.2s out, so the callback fires about 2.2
        // seconds after Show.
        actor.addAction (new ActionSequence (
            new ActionMoveTo (0, 0, 0.5f, Interpolation.exp10Out),
            new ActionDelay (1.5f),
            new ActionMoveTo (7.2f, 0, 0.2f, Interpolation.exp10In),
            new ActionRunnable ( () => {
                AdMobController.instansce.ShowInterstitial();
                // Unity defers Destroy to the end of the frame, so toastDelegate still runs here.
                Destroy (gameObject);
                toastDelegate();
            })));
    }
}
