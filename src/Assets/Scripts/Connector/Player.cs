/*
 * Moves the player on the map from taps and keeps its look and position in the save data. Update
 * reacts only on the frame a tap goes down. It advances an event that waits for a touch.
 * Otherwise, when no event runs and the menu is closed, it turns the tap into a tile and hands it
 * to MapObject's A* move.
 */
using UnityEngine;

/// <summary>
/// 主人公(プレイヤー)を制御するクラス
/// 同じGameObjectのMapObjectを使って移動する。メインカメラはこの子。
/// </summary>
public class Player : SingletonMonoBehaviour<Player> {

    //主人公のMapObject
    public MapObject mapObject;

    //姿ごとのSprite(添字：姿の番号)
    //左：奥
    public Sprite[] LBSprites;
    //左：手前
    public Sprite[] LUSprites;
    //右：奥
    public Sprite[] RBSprites;
    //右：手前
    public Sprite[] RUSprites;

    void Awake()
    {
        mapObject = GetComponent<MapObject>();
    }

    void Update()
    {
        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }

        //タッチ待ちのイベントを進める
        if (EventManager.Instance.touchState == EventManager.eTouchStatus.Idle)
        {
            // The touch state is cleared before the next node runs, so a node that waits for
            // another touch can set it again.
            EventManager.Instance.touchState = EventManager.eTouchStatus.None;
            EventManager.Instance.AdditionalRunEventNode();
        }
        //イベント中でもメニュー表示中でもなければ、タッチしたマスへ移動
        else if (EventManager.Instance.state == EventManager.eStatus.Idle && UtilManager.Instance.UiStatus == UtilManager.eUiStatus.Close)
        {
            Vector3 world = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Point2 tile = WorldToGrid(world.x, world.y);
            // The tile's layer value goes along; Layer2D gives -1 for a tap outside the map.
            mapObject.PreMoveUsingAStar(tile, MapManager.Instance.layer.Get(tile.x, tile.y));
        }
    }

    /// <summary>
    /// 画面上の座標からマスを求める(MapManager.ClcCoordinateX/Yの逆)
    /// x - y = wx / 1.72、x + y = -wy
    /// </summary>
    private Point2 WorldToGrid(float wx, float wy)
    {
        float diff = wx / 1.72f;
        float sum = -wy;
        // Example: tile (3, 1) is drawn at wx 3.44, wy -4, so diff is 2 and sum is 4, giving x 3
        // and y 1. Math.Round sends halves to the even number, so 2.5 becomes 2.
        int x = (int)System.Math.Round((sum + diff) / 2f);
        int y = (int)System.Math.Round((sum - diff) / 2f);
        return new Point2(x, y);
    }

    /// <summary>
    /// 主人公の姿を変える(向きはそのまま)
    /// </summary>
    public void ChangeImage(int shape)
    {
        // shape must be a valid index in all four arrays; otherwise an IndexOutOfRangeException
        // stops the method partway, after some sprites have already changed.
        mapObject.LBSprite = LBSprites[shape];
        mapObject.LUSprite = LUSprites[shape];
        mapObject.RBSprite = RBSprites[shape];
        mapObject.RUSprite = RUSprites[shape];

        //今の向きで描き直す
        mapObject.RotationObj2(mapObject.rotate);

        DataManager.LoadData.LastShape = shape;
    }

    /// <summary>
    /// 主人公の現在位置と向きをセーブデータに記録する
    /// </summary>
    public void UpdatePlayerPosition()
    {
        DataManager.LoadData.LastGridPositionX = mapObject.currentGridPosition.x;
        DataManager.LoadData.LastGridPositionY = mapObject.currentGridPosition.y;
        DataManager.LoadData.LastRotate = mapObject.rotate;
    }
}
