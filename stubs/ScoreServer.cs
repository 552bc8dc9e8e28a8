// Stand-in for the leaderboard server: an HttpListener on loopback keeping each player's best per game and mode.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public class ScoreServer
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, Dictionary<string, (int best, string name)>> boards = new Dictionary<string, Dictionary<string, (int best, string name)>>();

    public static ScoreServer start(string prefix)
    {
        ScoreServer server = new ScoreServer();
        server.listener.Prefixes.Add(prefix);
        server.listener.Start();
        new Thread(server.serve) { IsBackground = true }.Start();
        return server;
    }

    public void stop()
    {
        listener.Close();
    }

    private void serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext c = null;
            try
            {
                c = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(answer(HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd())));
                c.Response.ContentType = "application/json";
                c.Response.OutputStream.Write(body);
                c.Response.Close();
            }
            catch (Exception)
            {
                c?.Response.Abort();
            }
        }
    }

    private string answer(NameValueCollection f)
    {
        lock (boards)
        {
            string key = f["game_name"] + "\n" + f["mode"], id = f["player_id"];
            if (!boards.TryGetValue(key, out Dictionary<string, (int best, string name)> board))
            {
                boards[key] = board = new Dictionary<string, (int best, string name)>();
            }
            int best = int.Parse(f["score"]);
            if (board.TryGetValue(id, out (int best, string name) old))
            {
                best = Math.Max(best, old.best);
            }
            board[id] = (best, f["player_name"]);
            List<string> ranked = board.Keys.OrderByDescending(k => board[k].best).ToList();
            return JsonSerializer.Serialize(new
            {
                current_position = ranked.IndexOf(id) + 1,
                score = best,
                pre_player = ranked.Take(5).Select(k => new { score = board[k].best, player_name = board[k].name })
            });
        }
    }
}
