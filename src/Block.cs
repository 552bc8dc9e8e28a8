/*
 * Handles dragging a piece over a 10x10 board. Mouse down records the grab offset, drag follows
 * the pointer and snaps to the nearest cell, and release either reports a fit and destroys the
 * piece or slides it back to its hand place. To check a fit, each active square is mapped to a
 * board cell, and the listener is asked whether that cell is taken. The listener must be set
 * before any mouse event, because every handler calls it.
 */
using System.Collections.Generic;
using UnityEngine;
using EvmeTo;

// A piece: its active children are its squares, square (r, c) at local (c, -r) * SIZE; dragged onto the board.
public class Block : MonoBehaviour
{
    public interface IBlockListener
    {
        void Block_TouchDown(Block block);

        void Block_Move(Vector3 position, bool isFull);

        bool Block_CheckHasCell(int i, int j);

        void Block_Up(Vector3 position, bool isFull, List<BData> points, Sprite sprite);

        void Block_Removed(Block block);
    }

    public const float SIZE = 0.64f;
    public int bLo, TypeBlock, blockIndex;
    private IBlockListener listener;
    private Vector3 initPosition, hand, offset;
    private bool hasHand, over;
    private Sprite sprite;
    private int i, j;

    public int Count => squares(0, 0).Count;

    /// <summary>
    /// Cell (0, 0) is at (-2.88, 3.2). Rows go down and columns go right in steps of SIZE, and snap
    /// is the inverse. For example, (2, 3) gives (-0.96, 1.92).
    /// </summary>
    public static Vector3 MatrixToPosition(int i, int j)
    {
        return new Vector3(-2.88f + SIZE * j, 3.2f - SIZE * i, 0);
    }

    void Start()
    {
        // The spawn position becomes the hand place unless MoveToX has already set one.
        if (!hasHand) hand = transform.position;
    }

    public void addBlockListener(IBlockListener listener)
    {
        this.listener = listener;
    }

    public void SetInitPosition(Vector3 position)
    {
        initPosition = position;
    }

    public Vector3 GetInitPosition() => initPosition;

    public void setDrawable(Sprite sprite)
    {
        this.sprite = sprite;
        for (int k = 0; k < transform.childCount; k++)
        {
            transform.GetChild(k).GetComponent<SpriteRenderer>().sprite = sprite;
        }
    }

    public void InitShadow(int[,] matrix)
    {
        for (int k = 0; k < 20; k++)
        {
            transform.GetChild(k).gameObject.SetActive(matrix[k / 5, k % 5] == 1);
        }
    }

    // Slides to x and makes it the hand place.
    public void MoveToX(float x)
    {
        hasHand = true;
        hand = new Vector3(x, transform.position.y, transform.position.z);
        GetComponent<Actor>().addAction(new ActionMoveTo(x, hand.y, 0.2f));
    }

    public void GameOverEffect()
    {
        over = true;
        GetComponent<Collider2D>().enabled = false;
        for (int k = 0; k < transform.childCount; k++)
        {
            transform.GetChild(k).GetComponent<SpriteRenderer>().color = Color.gray;
        }
    }

    // True when the piece fits with its first square (reading order) on cell (i, j).
    public bool checkAddBlockIntoMatrix(int i, int j)
    {
        // squares(0, 0)[0] is the first active child. Shifting by its offset puts that square on
        // (i, j). For example, if the first square is at (0, 1), checking (5, 5) tests squares(5,
        // 4).
        BData first = squares(0, 0)[0];
        return fits(squares(i - first.getI(), j - first.getJ()));
    }

    void OnMouseDown()
    {
        if (over) return;
        offset = transform.position - mouse();
        listener.Block_TouchDown(this);
    }

    void OnMouseDrag()
    {
        if (over) return;
        transform.position = mouse() + offset;
        snap();
        // Reports the snapped cell's position, and whether the piece fits there, on every drag
        // frame.
        listener.Block_Move(MatrixToPosition(i, j), fits(squares(i, j)));
    }

    void OnMouseUp()
    {
        if (over) return;
        snap();
        List<BData> points = squares(i, j);
        bool isFull = fits(points);
        listener.Block_Up(MatrixToPosition(i, j), isFull, points, sprite);
        if (isFull)
        {
            // Destroy takes effect only after the current frame, so Block_Removed still receives a
            // usable block.
            Destroy(gameObject);
            listener.Block_Removed(this);
        }
        else
        {
            GetComponent<Actor>().addAction(new ActionMoveTo(hand.x, hand.y, 0.2f));
        }
    }

    private static Vector3 mouse() => Camera.main.ScreenToWorldPoint(Input.mousePosition);

    // The board cell (i, j) nearest to the piece's position.
    private void snap()
    {
        // Rounding picks the nearest cell. For example, y = 1.92 gives (3.2 - 1.92) / 0.64 = 2, so
        // i = 2.
        i = Mathf.RoundToInt((3.2f - transform.position.y) / SIZE);
        j = Mathf.RoundToInt((transform.position.x + 2.88f) / SIZE);
    }

    // The board cells under the squares, in child order, when square (0, 0) is on cell (i, j).
    public List<BData> squares(int i, int j)
    {
        List<BData> points = new List<BData>();
        for (int k = 0; k < transform.childCount; k++)
        {
            Transform t = transform.GetChild(k);
            if (t.gameObject.activeSelf)
            {
                // Each local offset is converted back to whole cells, with the row from -y and the
                // column from x.
                points.Add(new BData(i + Mathf.RoundToInt(-t.localPosition.y / SIZE), j + Mathf.RoundToInt(t.localPosition.x / SIZE)));
            }
        }
        return points;
    }

    private bool fits(List<BData> points)
    {
        foreach (BData p in points)
        {
            // Casting to uint turns a negative value into a huge one, so a single comparison
            // rejects anything outside 0 to 9. For example, -1 becomes 4294967295.
            if ((uint)p.getI() > 9 || (uint)p.getJ() > 9 || listener.Block_CheckHasCell(p.getI(), p.getJ())) return false;
        }
        return true;
    }
}
