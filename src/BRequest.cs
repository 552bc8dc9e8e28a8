/*
 * SendRequest puts the player id, name, score, game name and mode into a form. It then starts a
 * coroutine that posts the form to the address in the Server text asset. If the error is null or
 * empty, RequestSuccess gets the response body; otherwise RequestError gets the error text. Either
 * event is skipped when it has no handler.
 */
using System.Collections;
using UnityEngine;

// Posts a score to the leaderboard server and raises its answer or error.
public class BRequest : MonoBehaviour
{
    public delegate void RequestDelegate(string text);

    public event RequestDelegate RequestSuccess;
    public event RequestDelegate RequestError;

    public void SendRequest(string playerId, string playerName, int score, string gameName, string mode)
    {
        WWWForm form = new WWWForm();
        form.AddField("player_id", playerId);
        form.AddField("player_name", playerName);
        form.AddField("score", score);
        form.AddField("game_name", gameName);
        form.AddField("mode", mode);
        StartCoroutine(send(form));
    }

    private IEnumerator send(WWWForm form)
    {
        WWW www = new WWW(Resources.Load<TextAsset>("Server").text.Trim(), form);
        yield return www;
        if (string.IsNullOrEmpty(www.error)) RequestSuccess?.Invoke(www.text);
        else RequestError?.Invoke(www.error);
    }
}
