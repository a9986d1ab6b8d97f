/// <summary>
/// ゲームマップの2次元配列(レイヤー1枚分)。
/// 値 0：床、1：壁、101〜999：入口、1000：プレイヤー、その他：オブジェクトID
/// </summary>
public class Layer2D
{
    /// <summary>
    /// 横のマス数
    /// </summary>
    public int Width { get; private set; }

    /// <summary>
    /// 縦のマス数
    /// </summary>
    public int Height { get; private set; }

    /// <summary>
    /// マップのタイトル(TMXのMapTitleプロパティ)
    /// </summary>
    public string MapTitle;

    // 値は行(y)ごとに並べる
    private int[] values;

    public Layer2D(int width, int height)
    {
        Width = width;
        Height = height;
        values = new int[width * height];
    }

    /// <summary>
    /// 座標がマップの中か
    /// </summary>
    public bool IsInside(int x, int y)
    {
        return x >= 0 && x < Width && y >= 0 && y < Height;
    }

    /// <summary>
    /// 座標の値を取得する。マップの外は-1。
    /// </summary>
    public int Get(int x, int y)
    {
        if (!IsInside(x, y))
        {
            return -1;
        }
        return values[y * Width + x];
    }

    /// <summary>
    /// 座標に値を設定する。マップの外は無視する。
    /// </summary>
    public void Set(int x, int y, int v)
    {
        if (!IsInside(x, y))
        {
            return;
        }
        values[y * Width + x] = v;
    }
}
