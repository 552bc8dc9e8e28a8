// The game played through the host's scenes from MainMenu as the program does, and the rules it rests on.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using EvmeTo;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on a fresh main menu; the engine, PlayerPrefs and the score server are shared
/// statics, so the tests must run one at a time, as the assembly attribute enforces.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Read from the Resources/Server text file; the same address is the listener prefix and the
    /// URL post() sends to, and Trim drops surrounding whitespace such as a final newline.
    /// </summary>
    static readonly string address = Resources.Load<TextAsset>("Server").text.Trim();
    /// <summary>
    /// Static so it outlives each test instance; its boards keep every post until restartServer
    /// replaces it.
    /// </summary>
    static ScoreServer server;

    static GameTests()
    {
        // Runs once per test run, before any test instance is created.
        server = ScoreServer.start(address);
    }

    public GameTests()
    {
        // Reset clears objects, routines and the log left by the previous test; DeleteAll empties
        // the in-memory prefs, which are never re-read from the file once loaded, so a
        // PlayerPrefs.json saved earlier does not leak in; InitState(1) makes random draws repeat
        // from test to test.
        Engine.reset();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(1);
        Host.setup();
        menu();
    }

    static void menu()
    {
        // LoadLevel only queues the scene, which is built at the end of the first frame; 0.1 s is
        // six frames at 1/60 s, so the remaining frames let the scene's behaviours Start and
        // Update.
        Application.LoadLevel("MainMenu");
        Engine.run(0.1f);
    }

    static void run(params string[] commands)
    {
        foreach (string c in commands)
        {
            Host.command(c);
        }
    }

    /// <summary>
    /// Engine.all keeps creation order and drops destroyed objects, so this gives the most recently
    /// built live instance of T, or null when there is none.
    /// </summary>
    static T find<T>() => Engine.objects().Select(g => g.GetComponent<T>()).LastOrDefault(c => c != null);
    static string text(Component c) => c.GetComponent<TextMesh>().text;
    static string sprite(GameObject g) => g.GetComponent<SpriteRenderer>().sprite.name;
    /// <summary>
    /// best writes PlayerPrefs under the same suffixed name that data passes to Data.GetData, so a
    /// value set with best is what the game reads.
    /// </summary>
    static int data(string key) => Data.GetData(key + "entertainment010417");
    static void best(string key, int score) => PlayerPrefs.SetInt(key + "entertainment010417", score);
    /// <summary>
    /// Exact match against every line logged since Engine.reset, so an earlier occurrence in the
    /// same test also counts.
    /// </summary>
    static bool said(string line) => Engine.printed.Contains(line);

    /// <summary>
    /// Parented cells in creation order; fill and place take the first 100 as the board, row by
    /// row, so index k is row k / 10, column k % 10.
    /// </summary>
    static List<Cell> cells() => Engine.objects().Where(g => g.transform.parent != null).Select(g => g.GetComponent<Cell>()).Where(c => c != null).ToList();

    /// <summary>
    /// Square offsets relative to origin (0, 0) as (row, column); place lines up the first entry
    /// with a free cell.
    /// </summary>
    static List<(int r, int c)> shape(Block b) => b.squares(0, 0).Select(p => (p.getI(), p.getJ())).ToList();

    static void fill(System.Func<int, int, bool> filled)
    {
        List<Cell> c = cells();
        for (int k = 0; k < 100; k++)
        {
            // Every one of the 100 cells is set, so cells not chosen are emptied; an active cell
            // counts as filled.
            c[k].gameObject.SetActive(filled(k / 10, k % 10));
        }
    }

    /// <summary>
    /// Fills row 9 (and with crossing, the column under the piece's bottom-left square) but for the
    /// cells that piece 0 covers with its bottom row on row 9, then drops it there.
    /// </summary>
    static void clear(bool crossing)
    {
        List<(int r, int c)> s = shape(Host.hand()[0]);
        // For offsets (0, 1), (1, 0), (1, 1): bottom is 1, column is 0 and top is 8, so a drop at
        // row 8, column 0 puts the piece's bottom row on row 9.
        int bottom = s.Max(q => q.r), column = s.Where(q => q.r == bottom).Min(q => q.c), top = 9 - bottom;
        // Cells the dropped piece will cover stay empty, so the drop fits and completes row 9 and,
        // with crossing, that column too.
        fill((i, j) => (i == 9 || crossing && j == column) && !s.Contains((i - top, j)));
        run($"drag 0 {top} 0");
    }

    /// <summary>
    /// Drops piece SLOT at the first place it fits.
    /// </summary>
    static void place(int slot)
    {
        Block b = Host.hand()[slot];
        (int r, int c) first = shape(b)[0];
        // Scans row by row for the first empty cell where the piece fits with its first square
        // there; First throws if no cell does.
        int at = Enumerable.Range(0, 100).First(k => cells()[k].gameObject.activeSelf == false && b.checkAddBlockIntoMatrix(k / 10, k % 10));
        // The drag takes the piece's origin, so the first square's offset is subtracted: free cell
        // 9 with first offset (0, 1) gives "drag 0 0 8".
        run($"drag {slot} {at / 10 - first.r} {at % 10 - first.c}");
    }

    /// <summary>
    /// A checkerboard leaves no room for a piece of two squares; piece 0 fits at (0, 0).
    /// </summary>
    static void lose()
    {
        List<(int r, int c)> s = shape(Host.hand()[0]);
        // Side-by-side cells always differ in parity, so once the piece is dropped no empty cell
        // has an empty neighbour.
        fill((i, j) => (i + j) % 2 == 1 && !s.Contains((i, j)));
        // The three seconds let the game reach its game-over screen before the tests look for it.
        run("drag 0 0 0", "wait 3");
    }

    static void restartServer()
    {
        // A fresh instance starts with empty boards, so rankings hold no scores posted by earlier
        // tests.
        server.stop();
        server = ScoreServer.start(address);
    }

    static void post(string id, string name, int score)
    {
        Dictionary<string, string> form = new Dictionary<string, string> { ["player_id"] = id, ["player_name"] = name, ["score"] = score.ToString(), ["game_name"] = "BlockPuzzle", ["mode"] = "Classic" };
        // Blocks until the server answers; it throws if the request fails or the answer is not a
        // success.
        new HttpClient().PostAsync(address, new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
    }

    [Fact]
    public void MainMenuOpensWithDefaultNameLocksMusicAndTheme()
    {
        MainMenu m = find<MainMenu>();
        Assert.Matches("^Player[0-9]{3,4}$", PlayerPrefs.GetString("Nameentertainment010417"));
        Assert.True(m.lockBomb.activeSelf && m.lockTime.activeSelf);
        Assert.True(said("music Sounds/menu plays") && said("ad: banner shown"));
        Assert.Equal("Backgrounds/night", sprite(m.bgObject));
    }

    [Fact]
    public void ModeLocksFollowTheSavedBests()
    {
        // With no saved bests, Bomb is locked and shows its notice; Button_Ok dismisses it.
        run("tap BT_Bomb");
        Assert.Equal("Notices/bomb", sprite(find<Notice>().noticeText));
        run("tap Button_Ok");
        // A Classic best of 8000 unlocks Bomb, while a Bomb best of 4999 still leaves Time locked;
        // the time test opens it with 5000.
        best("Classic", 8000);
        best("Bomb", 4999);
        // Reloading the menu makes it read the new bests.
        menu();
        run("tap BT_Time");
        Assert.Equal("Notices/time", sprite(find<Notice>().noticeText));
        run("tap BT_Bomb");
        Assert.Equal((int)GameMode.BOMB, BlockLayer.mode);
        Assert.NotNull(find<GameScreen>());
    }

    [Fact]
    public void ClassicPlacesPiecesClearsLinesAndRefillsTheHand()
    {
        run("tap BT_Classic");
        Assert.Equal(3, Host.hand().Count);
        // Placing piece 0 scores 10 per square, as the score label shows.
        int squares = Host.hand()[0].Count;
        place(0);
        Assert.Equal(squares, find<BlockLayer>().shadow.Count);
        Assert.Equal(string.Empty + squares * 10, text(find<GameScreen>().scoreLabel));
        Assert.True(said("sound Sounds/put1"));
        List<Block> rest = Host.hand();
        // After the third piece is used, the hand is refilled with three pieces, none of them the
        // two that were left.
        place(0);
        place(0);
        Assert.Equal(3, Host.hand().Count);
        Assert.Empty(Host.hand().Intersect(rest));
    }

    [Fact]
    public void APieceFitsByItsFirstSquareAndOneThatDoesNotFitGoesBack()
    {
        run("tap BT_Classic");
        // Built outside the hand and hooked to the board layer so its fit checks can be asked
        // directly.
        Block b = Object.Instantiate(Resources.Load<GameObject>("Blocks/Block14")).GetComponent<Block>();
        b.addBlockListener(find<BlockLayer>());
        Assert.Equal(new (int, int)[] { (0, 1), (1, 0), (1, 1) }, shape(b));
        // With the first square at (0, 0), the square with offset (1, 0) would land in column -1;
        // at (0, 9), the squares fall on (0, 9), (1, 8) and (1, 9).
        Assert.False(b.checkAddBlockIntoMatrix(0, 0));
        Assert.True(b.checkAddBlockIntoMatrix(0, 9));
        // Filling (1, 8) blocks that same spot.
        fill((i, j) => i == 1 && j == 8);
        Assert.False(b.checkAddBlockIntoMatrix(0, 9));
        Block first = Host.hand()[0];
        float x = first.transform.position.x;
        // With rows 0 to 7 full, a drop at origin (0, 0) cannot fit, so the piece returns to its
        // hand position (x compared to two decimals) and scores nothing.
        fill((i, j) => i < 8);
        run("drag 0 0 0");
        Assert.Equal(x, first.transform.position.x, 2);
        Assert.Equal("0", text(find<GameScreen>().scoreLabel));
    }

    [Theory]
    [InlineData(false, 100)]
    [InlineData(true, 400)]
    public void ALineScores100AndCrossingLinesCountTwice(bool crossing, int score)
    {
        run("tap BT_Classic");
        // One completed row scores 100; a row and a column make 200, counted twice for crossing,
        // which gives 400.
        clear(crossing);
        Assert.Equal(string.Empty + score, text(find<GameScreen>().scoreLabel));
        Assert.True(said("sound Sounds/erase"));
        // Cell 99, at row 9, column 9, lies on the cleared row, so it is empty again.
        Assert.False(cells()[99].gameObject.activeSelf);
    }

    [Fact]
    public void GameOverWhenNoPieceFitsSavesAndSendsTheBest()
    {
        // On a fresh server, this player's posted best is the only entry.
        restartServer();
        run("tap BT_Classic");
        // lose drops only the first piece and completes no line, so the score is its squares times
        // 10.
        int score = Host.hand()[0].Count * 10;
        lose();
        GameOver o = find<GameOver>();
        Assert.True(said("sound Sounds/over") && said("ad: interstitial shown"));
        Assert.Equal(string.Empty + score, text(o.scoreLabel));
        // No Classic best was saved yet, so this score is a new best.
        Assert.True(o.newbest.activeSelf);
        Assert.Equal(score, data("Classic"));
        run("tap Button_LeaderBoard", "wait 1");
        HiScorePlayer[] rows = find<LeaderBoard>().hiScorePlayers;
        // The player's own row and the top row both show #1; with a single entry, the second top
        // row stays hidden.
        Assert.Equal(new[] { "#1", "#1" }, new[] { text(rows[0].sttLabel), text(rows[1].sttLabel) });
        Assert.Equal(string.Empty + score, text(rows[0].scoreLabel));
        Assert.False(rows[2].gameObject.activeSelf);
        run("tap Button_Replay");
        Assert.Equal("0", text(find<GameScreen>().scoreLabel));
        // With a stored best of 9999, the next loss is not a new best.
        best("Classic", 9999);
        lose();
        Assert.False(find<GameOver>().newbest.activeSelf);
        run("tap Button_Home");
        Assert.NotNull(find<MainMenu>());
    }

    [Fact]
    public void BombsCountDownAndExplodeIntoGameOver()
    {
        best("Classic", 8000);
        menu();
        run("tap BT_Bomb");
        // After five placements, exactly one bomb cell exists, its counter (the text of child 1)
        // at 10.
        for (int turn = 0; turn < 5; turn++)
        {
            place(0);
        }
        Cell bomb = cells().Single(c => c.IsBomb);
        Assert.Equal("10", text(bomb.transform.GetChild(1)));
        // Eight direct ticks and the next placement take the counter from 10 to 1, so the
        // placement after that sets it off; the three-second wait lets game over appear.
        for (int tick = 0; tick < 8; tick++)
        {
            Assert.False(bomb.checkBombExplosive());
        }
        place(0);
        Assert.Equal("1", text(bomb.transform.GetChild(1)));
        place(0);
        run("wait 3");
        Assert.True(said("sound Sounds/boom") && said("sound Sounds/over"));
        Assert.NotNull(find<GameOver>());
    }

    [Fact]
    public void TimeModeCountsDownClearsAddTimeAndTimeOutEndsTheGame()
    {
        best("Classic", 8000);
        best("Bomb", 5000);
        menu();
        run("tap BT_Time");
        // The timer reads 59 after the start frames; clearing one row adds 4 seconds, giving 63.
        Assert.Equal("59", text(find<GameScreen>().timeLabel));
        clear(false);
        Assert.Equal("63", text(find<GameScreen>().timeLabel));
        // After 53 s, about 10 s remain and the timer music has started; 12 s more run the clock
        // out.
        run("wait 53");
        Assert.True(said("music Sounds/timer plays"));
        run("wait 12");
        Assert.Equal("0", text(find<GameScreen>().timeLabel));
        Assert.NotNull(find<GameOver>());
        // The 100 from the cleared row is saved as the Time best.
        Assert.Equal(100, data("Time"));
    }

    [Fact]
    public void PauseLayerResumesRenamesTogglesAndGoesHome()
    {
        run("tap BT_Classic", "tap BT_Pause");
        PauseLayer p = find<PauseLayer>();
        Assert.Equal(0.25f, p.transform.position.x, 2);
        run("tap BT_Sound", "tap BT_Like");
        // BT_Sound paused the game music and hid tickAudio; BT_Like switched the background to
        // day.
        Assert.True(said("music Sounds/game paused") && !p.tickAudio.activeSelf);
        Assert.Equal("Backgrounds/day", sprite(find<GameScreen>().bgObject));
        // BT_Share here opens the name prompt, and Button_Ok stores the typed name.
        run("tap BT_Share", "type Ann", "tap Button_Ok", "tap BT_Callender");
        Assert.Equal("Ann", PlayerPrefs.GetString("Nameentertainment010417"));
        Assert.True(find<LeaderBoard>().isShowing);
        run("tap Button_Back", "tap BT_Play");
        Assert.False(p.isShowing);
        run("tap BT_Pause", "tap BT_Replay");
        // p == null holds because the stub's == treats a destroyed object as null, and replay
        // destroyed the pause layer.
        Assert.True(p == null && said("ad: interstitial shown"));
        // BT_Back asks for confirmation, and Button_Ok returns to the menu.
        run("tap BT_Pause", "tap BT_Back", "tap Button_Ok");
        Assert.NotNull(find<MainMenu>());
    }

    [Fact]
    public void EscapeClosesTheTopmostOverlayThenPromptsThenLeavesAfterGameOver()
    {
        // Escape first closes the leaderboard opened over the pause layer.
        run("tap BT_Classic", "tap BT_Pause", "tap BT_Callender", "key escape");
        Assert.Null(find<LeaderBoard>());
        Assert.True(find<PauseLayer>().isShowing);
        run("key escape");
        Assert.False(find<PauseLayer>().isShowing);
        // With nothing open, escape asks before leaving.
        run("key escape");
        Notice n = find<GameScreen>().notice;
        Assert.Equal("Notices/exit", sprite(n.noticeText));
        // Classic has no timer, so 63 s pass without a game over.
        run("tap Button_Cancel", "wait 63");
        Assert.Null(find<GameOver>());
        // The first escape reopens the exit notice and the second closes it.
        run("key escape", "key escape");
        Assert.False(n.gameObject.activeSelf);
        lose();
        // After game over, a single escape goes straight to the menu.
        run("key escape");
        Assert.NotNull(find<MainMenu>());
    }

    [Fact]
    public void LeaderBoardRanksFromTheServerAndSavesAHigherBest()
    {
        restartServer();
        // The player's id is stored as "me" under this key, matching the id posted below.
        PlayerPrefs.SetString("comddsentertainmentgameblockpuzzlelight", "me");
        for (int k = 1; k <= 6; k++)
        {
            post("p" + k, "P" + k, 1000 * k);
        }
        // Bests from 6000 down to 1000 plus 3500 for "me" rank the player 4th; the top five are
        // 6000, 5000, 4000, 3500 and 3000.
        post("me", "Me", 3500);
        run("tap BT_Callender", "wait 1");
        Assert.True(said("ad: interstitial shown"));
        HiScorePlayer[] rows = find<LeaderBoard>().hiScorePlayers;
        // rows[0] is the player's own row and rows[1] to rows[5] the top five, so rows[4], fourth
        // place, is the player and is drawn red.
        Assert.Equal(new[] { "#4", "#1", "#5" }, new[] { rows[0], rows[1], rows[5] }.Select(r => text(r.sttLabel)));
        Assert.Equal(new[] { "3500", "6000", "3000" }, new[] { rows[0], rows[1], rows[5] }.Select(r => text(r.scoreLabel)));
        Assert.Equal(Color.red, rows[4].nameLabel.GetComponent<TextMesh>().color);
        // The server's 3500 beats the local Classic best, which was cleared, and is saved.
        Assert.Equal(3500, data("Classic"));
        run("tap Button_Bomb", "wait 1");
        // The Bomb board holds at most the player's own entry, so the second top row is hidden.
        Assert.False(rows[2].gameObject.activeSelf);
        run("tap Button_Back");
        Assert.Null(find<LeaderBoard>());
        server.stop();
        // With the server stopped, the request fails and the network notice shows; the server is
        // restarted before the assertion, so a failure here still leaves it running for later
        // tests.
        run("tap BT_Callender", "wait 1");
        server = ScoreServer.start(address);
        Assert.Equal("Notices/net", sprite(find<Notice>().noticeText));
    }

    [Fact]
    public void ThemeTogglesOnlyWithTheFirstSkin()
    {
        run("tap BT_State");
        Assert.Equal("Backgrounds/day", sprite(find<MainMenu>().bgObject));
        Assert.Equal(1, data("Light"));
        // With Skin set to 1, the toggle no longer changes Light.
        best("Skin", 1);
        run("tap BT_State");
        Assert.Equal(1, data("Light"));
    }

    [Fact]
    public void SkinScreenPicksTheSpritesForcesNightAndBringsTheBannerBack()
    {
        run("tap BT_State", "tap BT_Skin");
        Assert.True(said("ad: banner hidden"));
        // Picking Skin2 stores 2 and forces Light back to 0; closing the screen shows the banner
        // again as the last logged line.
        run("tap Skin2", "tap BT_Close");
        Assert.Equal(2, data("Skin"));
        Assert.Equal(0, data("Light"));
        Assert.Equal("ad: banner shown", Engine.printed.Last());
        run("tap BT_Classic");
        // With skin 2, hand pieces take their square sprites from BlockSprites3.
        Assert.StartsWith("BlockSprites3/", Host.hand()[0].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void SettingsPanelRenamesTogglesSoundAndMusicAndOpensItsPages()
    {
        run("tap BT_Setting");
        // The panel sits at x 0 when open and at -7.2 after TB_Back.
        Assert.Equal(0f, find<SettingLayer>().transform.position.x, 2);
        // "Bo\bob" types B, o, then a backspace that removes the o, then o and b, giving Bob.
        run("tap TB_Rename", "type Bo\bob", "tap Button_Ok", "tap TB_Music", "tap TB_Brand", "tap TB_AboutUs");
        Assert.Equal("Bob", PlayerPrefs.GetString("Nameentertainment010417"));
        Assert.True(said("music Sounds/menu paused") && said("open https://play.google.com/store/apps/developer?id=DorveVia"));
        // The about page is closed before the leaderboard opens; the player's own row carries the
        // new name.
        run("tap Button_Close", "tap TB_LeaderBoard", "wait 1");
        Assert.Null(find<AboutUs>());
        Assert.Equal("Bob", text(find<LeaderBoard>().hiScorePlayers[0].nameLabel));
        run("tap Button_Back", "tap TB_Sound", "tap TB_Back");
        Assert.Equal(-7.2f, find<SettingLayer>().transform.position.x, 2);
        run("tap BT_Classic");
        place(0);
        // TB_Sound turned effects off, so placing a piece logs no sound line.
        Assert.DoesNotContain(Engine.printed, l => l.StartsWith("sound "));
    }

    [Fact]
    public void MoreGamesShareAndQuit()
    {
        run("tap BT_More", "tap BT_Share", "tap BT_Back");
        Assert.Contains(Engine.printed, l => l.StartsWith("open https://itunes.apple.com/"));
        Assert.True(said("share: Go on! | https://play.google.com/store/apps/details?id=com.example.blockpuzzle.light"));
        // BT_Back on the menu quits, and Quit saves the prefs to PlayerPrefs.json in the working
        // directory.
        Assert.True(Engine.quitting && File.Exists("PlayerPrefs.json"));
    }
}
