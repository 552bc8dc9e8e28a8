// The start: builds the scenes and prefabs in code, as the editor would, and plays through typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using UnityEngine;
using EvmeTo;

/// <summary>
/// Builds every prefab and both scenes as builder functions registered with Engine. It then plays
/// the game from console commands. Main calls setup before loading the first scene, so every name
/// is registered before a scene asks for it.
/// </summary>
public static class Host
{
    /// <summary>
    /// Every builder below goes through this helper. The position is local to the parent and z is
    /// always 0, so a child placed at (0, 0) sits on its parent's origin.
    /// </summary>
    static GameObject make(string name, GameObject parent, float x, float y)
    {
        GameObject g = new GameObject(name, parent);
        g.transform.localPosition = new Vector3(x, y, 0);
        return g;
    }

    /// <summary>
    /// A null path gives a null sprite without a load, so pic can create a renderer that shows
    /// nothing.
    /// </summary>
    static Sprite sprite(string path)
    {
        return path == null ? null : Resources.Load<Sprite>(path);
    }

    /// <summary>
    /// The result keeps the order of the paths. Callers index it by position, for example night at
    /// 0 and day at 1.
    /// </summary>
    static Sprite[] sprites(params string[] paths)
    {
        return Array.ConvertAll(paths, sprite);
    }

    static GameObject pic(string name, GameObject parent, float x, float y, string path)
    {
        GameObject g = make(name, parent, x, y);
        g.AddComponent<SpriteRenderer>().sprite = sprite(path);
        return g;
    }

    static GameObject hidden(GameObject g)
    {
        g.SetActive(false);
        return g;
    }

    /// <summary>
    /// A button needs a BoxCollider2D, because PKButton's mouse callbacks only fire on objects with
    /// a collider. live also checks for the collider before a tap is allowed.
    /// </summary>
    static PKButton button(string name, GameObject parent, float x, float y)
    {
        GameObject g = pic(name, parent, x, y, null);
        g.AddComponent<BoxCollider2D>();
        return g.AddComponent<PKButton>();
    }

    /// <summary>
    /// Lays the buttons out in one row starting at x = -2.7, in steps of 0.6, so index i matches
    /// name i. For example, the fourth name lands at x = -2.7 + 1.8 = -0.9.
    /// </summary>
    static PKButton[] buttons(string[] names, GameObject parent, float y)
    {
        PKButton[] b = new PKButton[names.Length];
        for (int i = 0; i < b.Length; i++)
        {
            b[i] = button(names[i], parent, -2.7f + 0.6f * i, y);
        }
        return b;
    }

    /// <summary>
    /// Enum.GetNames returns the names sorted by value. These enums count up from 0, so each array
    /// index equals the enum's value, and casts such as (int)MenuButton.BT_Bomb rely on this.
    /// </summary>
    static PKButton[] buttons(Type e, GameObject parent, float y)
    {
        return buttons(Enum.GetNames(e), parent, y);
    }

    /// <summary>
    /// The TextMesh must sit on the same object as LabelGui, because LabelGui.Build writes its text
    /// through GetComponent&lt;TextMesh&gt;.
    /// </summary>
    static LabelGui label(string name, GameObject parent, float x, float y, string text)
    {
        GameObject g = make(name, parent, x, y);
        g.AddComponent<TextMesh>().text = text;
        return g.AddComponent<LabelGui>();
    }

    static AudioSource audio(string name, GameObject parent, string clip)
    {
        AudioSource a = make(name, parent, 0, 0).AddComponent<AudioSource>();
        a.clip = Resources.Load<AudioClip>(clip);
        return a;
    }

    /// <summary>
    /// Each panel gets an Actor so actions can move it. Panels built at x = -7.2 lie outside the
    /// ±3.6 band that visible uses, so show and tap ignore them until they slide in.
    /// </summary>
    static GameObject panel(string name, float x)
    {
        GameObject g = pic(name, null, x, 0, "Panels/" + name);
        g.AddComponent<Actor>();
        return g;
    }

    /// <summary>
    /// The buttons come from noticeButton, so OK is index 0 at x = -2.7 and Cancel is index 1 at x
    /// = -2.1.
    /// </summary>
    static Notice notice()
    {
        GameObject g = panel("Notice", 0);
        Notice n = g.AddComponent<Notice>();
        n.noticeText = pic("NoticeText", g, 0, 1, null);
        n.pkButtons = buttons(typeof(noticeButton), g, -1);
        return n;
    }

    /// <summary>
    /// The field starts inactive. Its OK button sits at x = -1 and Cancel at x = 1, both below the
    /// text.
    /// </summary>
    static BInputField input()
    {
        GameObject g = pic("BInputField", null, 0, 0, "Panels/BInputField");
        BInputField f = g.AddComponent<BInputField>();
        f.label = label("InputText", g, 0, 1, "");
        f.okButton = button("Button_Ok", g, -1, 0);
        f.cancelButton = button("Button_Cancel", g, 1, 0);
        hidden(g);
        return f;
    }

    /// <summary>
    /// Reads shape as rows of five. Character k goes to row k / 5 and column k % 5, at local
    /// (column, -row) * SIZE, which is the layout Block.squares reads back. For example, k = 7
    /// gives row 1, column 2 and local position (1.28, -0.64). Only '1' makes a square, but every
    /// character still moves k forward.
    /// </summary>
    static void squares(GameObject g, string shape, string path, bool active)
    {
        for (int k = 0; k < shape.Length; k++)
        {
            if (shape[k] == '1')
            {
                pic("Square", g, k % 5 * Block.SIZE, -(k / 5) * Block.SIZE, path).SetActive(active);
            }
        }
    }

    public static void setup()
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(Resources.Load<TextAsset>("Blocks").text);
        // Each child element of the Blocks document becomes one piece prefab. Its Value attribute,
        // with the commas removed, is the shape string.
        XmlNodeList list = doc.DocumentElement.ChildNodes;
        for (int i = 0; i < list.Count; i++)
        {
            // Names count from 1, so the first element becomes Blocks/Block1.
            string name = "Block" + (i + 1);
            string shape = list.Item(i).Attributes["Value"].Value.Replace(",", "");
            // name and shape are declared inside the loop body. Each closure therefore keeps its
            // own piece's values, not those of the last iteration.
            Engine.addPrefab("Blocks/" + name, () =>
            {
                // Pieces are built near the bottom of the screen, at y = -4.6.
                GameObject g = make(name, null, 0, -4.6f);
                g.AddComponent<Block>();
                g.AddComponent<Actor>();
                g.AddComponent<BoxCollider2D>();
                squares(g, shape, null, true);
                return g;
            });
        }
        // The child order is a fixed rule: Bomb is child 0 and Number is child 1. show reads the
        // cells through GetChild(0) and GetChild(1).
        Engine.addPrefab("Cell", () =>
        {
            GameObject g = pic("Cell", null, 0, 0, null);
            g.AddComponent<Cell>();
            hidden(pic("Bomb", g, 0, 0, "Cells/bomb"));
            hidden(label("Number", g, 0, 0, "").gameObject);
            return g;
        });
        Engine.addPrefab("BombEffect", () => pic("BombEffect", null, 0, 0, "Effects/bomb"));
        // A foreach variable is a new variable on each pass, so each closure registers its own
        // name. The two prefabs differ only in that name.
        foreach (string s in new[] { "AScore", "BScore" })
        {
            Engine.addPrefab(s, () =>
            {
                GameObject g = label(s, null, 0, 0, "").gameObject;
                g.AddComponent<Actor>();
                g.AddComponent<AScore>();
                return g;
            });
        }
        Engine.addPrefab("Toast", () =>
        {
            GameObject g = panel("Toast", -7.2f);
            g.AddComponent<Toast>();
            return g;
        });
        Engine.addPrefab("Notice", () => notice().gameObject);
        Engine.addPrefab("AboutUs", () =>
        {
            GameObject g = panel("AboutUs", 0);
            g.AddComponent<AboutUs>().closeButton = button("Button_Close", g, 0, -2);
            return g;
        });
        Engine.addPrefab("SettingLayer", () =>
        {
            GameObject g = panel("SettingLayer", -7.2f);
            g.AddComponent<SettingLayer>().pkButtons = buttons(typeof(settingItemButton), g, 0);
            return g;
        });
        Engine.addPrefab("GameOver", () =>
        {
            GameObject g = panel("GameOver", -7.2f);
            GameOver o = g.AddComponent<GameOver>();
            // The button order sets the indexes: Replay is 0, LeaderBoard is 1 and Home is 2.
            o.pkButtons = buttons(new[] { "Button_Replay", "Button_LeaderBoard", "Button_Home" }, g, -2);
            o.scoreLabel = label("FinalScore", g, 0, 0.5f, "0");
            o.newbest = pic("NewBest", g, 0, 1.5f, "GameOver/newbest");
            o.newbest.AddComponent<Actor>();
            return g;
        });
        Engine.addPrefab("LeaderBoard", () =>
        {
            GameObject g = panel("LeaderBoard", -7.2f);
            g.AddComponent<BRequest>();
            LeaderBoard l = g.AddComponent<LeaderBoard>();
            l.pkButtons = buttons(typeof(modeButton), g, -3.5f);
            l.titleObjects = new GameObject[3];
            // The three _on sprites come first and the three plain ones follow in the same order.
            // So entry i + 3 is the plain form of entry i.
            l.titleSprites = sprites("LeaderBoard/classic_on", "LeaderBoard/bomb_on", "LeaderBoard/time_on",
                "LeaderBoard/classic", "LeaderBoard/bomb", "LeaderBoard/time");
            l.hiScorePlayers = new HiScorePlayer[6];
            for (int i = 0; i < 3; i++)
            {
                // The three titles sit at x = -1.5, 0 and 1.5.
                l.titleObjects[i] = pic("Title" + i, g, -1.5f + 1.5f * i, 3, null);
            }
            for (int i = 0; i < 6; i++)
            {
                // The six rows step down from y = 2 to y = 2 - 0.6 * 5 = -1. Each row starts
                // hidden.
                GameObject r = make("Row" + i, g, 0, 2 - 0.6f * i);
                HiScorePlayer h = l.hiScorePlayers[i] = r.AddComponent<HiScorePlayer>();
                h.sttLabel = label("Rank" + i, r, -2, 0, "");
                h.nameLabel = label("Name" + i, r, 0, 0, "");
                h.scoreLabel = label("Points" + i, r, 2, 0, "");
                hidden(r);
            }
            l.loading = hidden(pic("Loading", g, 0, 0, "LeaderBoard/loading"));
            return g;
        });
        Engine.addScene("MainMenu", () =>
        {
            // A new controller object is made every time this scene loads. AdMobController.Awake
            // keeps the first one and destroys any later copy.
            make("AdMobController", null, 0, 0).AddComponent<AdMobController>();
            GameObject g = make("MainMenu", null, 0, 0);
            MainMenu m = g.AddComponent<MainMenu>();
            m.bgObject = pic("Background", g, 0, 0, null);
            m.pkButtons = buttons(typeof(MenuButton), g, -1);
            // The lock sprites are made children of the Bomb and Time buttons, found by their enum
            // index.
            m.lockBomb = pic("LockBomb", m.pkButtons[(int)MenuButton.BT_Bomb].gameObject, 0, 0, "Menu/lock");
            m.lockTime = pic("LockTime", m.pkButtons[(int)MenuButton.BT_Time].gameObject, 0, 0, "Menu/lock");
            m.BgMusic = audio("BgMusic", g, "Sounds/menu");
            m.lightSprites = sprites("Backgrounds/night", "Backgrounds/day");
            m.stateSprites = sprites("Menu/night", "Menu/day");
            GameObject k = pic("SkinSelect", null, 0, 0, "Panels/SkinSelect");
            SkinSelectScrenController s = k.AddComponent<SkinSelectScrenController>();
            // Indexes 0 to 4 are the skins and index 5 is Close. choseButtons[i] is parented to
            // skin button i.
            s.pkButtons = buttons(new[] { "Skin0", "Skin1", "Skin2", "Skin3", "Skin4", "BT_Close" }, k, 0);
            s.choseButtons = new GameObject[5];
            for (int i = 0; i < 5; i++)
            {
                s.choseButtons[i] = hidden(pic("Chosen" + i, s.pkButtons[i].gameObject, 0, 0.3f, "Skins/chosen"));
            }
            s.mainMenu = m;
            m.skinSelectScren = hidden(k);
            m.bInputField = input();
        });
        Engine.addScene("GameScreen", () =>
        {
            GameObject g = make("GameScreen", null, 0, 0);
            GameScreen s = g.AddComponent<GameScreen>();
            s.bgObject = pic("Background", g, 0, 0, null);
            s.bgSprites = sprites("Backgrounds/night", "Backgrounds/day");
            s.settingButton = button("BT_Pause", g, 2.8f, 4.6f);
            s.bestLabel = label("Best", g, -2, 4.6f, "0");
            s.scoreLabel = label("Score", g, 0, 4.6f, "0");
            s.timeLabel = label("TimeLabel", pic("Time", g, 0, 4, "Game/clock"), 0.5f, 0, "60");
            s.BgMusic = audio("BgMusic", g, "Sounds/game");
            s.soundTimer = audio("SoundTimer", g, "Sounds/timer");
            // BlockLayer is created at the root, not under GameScreen. show finds the board cells
            // by checking whether their parent has a BlockLayer.
            GameObject b = make("BlockLayer", null, 0, 0);
            BlockLayer l = s.blockLayer = b.AddComponent<BlockLayer>();
            l.blockAsset = Resources.Load<TextAsset>("Blocks");
            l.cellPrefab = Resources.Load<GameObject>("Cell");
            GameObject h = make("Shadow", b, 0, 0);
            // new string('1', 20) puts a square at every spot of the 4x5 grid. All of them start
            // inactive, and InitShadow later switches on those in a piece's matrix.
            squares(h, new string('1', 20), "Blocks/shadow", false);
            // The shadow has a Block component but no Collider2D, so live rejects it and it never
            // appears in hand.
            l.shadow = hidden(h).AddComponent<Block>();
            // The pause layer waits at x = 8, outside the visible band.
            GameObject p = make("PauseLayer", null, 8, 0);
            p.AddComponent<Actor>();
            PauseLayer q = s.pauseLayer = p.AddComponent<PauseLayer>();
            q.bgObject = pic("PauseBg", p, 0, 0, null);
            q.pkButtons = buttons(typeof(pauseButton), p, -1);
            // The tick sprites are made children of the Sound and Like buttons, at 0.3 above each.
            q.tickAudio = pic("TickAudio", q.pkButtons[(int)pauseButton.BT_Sound].gameObject, 0, 0.3f, null);
            q.tickLight = pic("TickLight", q.pkButtons[(int)pauseButton.BT_Like].gameObject, 0, 0.3f, null);
            q.bgSprites = sprites("Pause/night", "Pause/day");
            q.tickSprites = sprites("Pause/tick_night", "Pause/tick_day");
            s.bInputField = input();
            s.notice = notice();
            hidden(s.notice.gameObject);
        });
    }

    static bool visible(GameObject g)
    {
        // Both conditions must hold. Objects parked at x = -7.2 or x = 8 fail the second test even
        // while they are active.
        return g.activeInHierarchy && Math.Abs(g.transform.position.x) < 3.6f;
    }

    static bool has<T>(Transform t)
    {
        // The null check lets callers pass t.parent for objects at the root.
        return t != null && t.GetComponent<T>() != null;
    }

    static bool live(GameObject g)
    {
        Collider2D c = g.GetComponent<Collider2D>();
        // A block grayed by GameOverEffect has its collider disabled, so it drops out here.
        return c != null && c.enabled && visible(g);
    }

    public static List<Block> hand()
    {
        List<Block> h = Engine.objects().FindAll(g => has<Block>(g.transform) && live(g)).ConvertAll(g => g.GetComponent<Block>());
        // The hand is sorted left to right by world x, so drag index 0 is always the leftmost live
        // piece.
        h.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
        return h;
    }

    static string show()
    {
        StringBuilder o = new StringBuilder();
        int n = 0;
        foreach (GameObject g in Engine.objects())
        {
            Transform t = g.transform;
            // Only cells directly under a BlockLayer count. An inactive cell prints " .". A cell
            // whose Bomb child is active prints its Number text, padded to two characters. Any
            // other cell prints " #". A newline follows every tenth cell.
            if (has<BlockLayer>(t.parent) && has<Cell>(t))
            {
                o.Append(!g.activeSelf ? " ." : t.GetChild(0).gameObject.activeSelf ? t.GetChild(1).GetComponent<TextMesh>().text.PadLeft(2) : " #");
                o.Append(++n % 10 == 0 ? "\n" : "");
            }
        }
        List<Block> h = hand();
        // Prints up to four text rows, one for each piece row r. Each piece appears as a
        // five-character strip, and strips are separated by two spaces. Example: a square at local
        // (1.28, -0.64) becomes i = 1, j = 2, so it marks character 2 of row 1.
        for (int r = 0; r < 4 && h.Count > 0; r++)
        {
            List<string> line = new List<string>();
            foreach (Block b in h)
            {
                char[] row = ".....".ToCharArray();
                foreach (BData p in b.squares(0, 0))
                {
                    if (p.getI() == r)
                    {
                        row[p.getJ()] = '#';
                    }
                }
                line.Add(new string(row));
            }
            o.Append(string.Join("  ", line)).Append('\n');
        }
        foreach (GameObject g in Engine.objects())
        {
            Transform t = g.transform;
            // Lists every other visible object, skipping cells, their children and the squares of
            // pieces.
            if (!visible(g) || has<Cell>(t) || has<Cell>(t.parent) || has<Block>(t.parent))
            {
                continue;
            }
            TextMesh m = g.GetComponent<TextMesh>();
            SpriteRenderer s = g.GetComponent<SpriteRenderer>();
            // The line adds the TextMesh text in quotes, the sprite's name, and "(off)" when the x
            // scale is negative.
            string e = (m != null ? " \"" + m.text + "\"" : "") + (s != null && s.sprite != null ? " " + s.sprite.name : "")
                + (t.localScale.x < 0 ? " (off)" : "");
            bool button = has<PKButton>(t);
            // Buttons are always listed, shown in brackets. Other objects are listed only when
            // they have text, a sprite or the off mark.
            if (button || e != "")
            {
                o.Append(button ? "[" + g.name + "]" : g.name).Append(e).Append('\n');
            }
        }
        return o.ToString().TrimEnd('\n');
    }

    public static string command(string line)
    {
        // Splits the line on spaces, with repeated spaces ignored. The first word is the command
        // and the second is its argument.
        string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string c = a.Length > 0 ? a[0] : "", arg = a.Length > 1 ? a[1] : "", r = "";
        int s, i, j;
        float f;
        KeyCode k;
        GameObject t;
        List<Block> h;
        // Main already stops on quit before calling this method, so here quit just returns an
        // empty result.
        if (c == "quit")
        {
            return r;
        }
        if (c == "show")
        {
            r = show();
        }
        else if (c == "tap" && (t = Engine.objects().FindLast(g => g.name == arg && live(g))) != null)
        {
            Engine.click(t);
        }
        else if (c == "drag" && a.Length == 4 && int.TryParse(a[1], out s) && int.TryParse(a[2], out i) && int.TryParse(a[3], out j)
            && s >= 0 && s < (h = hand()).Count)
        {
            Engine.drag(h[s].gameObject, Block.MatrixToPosition(i, j));
        }
        else if (c == "key" && Enum.TryParse(arg, true, out k))
        {
            Engine.pressKey(k);
        }
        else if (c == "type" && a.Length > 1)
        {
            // After TrimStart, the line begins with "type" and at least one space. Substring(5)
            // drops those five characters, and any further spaces are kept in the typed text.
            Engine.type(line.TrimStart().Substring(5));
        }
        else if (c == "wait" && float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
        {
            Engine.run(f);
        }
        else
        {
            // An unknown command, a wrong argument count or an argument that will not parse all
            // end here, and nothing is run.
            return "cannot: " + line.Trim();
        }
        // Every accepted command is followed by Engine.run(1). A later show therefore reflects the
        // engine after it has run.
        Engine.run(1);
        return r;
    }

    public static void Main()
    {
        setup();
        // The score server is started with the same trimmed Server text that BRequest posts its
        // forms to.
        ScoreServer.start(Resources.Load<TextAsset>("Server").text.Trim());
        Application.LoadLevel("MainMenu");
        Engine.run(1);
        // The loop stops when the engine is quitting, when input ends (ReadLine returns null) or
        // when the user types quit. Empty results are not printed.
        while (!Engine.quitting)
        {
            Console.Write("> ");
            string line = Console.ReadLine();
            if (line == null || line.Trim() == "quit")
            {
                break;
            }
            string r = command(line);
            if (r != "")
            {
                Console.WriteLine(r);
            }
        }
    }
}
