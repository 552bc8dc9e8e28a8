/*
 * Runs a 10×10 block-placement board. Shape matrices are read from an XML asset in Awake, and
 * Start creates a tray of pieces plus a grid of hidden Cell objects, where an active cell means a
 * filled square. Each Block reports touch, move, drop and removal back through
 * Block.IBlockListener. A drop fills cells, CheckEat marks full rows and columns, and EatCells
 * clears them and scores. Block_Removed then refills according to the static mode, and score, time
 * and game-over go to the single IBlockLayerListener.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Collections.Generic;

public class BlockLayer : MonoBehaviour, Block.IBlockListener
{
    //game mode
    public static int mode = 0;
    public const int MODE_CLASSIC = 1;
    public const int MODE_BOMB = 2;
    public const int MODE_TIME = 3;

    /// <summary>
    /// Each child of the XML's first node carries a Value attribute of comma-separated digit rows;
    /// entry n-1 is the shape of prefab "Blocks/Block" + n, so at least 21 entries are needed.
    /// </summary>
    public TextAsset blockAsset;
    /// <summary>
    /// One ghost piece, rebuilt from the dragged piece's matrix on touch-down and positioned while
    /// it moves.
    /// </summary>
    public Block shadow;

    public GameObject cellPrefab;

    /// <summary>
    /// Shapes in XML order, indexed by Block.TypeBlock - 1.
    /// </summary>
    private List<BData> bMatrixs;
    private List<Block> blocks;
    /// <summary>
    /// Indexed [i, j] with both in 0..9; GameObject.activeSelf is the occupancy flag used
    /// throughout.
    /// </summary>
    private Cell[,] cells;

    /// <summary>
    /// Pieces left from the last classic-mode spawn; reaching zero triggers the next tray.
    /// </summary>
    private int Count;

    //score
    private int m_score = 0;

    /// <summary>
    /// Square count of the piece last touched, used for the placement score when no line clears.
    /// </summary>
    private int currentCount = 0;

    //bomb effect
    private int bombStep = 0;

    /// <summary>
    /// Only one listener is kept; a later call replaces it.
    /// </summary>
    private IBlockLayerListener blockLayerListener;

    public void addBlockLayerListener(IBlockLayerListener blockLayerListener)
    {
        this.blockLayerListener = blockLayerListener;
    }

    void Awake()
    {
        // Done in Awake so bMatrixs exists before any piece can report a touch-down.
        ReadXml();
    }

    private void ReadXml()
    {
        bMatrixs = new List<BData>();
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(blockAsset.text);
        XmlNodeList list = doc.ChildNodes.Item(0).ChildNodes;
        int l = list.Count;
        for (int i = 0; i < l; i++)
        {
            XmlNode node = list.Item(i);
            string value = node.Attributes["Value"].Value;
            // Each shape is a 4×5 grid, so Value must hold at most four rows of at least five
            // digits each, or the indexing below throws; e.g. "01000,01000,01100,00000".
            string[] rows = value.Split(new char[] { ',' });
            int[,] matrix = new int[4, 5];
            for (int j = 0; j < rows.Length; j++)
            {
                string row = rows[j];

                for (int k = 0; k < 5; k++)
                {
                    // The character becomes a one-character string for int.Parse; a non-digit
                    // throws FormatException.
                    matrix[j, k] = int.Parse(row[k] + string.Empty);
                }
            }
            bMatrixs.Add(new BData(matrix));
        }
    }

	// Use this for initialization
	void Start () {
        
        blocks = new List<Block>();

        SpawnBlocks();

        //matrix
        InitCells();
    }

    public void SpawnBlocks()
    {
        Count = 3;
        // X offsets of the left, middle and right tray slots, added to each prefab's own position.
        float[] buffers = new float[] { -2.4f, 0f, 2.4f };
        for (int i = 0; i < 3; i++)
        {
            // Integer Random.Range excludes its maximum, giving prefab numbers 1 to 21.
            int index = Random.Range(1, 22);
            Block block = Instantiate(Resources.Load<GameObject>("Blocks/Block" + index)).GetComponent<Block>();
            Vector3 p = block.gameObject.transform.position;
            // The unshifted prefab position is stored, so ModeBomb_SpawnBlock can recompute any
            // slot from this base.
            block.SetInitPosition(p);

            block.gameObject.transform.position = new Vector3(p.x + buffers[i], p.y, p.z);
            //sprite
            string sprite = "BlockSprites";
            // The stored skin index picks one of five sprite folders; any other value keeps the
            // first.
            switch (Data.GetData("Skinentertainment010417"))
            {
                case 0:
                    sprite = "BlockSprites";
                    break;
                case 1:
                    sprite = "BlockSprites2";
                    break;
                case 2:
                    sprite = "BlockSprites3";
                    break;
                case 3:
                    sprite = "BlockSprites4";
                    break;
                case 4:
                    sprite = "BlockSprites5";
                    break;
            }
            // Random.Range(1, 9) picks block1 to block8.
            Sprite s = Resources.Load<Sprite>(sprite + "/block" + Random.Range(1, 9));
            block.bLo = i;
            block.TypeBlock = index;
            block.blockIndex = i;
            block.setDrawable(s);
            block.addBlockListener(this); //set listener

            blocks.Add(block);
        }
    }

    private void InitCells()
    {
        cells = new Cell[10, 10];

        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                GameObject c = Instantiate(cellPrefab);
                c.transform.parent = transform;
                // Cells are placed by Block.MatrixToPosition with a 0.1 z offset and start hidden,
                // meaning empty.
                c.transform.position = Block.MatrixToPosition(i, j) + new Vector3(0f, 0f, 0.1f);
                cells[i, j] = c.GetComponent<Cell>();
                c.SetActive(false);
            }
        }
    }

    public void Block_TouchDown(Block block)
    {
        // Kept for EatCells, which runs after the drop.
        currentCount = block.Count;
        shadow.InitShadow(bMatrixs[block.TypeBlock - 1].getMatrix());
    }

    public void Block_Move(Vector3 bPosition, bool isFull)
    {
        // The shadow follows only while the block reports isFull, keeping its own z.
        if (isFull)
        {
            shadow.gameObject.SetActive(true);
            shadow.transform.position = new Vector3(bPosition.x, bPosition.y, shadow.gameObject.transform.position.z);
        }
        else
        {
            shadow.gameObject.SetActive(false);
        }
    }

    public bool Block_CheckHasCell(int imatrix, int jmatrix)
    {
        // No bounds check, so callers must pass indices 0 to 9.
        if (cells[imatrix, jmatrix].gameObject.activeSelf)
        {
            return true;
        }
        return false;
    }

    public void Block_Up(Vector3 bPosition, bool isFull, List<BData> points, Sprite blockSprite)
    {
        // Hidden on every release, whether or not the piece lands.
        shadow.gameObject.SetActive(false);
        if (isFull)
        {
            //score
            m_score += points.Count;

            Vector3 middlePos = Vector3.zero;

            // Fills each target square with the piece's sprite and averages positions for the
            // popup; e.g. squares at x 0 and 1 give x 0.5.
            for (int k = 0; k < points.Count; k++)
            {
                BData p = points[k];
                cells[p.getI(), p.getJ()].gameObject.SetActive(true);
                cells[p.getI(), p.getJ()].setDrawable(blockSprite);
                middlePos += cells[p.getI(), p.getJ()].gameObject.transform.position;
            }
            middlePos /= points.Count;
            // The popup shows 10 per square, while the listener's points for this drop come from
            // EatCells.
            AScore.make("AScore").Show(points.Count * 10, middlePos);
            // EatCells runs even when no line is full, since that path awards the placement score
            // and sound.
            int eat = CheckEat();
            EatCells(eat);
        }
    }

    public void Block_Removed(Block block)
    {
        if (mode == MODE_CLASSIC)
        {
            Count--;
            blocks.Remove(block);
            // A fresh three-piece tray appears only after the last piece is used; both branches
            // check for a fit after 0.5 s.
            if (Count == 0)
            {
                SpawnBlocks();
                StartCoroutine(CheckAddBlockAfterSpawn(0.5f));
            }
            else
            {
                StartCoroutine(CheckAddBlockAfterSpawn(0.5f));
            }
        }
        else if (mode == MODE_BOMB)
        {
            // CheckBomb counts bombs down and, on a safe turn, also removes this piece and adds a
            // replacement.
            if (CheckBomb(block))
            {
                //lose
                LoseGameOver();

                // The listener is told first; the summary panel opens from the toast callback with
                // the listener's score.
                Toast.make().Show(Toast.Toast_Bomb, delegate()
                {
                    GameOver.make().Show(blockLayerListener.BlockLayer_GetScore());
                });
            }
            else
            {
                StartCoroutine(CheckAddBlockAfterSpawn(0.5f));
            }
        }
        else if (mode == MODE_TIME)
        {
            // Time mode uses the same slide-and-add refill without bombs.
            blocks.Remove(block);
            ModeBomb_SpawnBlock();
            StartCoroutine(CheckAddBlockAfterSpawn(0.5f));
        }
    }

    /// <summary>
    /// Counts each filled bomb square down once in row-major order and returns true at the first
    /// one to reach zero after blinking it. Squares later in the scan are not counted down on that
    /// losing turn. Otherwise it advances bombStep, removes the used piece and adds one.
    /// </summary>
    bool CheckBomb(Block block)
    {
        bool hasBomb = false;
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                if (cells[i, j].checkBombExplosive())
                {
                    hasBomb = true;
                    //bomb effect
                    cells[i, j].addBombEffect();
                    //lose
                    return true;
                }
            }
        }
        
        if (!hasBomb)
        {
            bombStep++;
            // E.g. the fifth safe drop arms a bomb; if no filled unarmed square exists, bombStep
            // stays at 5 or more and arming is retried every turn.
            if (bombStep >= 5)
            {
                CreateNewBomb();
            }
            blocks.Remove(block);
            ModeBomb_SpawnBlock();
        }
        return false;
    }

    /// <summary>
    /// Slides the remaining non-null pieces into slots from the left, then adds one piece in the
    /// right slot. E.g. after the middle piece is used, the right piece moves to the middle.
    /// </summary>
    void ModeBomb_SpawnBlock()
    {
        float[] buffers = new float[] { -2.4f, 0f, 2.4f };
        int index = 0;
        // index counts only live pieces so gaps close leftwards; it relies on at most three, the
        // size of buffers.
        for (int i = 0; i < blocks.Count; i++)
        {
            if (blocks[i] != null)
            {
                Vector3 initP = blocks[i].GetInitPosition();
                blocks[i].MoveToX(initP.x + buffers[index]);
                index++;
            }
        }
        int type = Random.Range(1, 22);
        Block block = Instantiate(Resources.Load<GameObject>("Blocks/Block" + type)).GetComponent<Block>();
        Vector3 p = block.gameObject.transform.position;
        block.SetInitPosition(p);

        // Starts 4 units right of the right slot, and the MoveToX at the end slides it into that
        // slot.
        block.gameObject.transform.position = new Vector3(p.x + buffers[2] + 4f, p.y, p.z);
        //sprite
        string sprite = "BlockSprites";
        switch (Data.GetData("Skinentertainment010417"))
        {
            case 0:
                sprite = "BlockSprites";
                break;
            case 1:
                sprite = "BlockSprites2";
                break;
            case 2:
                sprite = "BlockSprites3";
                break;
            case 3:
                sprite = "BlockSprites4";
                break;
            case 4:
                sprite = "BlockSprites5";
                break;
        }
        Sprite s = Resources.Load<Sprite>(sprite + "/block" + Random.Range(1, 9));
        block.TypeBlock = type;
        block.blockIndex = 2;
        block.setDrawable(s);
        block.addBlockListener(this); //set listener

        blocks.Add(block);

        block.MoveToX(p.x + buffers[2]);
    }

    /// <summary>
    /// Arms one random filled, unarmed square; bombStep resets only when such a square exists.
    /// </summary>
    void CreateNewBomb()
    {
        List<BData> bdatas = new List<BData>();
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                if (cells[i, j].gameObject.activeSelf && !cells[i, j].IsBomb)
                {
                    bdatas.Add(new BData(i, j));
                }
            }
        }
        if (bdatas.Count > 0)
        {
            bombStep = 0;
            BData d = bdatas[Random.Range(0, bdatas.Count)];
            cells[d.getI(), d.getJ()].setBomb();
        }
    }

    /// <summary>
    /// Waits delay seconds, then ends the game with the out-of-moves toast if no remaining piece
    /// fits.
    /// </summary>
    IEnumerator CheckAddBlockAfterSpawn(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (!CheckAddBlock())
        {
            LoseGameOver();

            Toast.make().Show(Toast.Toast_Out, delegate()
            {
                GameOver.make().Show(blockLayerListener.BlockLayer_GetScore());
            });
        }
    }

    /// <summary>
    /// Marks every square of a fully filled row (first index) or column (second index) with CanEat
    /// and returns the number of full lines. A crossing square is marked once but counted in both
    /// lines; one row plus one column returns 2 with 19 squares marked.
    /// </summary>
    int CheckEat()
    {
        int eat = 0;
        for (int i = 0; i < 10; i++)
        {
            bool f = true;
            for (int j = 0; j < 10; j++)
            {
                f &= cells[i, j].gameObject.activeSelf;
                // Stops scanning a line at its first empty square.
                if (!f) break;
            }
            if (f)
            {
                for (int j = 0; j < 10; j++)
                {
                    cells[i, j].CanEat = true;
                }
                eat++;
            }
        }

        int eat2 = 0;

        for (int i = 0; i < 10; i++)
        {
            bool f = true;
            for (int j = 0; j < 10; j++)
            {
                f &= cells[j, i].gameObject.activeSelf;
                if (!f) break;
            }
            if (f)
            {
                for (int j = 0; j < 10; j++)
                {
                    cells[j, i].CanEat = true;
                }
                eat2++;
            }
        }
        return eat + eat2;
    }

    /// <summary>
    /// Hides and resets each marked square through Cell.Eat, then scores. With no line it gives 10
    /// per square of the last touched piece; otherwise it gives 100 × eat² points and 5 × eat²
    /// seconds. E.g. two lines give 400 points and 20 seconds.
    /// </summary>
    void EatCells(int eat)
    {
        Vector3 middle = Vector3.zero;
        int c = 0;
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                if (cells[i, j].CanEat)
                {
                    cells[i, j].CanEat = false;
                    cells[i, j].gameObject.SetActive(false);
                    cells[i, j].Eat();

                    middle += cells[i, j].gameObject.transform.position;
                    c++;
                }
            }
        }
        middle /= c;

        //score
        int score1 = 0;

        if (eat == 0)
        {
            score1 = currentCount * 10;
            SoundManager.PlaySound("put1");
        }
        else
        {
            SoundManager.PlaySound("erase");
            score1 = 100 * eat * eat;
            AScore.make("BScore").Show(score1, middle);

            if (mode == MODE_TIME)
            {
                AScore.make("BScore").ShowTime(5 * eat * eat);
            }
        }

        if (blockLayerListener != null)
        {
            // Sent in every mode, with zero seconds when nothing cleared; GameScreen counts time
            // down only in time mode.
            blockLayerListener.BlockLayer_AddScoreAndTime(score1, 5 * eat * eat);
        }
    }

    /// <summary>
    /// Tries every empty square as an anchor for every remaining piece and stops at the first fit;
    /// an empty tray returns false.
    /// </summary>
    bool CheckAddBlock()
    {
        for (int k = 0; k < blocks.Count; k++)
        {
            if (blocks[k] != null)
            {
                for (int i = 0; i < 10; i++)
                {
                    for (int j = 0; j < 10; j++)
                    {
                        if (!cells[i, j].gameObject.activeSelf)
                        {
                            if (blocks[k].checkAddBlockIntoMatrix(i, j))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Plays the end sound, runs each remaining piece's effect and notifies the listener, which
    /// records a new best before the GameOver panel appears.
    /// </summary>
    public void LoseGameOver()
    {
        SoundManager.PlaySound("over");
        for (int i = 0; i < blocks.Count; i++)
        {
            if(blocks[i] != null)
                blocks[i].GameOverEffect();
        }

        if (blockLayerListener != null)
        {
            blockLayerListener.BlockLayer_GameOver();
        }
    }

    public interface IBlockLayerListener
    {
        void BlockLayer_AddScoreAndTime(int score, int time);

        void BlockLayer_GameOver();

        int BlockLayer_GetScore();
    }
}
