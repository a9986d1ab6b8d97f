/*
 * Builds the current map from the save data's LastMapId. A TMX level file gives a grid of tile
 * values, database rows place objects into that grid and spawn their prefabs, and tile overlays
 * are drawn on top. In the grid, 1 marks walls and blockers, 101–999 mark entrances, and object
 * ids mark placed objects. The grid is read through LayerGetOnMapManager, changed through
 * LayerSetOnMapManager and searched by AStar in ObjMove. ExecuteLayerEvent turns a tile value into
 * an object event or a map move. ClcCoordinateX and ClcCoordinateY convert grid cells to world
 * positions, and Point2 supplies the depth value used for sorting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ゲーム上のマップを管理する。
/// </summary>
public class MapManager : SingletonMonoBehaviour<MapManager>
{
    public Text CurrentMapText;
    public Canvas canvas;
    public GameObject blackHex;
    public GameObject whiteHex;
    public GameObject blueHex;
    public GameObject yellowHex;

    // 入り口タイル
    public GameObject entranceHex;
    public GameObject selectHex;
    public GameObject selectHex2;
    public GameObject selectHex3;

    /// <summary>
    /// 現在のゲームマップ(2次元配列)です。
    /// </summary>
    public Layer2D layer;

    /// <summary>
    /// Maps each object id written into the grid to its spawned MapObject, so ExecuteLayerEvent can
    /// turn a tile value back into its object.
    /// </summary>
    public Dictionary<int, MapObject> objDic = new Dictionary<int, MapObject>();

    /// <summary>
    /// 指定されたマップを再スタートする。
    /// デバッグ用途で使用する。
    /// </summary>
    public void RestartMap(int mapId = 101)
    {
        // Set first because InitializeMapManager and LoadMapData read LastMapId to pick the level
        // file and the database rows.
        DataManager.LoadData.LastMapId = mapId;
        SingletonMonoBehaviour<EventManager>.Instance.InitializeEventManager();
        InitializeMapManager();
        SingletonMonoBehaviour<MapBox>.Instance.LoadMapImage(mapId);
    }

    public void InitializeMapManager()
    {
        // A fresh dictionary drops the previous map's objects before LoadMapData fills it again.
        objDic = new Dictionary<int, MapObject>();

        var loader = new TMXLoader();
        // For example, LastMapId 101 loads "Levels/101".
        loader.Load("Levels/" + DataManager.LoadData.LastMapId);
        layer = loader.GetLayer(0);

        CurrentMapText.text = layer.MapTitle;
        DataManager.LoadData.LastMapTitle = layer.MapTitle;

        // Must follow the layer load, because it writes object ids and blocker values into the
        // grid cells.
        LoadMapData();

        SingletonMonoBehaviour<DBManager>.Instance.UpdateDBEvent();

        // ビルドメニューと、進行不能なタイルを表示する。
        if (
            SingletonMonoBehaviour<UtilManager>.Instance.show_grid)
        {
            SetDebugTile();
        }
        else
        {
            SetEntranceTile();
        }
    }

    /// <summary>
    /// デバッグ用の進行不能地点を表示します。
    /// </summary>
    private void SetDebugTile()
    {
        var parent = new GameObject();
        parent.tag = "destroy";
        for (int y = 0; y < layer.Height; y++)
        {
            for (int x = 0; x < layer.Width; x++)
            {
                GameObject temp;
                // Colour by cell value: 1 gives black, 101–998 give white, and 0 gives a
                // checkerboard that is blue when x+y is odd and yellow otherwise. Any other value
                // gets an empty GameObject, so every cell still gets a child under the parent.
                var num = layer.Get(x, y);
                var _x = ClcCoordinateX(x, y);
                var _y = ClcCoordinateY(x, y);
                var vecposition = new Vector3(_x, _y, 1);
                // 壁


                if (num == 1)
                {
                    temp = Instantiate(blackHex, vecposition, Quaternion.identity);
                }
                else if (num > 100 && num < 999)
                {
                    temp = Instantiate(whiteHex, vecposition, Quaternion.identity);


                }
                else if (num == 0)
                {
                    if ((x % 2 == 0 && y % 2 == 1) || (x % 2 == 1 && y % 2 == 0))
                    {
                        temp = Instantiate(blueHex, vecposition, Quaternion.identity);

                    }
                    else
                    {
                        temp = Instantiate(yellowHex, vecposition, Quaternion.identity);



                    }
                }
                else
                {
                    temp = new GameObject();
                }
                temp.transform.SetParent(parent.transform);
            }
        }
    }

    /// <summary>
    /// マップの進行可能地点にタイルを表示します。
    /// </summary>
    private void SetEntranceTile()
    {
        var parent = new GameObject();
        parent.tag = "destroy";
        for (int y = 0; y < layer.Height; y++)
        {
            for (int x = 0; x < layer.Width; x++)
            {
                // Only values 101–999 get an entrance tile; walls, 0 and object ids above 999 show
                // nothing.
                var num = layer.Get(x, y);
                // 入口タイル
                if (num > 100 && num <= 999)
                {
                    var enterHex = CreateEntranceTile(x, y);
                    enterHex.transform.SetParent(parent.transform);
                }

            }
        }
    }

    /// <summary>
	/// 進行可能地点に表示するタイルを生成する。
	/// </summary>
	/// <returns>生成したタイルのオブジェクト pos.</returns>
	/// <param name="ix">Ix.</param>
	/// <param name="iy">Y.</param>
	public GameObject CreateEntranceTile(int ix, int iy)
    {
        float _posx = ClcCoordinateX(ix, iy);
        float _posY = ClcCoordinateY(ix, iy);
        // z is fixed at 1 for tiles, while map objects take their z from CalcZ.
        Vector3 position = new Vector3(_posx, _posY, 1);
        return Instantiate(entranceHex, position, Quaternion.identity);
    }

    /// <summary>
    /// ゲームマップ(2次元配列)から任意の座標の値を取得する。
    /// </summary>
    /// <param name="kPoint">座標(2次元)</param>
    public int LayerGetOnMapManager(Point2 kPoint)
    {
        return layer.Get(kPoint.x, kPoint.y);
    }

    /// <summary>
    /// ゲームマップ(2次元配列)の座標を変更する。
    /// このメソッドを使用する場合、同じ座標を操作しないこと。
    /// </summary>
    public void LayerSetOnMapManager(Point2 kPoint, int tileId, float waitTime = 0)
    {
        // A waitTime of 0 writes at once; otherwise the write is deferred. A deferred write lands
        // after any later write to the same cell, which is why one cell must not be changed twice
        // this way.
        if (waitTime == 0)
        {
            layer.Set(kPoint.x, kPoint.y, tileId);
        }
        else
        {
            StartCoroutine(LayerSetOnMapManagerCoroutine(kPoint, tileId, waitTime));
        }
    }

    private IEnumerator LayerSetOnMapManagerCoroutine(Point2 kPoint, int tileId, float waitTime = 0)
    {
        yield return new WaitForSeconds(waitTime);
        layer.Set(kPoint.x, kPoint.y, tileId);
    }

    /// <summary>
    /// プレイヤーの移動を終了したときに実行する関数
    /// </summary>
    public void ExecuteLayerEvent(int tileId)
    {
        // Values above 10000 lose their last digit before lookup, so 12345 becomes 1234.
        if (tileId > 10000)
        {
            tileId = tileId / 10;
        }
        // オブジェクトの場合
        if (objDic.ContainsKey(tileId))
        {
            // Object ids are checked before the map-move ranges, so an object whose id falls in
            // 101–999 runs its object event instead of a map move.
            objDic[tileId].PreEvent();
            SingletonMonoBehaviour<EventManager>.Instance.ExecuteNewEventNode(tileId);
            SingletonMonoBehaviour<EventManager>.Instance.SetExitEventCallback(() =>
            {
                // Checked again because the entry may be gone by the time the event node exits.
                if (objDic.ContainsKey(tileId))
                {
                    objDic[tileId].CallbackEvent();
                }
            });
        }
        // マップ遷移の場合
        else if (tileId > 100 && tileId < 900)
        {
            // 101–899 are ordinary map moves and 900–999 special ones; any other value, such as
            // 1234 with no object, does nothing.
            SingletonMonoBehaviour<EventManager>.Instance.MapMove(tileId);
        }
        // マップ遷移の場合2
        else if (tileId >= 900 && tileId < 1000)
        {
            SingletonMonoBehaviour<EventManager>.Instance.MapMoveSpecial(tileId);
        }
    }
    /// <summary>
    /// オブジェクトの移動経路を求める。
    /// </summary>
    /// <returns>The move.</returns>
    /// <param name="sPoint">S point.</param>
    /// <param name="gPoint">G point.</param>
    public List<Point2> ObjMove(Point2 sPoint, Point2 gPoint, int selfId, int goalObjId, bool reverse)
    {
        // A new AStar runs on the live grid, so cells changed by LayerSetOnMapManager count in the
        // next search.
        return new AStar().StartAStar(layer, sPoint, gPoint, selfId, goalObjId, reverse);
    }

    public void LoadMapData()
    {
        SqliteDatabase sql = new SqliteDatabase(ConstUtil.Game.DB_NAME);
        // Each row joins a placed object on this map with its ObjName entry, which supplies
        // fileName and chrName.
        string query = string.Format("SELECT * FROM CurrentMapObj a LEFT OUTER JOIN ObjName b ON a.objNameId = b.objNameId WHERE mapId == {0};", DataManager.LoadData.LastMapId);
        DataTable result = sql.ExecuteQuery(query);

        foreach (DataRow row in result.Rows)
        {
            int objId = (int)row["objId"];
            int posX = (int)row["posX"];
            int posY = (int)row["posY"];
            // ネームオブジェクト
            if ((int)row["objType"] == (int)MapObject.OBJECT_TYPE.NAME_OBJ)
            {
                // The cell takes the object id, which objDic and ExecuteLayerEvent rely on. The
                // prefab sits 1.3 units above its tile with z from CalcZ. A repeated objId makes
                // objDic.Add throw.
                layer.Set(posX, posY, objId);
                float _posx = ClcCoordinateX(posX, posY);
                float _posY = ClcCoordinateY(posX, posY) + 1.3f;
                Vector3 position = new Vector3(_posx, _posY, Point2.CalcZ(posX, posY));
                GameObject obj = Resources.Load("Prefabs/" + ((string)row["fileName"])) as GameObject;
                GameObject temp = Instantiate(obj, position, Quaternion.identity);
                // Name objects pass true and take aiType, moveX and moveY from the row; mob
                // objects pass false and -1 for those three.
                temp.GetComponent<MapObject>().InitializeObj(objId, new Point2(posX, posY), true, (string)row["chrName"], (int)row["objType"], (int)row["objNameId"], (int)row["delSection"], (int)row["rotate"], (int)row["aiType"], (int)row["moveX"], (int)row["moveY"]);
                objDic.Add(objId, temp.GetComponent<MapObject>());
            }
            // モブオブジェクト
            else if ((int)row["objType"] == (int)MapObject.OBJECT_TYPE.MOB_OBJ)
            {
                layer.Set(posX, posY, objId);
                float _posx = ClcCoordinateX(posX, posY);
                float _posY = ClcCoordinateY(posX, posY) + 1.3f;
                Vector3 position = new Vector3(_posx, _posY, Point2.CalcZ(posX, posY));
                GameObject obj = Resources.Load("Prefabs/" + ((string)row["fileName"])) as GameObject;
                GameObject temp = Instantiate(obj, position, Quaternion.identity);

                temp.GetComponent<MapObject>().InitializeObj(objId, new Point2(posX, posY), false, (string)row["chrName"], (int)row["objType"], (int)row["objNameId"], (int)row["delSection"], (int)row["rotate"], -1, -1, -1);
                objDic.Add(objId, temp.GetComponent<MapObject>());
            }
            // ブロッカーオブジェクト
            else if ((int)row["objType"] == (int)MapObject.OBJECT_TYPE.BLOCKER_OBJ)
            {
                // Blockers only write 1, the wall value, and spawn nothing.
                layer.Set(posX, posY, 1);
            }

            // あたり判定が伴わないオブジェクト
            else if ((int)row["objType"] == (int)MapObject.OBJECT_TYPE.NO_COLLISION_OBJ)
            {
                // Spawned at the origin from a separate Resources folder and never written into
                // the grid, so these neither block cells nor trigger events.
                GameObject obj = Resources.Load("Pregabs_bed/" + ((string)row["fileName"])) as GameObject;
                GameObject temp = Instantiate(obj, Vector3.zero, Quaternion.identity);
                temp.GetComponent<MapObject>().InitializeObj(objId, new Point2(posX, posY), false, (string)row["chrName"], (int)row["objType"], (int)row["objNameId"], (int)row["delSection"], (int)row["rotate"], -1, -1, -1);
                objDic.Add(objId, temp.GetComponent<MapObject>());
            }
        }
    }
    public float ClcCoordinateX(int posX, int posY)
    {
        // Isometric projection: X = 1.72·(x − y) and Y = −(x + y), so cell (2,1) maps to (1.72,
        // −3).
        return -posY * 1.72f + posX * 1.72f;
    }

    public float ClcCoordinateY(int posX, int posY)
    {
        return -posY * 1f - posX * 1f;
    }
}

/// <summary>
/// X,Y座標を保持する構造体。
/// </summary>
public struct Point2
{
    public int x;
    public int y;

    public Point2(int x = 0, int y = 0)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// 座標を設定します。
    /// </summary>
    public void Set(int x, int y)
    {
        // Point2 is a struct, so Set changes only the variable it is called on, not any copies.
        this.x = x;
        this.y = y;
    }

    ///<summary>
    ///座標をソートに使用するようにZ座標化する。
    ///</summary>
    public float GetZ()
    {
        // z = −(x+y)/100, the same formula as CalcZ, so (2,1) gives −0.03 and cells with a larger
        // x+y get a smaller z.
        return -(this.x + this.y) / (100f);
    }

    /// <summary>
    /// 座標X,YからZを計算する
    /// </summary>
    /// <returns>Z座標</returns>
    /// <param name="originX">X座標</param>
    /// <param name="originY">Y座標</param>
    public static float CalcZ(int originX, int originY)
    {
        return -(originX + originY) / (100f);
    }

}
