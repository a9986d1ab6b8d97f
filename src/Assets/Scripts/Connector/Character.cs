/*
 * Makes a map object walk back and forth between two tiles: the one it stood on when InitializeObj
 * ran and the (moveX, moveY) it was given. InitializeObj starts one coroutine. That coroutine
 * waits pause seconds, then waits until the object may move, is idle and no event runs. It walks
 * there by A* and waits for the walk to end, and it flips its goal only once the object has
 * reached it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// マップ上を行き来するキャラクター
/// 同じGameObjectのMapObjectを使って移動する。
/// </summary>
public class Character : MonoBehaviour {

    //歩き終えてから次に歩き出すまでの秒数
    public float pause = 3.0f;

    //キャラクターのMapObject
    private MapObject mapObject;

    //行き来する2つのマス(開始位置と折り返し位置)
    private Point2 homePoint;
    private Point2 turnPoint;

    //行き来を始めたか
    private bool walking;

    //行動パターンの初期化(MapObject.InitializeObjから呼ばれる)
    public void InitializeObj(int aiType, int moveX, int moveY)
    {
        mapObject = GetComponent<MapObject>();
        homePoint = mapObject.currentGridPosition;
        turnPoint = new Point2(moveX, moveY);

        // A second InitializeObj only updates the two tiles; the coroutine that is already running
        // uses them on its next walk.
        if (!walking)
        {
            walking = true;
            StartCoroutine(WalkCoroutine());
        }
    }

    //開始位置と折り返し位置を休みながら行き来する
    private IEnumerator WalkCoroutine()
    {
        bool toTurnPoint = true;
        while (true)
        {
            yield return new WaitForSeconds(pause);

            //自分が動けて、イベントが無い時まで待つ
            while (!CanWalk())
            {
                yield return null;
            }

            Point2 target = toTurnPoint ? turnPoint : homePoint;

            //終わったイベントのコールバックを呼ばないようにする
            mapObject.InsertmoveCallBackToNull();
            mapObject.MoveUsingAStar(target);

            //歩き終わるまで待つ
            while (mapObject.state == MapObject.eStatus.Walk)
            {
                yield return null;
            }

            //着いたら向きを変える。途中で止まった時は同じ場所をもう一度目指す
            if (mapObject.currentGridPosition.x == target.x && mapObject.currentGridPosition.y == target.y)
            {
                toTurnPoint = !toTurnPoint;
            }
        }
    }

    //歩き出せるか
    private bool CanWalk()
    {
        return mapObject.canMove == MapObject.eMove.allowMove
            && mapObject.state == MapObject.eStatus.Idle
            && EventManager.Instance.state == EventManager.eStatus.Idle;
    }
}
