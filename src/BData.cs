// A piece shape (4x5 matrix) or a board cell (i, j).
public class BData
{
    private readonly int[,] matrix;
    private readonly int i, j;

    public BData(int[,] matrix)
    {
        this.matrix = matrix;
    }

    public BData(int i, int j)
    {
        this.i = i;
        this.j = j;
    }

    public int[,] getMatrix() => matrix;

    public int getI() => i;

    public int getJ() => j;
}
