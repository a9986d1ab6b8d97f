/*
 * Places an object on MapManager's tile grid and moves it cell by cell, tracking its grid cell,
 * its facing sprite and shadow, and a pop-up balloon. MoveUsingAStar gets a path from
 * MapManager.ObjMove and hands it to a MoveClass. MoveClass claims the next cell on the map layer
 * and starts an iTween tween, whose completion names this object's MoveClassItweenCallback. That
 * callback checks insertEvent, waits moveInterval and then advances MoveClass again. The shared
 * moveCallBack hears the end of a move (true) or a failure to start one (false). canMove gates
 * every step: PreEvent sets it to deny and CallbackEvent allows it again. MoveOnEvent2 runs
 * colon-separated commands one at a time, chaining each to the next through moveCallBack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// 移動情報保持
/// </summary>
public class MapObject : MonoBehaviour {

    //コールバック(吹き出し用)
    public event Action balloonAnimCallBack;

    //コールバック
    public event Action<bool> moveCallBack;

    /// <summary>
    /// Set by PreMoveUsingAStar while a walk is under way; the next step boundary runs it instead
    /// of continuing the current path.
    /// </summary>
    public event Action insertEvent;

    //現在の吹き出し数
    private int CurrentBalloonCount;

    /// <summary>
    /// サイズを制御する値
    /// 1：mサイズ（通常の値）
    /// 0：sサイズ（調整用）
    /// 2：Lサイズ
    /// 3：LLサイズ
    /// </summary>
    public enum eSize { sSize, mSize, LSize, LLSize }

    //Sizeの調整
    public eSize objSize = eSize.mSize;

    //オブジェクト名
    public string objName;

    //オブジェクトID
    public int objId;

    //オブジェクトの現在位置(xq,xr,yq,yr)
    public Point2 currentGridPosition;

    //オブジェクトの向き(0：上、1：左、2：右、3：下)
    public int rotate;

    //キャラクターか否か
    public bool isCharacter = true;

    //キャラクターの移動速度
    public float moveSpeed = 0.15f;

    //移動頻度(未設定だと0)
    public float moveInterval;

    //オブジェクト状態
    public eStatus state;
    /// <summary>
    /// Walk is set when a path starts, and Idle is set again in ExitMove.
    /// </summary>
    public enum eStatus { Idle, Walk, Event };

    //移動許可状態
    public eMove canMove;
    /// <summary>
    /// denyMove makes MoveUsingAStar report failure and stops a running MoveClass at its next step.
    /// </summary>
    public enum eMove { allowMove, denyMove };

    //オブジェクトタイプ
    public int objType;
    public enum OBJECT_TYPE { NAME_OBJ = 0, MOB_OBJ = 1, BLOCKER_OBJ = 2, NO_COLLISION_OBJ = 3, ELEVATOR_OBJ = 4 };

    //エリア
    public int delSection;

    //AStarで使用する各Pointの配列
    private MoveClass moveClass;

    //イベント持ち確認用
    public bool hasEvent;

    //聞いた会話か否かの判定
    public int objNameId;

    //吹き出し制御用Animator
    public Animator BalloonAnim;

    //Actor制御用のAnimator
    public Animator PlayerAnim;

    //キャラクターのSprite
    public SpriteRenderer PlayerSprite;

    //キャラクターのSprite(左：奥)
    public Sprite LBSprite;

    //キャラクターのSprite(左：手前)
    public Sprite LUSprite;

    //キャラクターのSprite(右：奥)
    public Sprite RBSprite;

    //キャラクターのSprite(右：手前)
    public Sprite RUSprite;

    //親オブジェクトから見たShadowの現在位置
    public Transform shadowObj;

    //進行方向を向く機能を使うか
    public bool denyRotate;

    //初期化
    public void InitializeObj(int originObjId, Point2 originPosition , bool originIsCharacter , string chrName , int _objType , int _objNameId,  int _delSection, int _rotate = 3 , int aiType = -1 , int moveX = -1 , int moveY = -1 )
    {
        objId = originObjId;
        objName = chrName;
        objType = _objType;
        objNameId = _objNameId;
        delSection = _delSection;
        currentGridPosition = originPosition;
        isCharacter = originIsCharacter;

      // A facing above 3 carries an event flag plus 4, e.g. 7 shows the event balloon, sets
      // hasEvent and faces 3. The stored callback hides the balloon and clears hasEvent; PreEvent
      // or the next BalloonAnimation runs it.
      if(_rotate > 3)
      {
        //吹き出し表示
        hasEvent = true; 
        BalloonAnim.SetBool("haveEvent", true);

        //コールバック代入
        balloonAnimCallBack = () => { BalloonAnim.SetBool("haveEvent", false); hasEvent = false; };
            _rotate -= 4;
      }

        //キャラクター
        if(isCharacter == true)
        {
            // Requires an "ImageWrap" child with an Animator that holds "Player" (SpriteRenderer)
            // and "shadow" children; a missing child makes these lookups throw.
            PlayerAnim = transform.Find("ImageWrap").GetComponent<Animator>();
            PlayerSprite = PlayerAnim.transform.Find("Player").GetComponent<SpriteRenderer>();

            shadowObj = PlayerAnim.transform.Find("shadow").transform;

            // Must come after the lookups, because RotationObj2 writes to PlayerSprite and
            // shadowObj.
            RotationObj2(_rotate);

            //行動パターンの初期化
            if(aiType > 0)
            {
                // The default aiType of -1, or 0, skips this; otherwise the object must carry a
                // Character component.
                GetComponent<Character>().InitializeObj(aiType , moveX , moveY);
            }

            //パターンからSizeを設定する
            PlayerAnim.SetTrigger("mSize");

        }
    }

    //吹き出しに共通の処理
    public void PreEvent()
    {
      // Runs the pending balloon callback once and drops it, so the event balloon is hidden only
      // the first time.
      if(balloonAnimCallBack != null)
      {
        balloonAnimCallBack();
        balloonAnimCallBack = null;
      }

        //キャラクター
        if(isCharacter == true)
        {
            //主人公の方を向く
            RotationObj(Player.Instance.mapObject.currentGridPosition);

            //移動を禁止する
            canMove = eMove.denyMove;
        }
    }

    //吹き出しに共通の処理
    public void CallbackEvent()
    {
        //キャラクター
        if(isCharacter == true)
        {
            //移動を許可する
            canMove = eMove.allowMove;
        }
    }

    //他のゲームオブジェクトの上で移動完了を通知するコールバック付き移動処理
    public void MoveOnEvent(Point2 GoalPoint , Action<bool> originMoveCallBack , bool reverse)
    {
        //コールバック代入
        moveCallBack = originMoveCallBack;

        // Uses goal id 0, so no layer event fires at the goal. The callback gets false when no
        // path can start, else true when walking ends.
        MoveUsingAStar(GoalPoint, 0, reverse);
    }

    /// <summary>
    /// Detaches the caller's callback so later moves of this object no longer notify it.
    /// </summary>
    public void InsertmoveCallBackToNull()
    {
        moveCallBack = null;
    }

    //連続移動用の関数
    public IEnumerator MoveOnEvent2(List<string> listCommand)
    {
        // Takes the first command off the shared list; the same list object is captured by the
        // next callback, so each command is consumed exactly once. A command is "type:delay:args",
        // split on ':'.
        string command = listCommand[0];
        listCommand.RemoveAt(0);
        string val = command.Trim();
        string[] valBox = val.Split(new string[] { ":" }, System.StringSplitOptions.None);

        //コールバック代入
        if(0 < listCommand.Count)
        {
            // While commands remain, finishing this one starts the next coroutine, whether the
            // move succeeded or not, so the commands run strictly in order.
            moveCallBack = (bool canMove) => {StartCoroutine(MoveOnEvent2(listCommand));};
        }
        else
        {
            //先頭の要素を破棄し一時的にコールバックを纏める
            moveCallBack = null;

            // After the last command, the callback only turns facing-the-direction-of-travel back
            // on.
            if(objId == 1000)
            {
                moveCallBack = (bool canMove) => {denyRotate = false;};
            }
            else
            {
                moveCallBack = (bool canMove) => {denyRotate = false;};
            }
        }

        //移動処理
        if(int.Parse(valBox[0]) == 0 )
        {
            // A move command forces allowMove, so a denyMove left by PreEvent does not block the
            // scripted walk.
            canMove = eMove.allowMove;

            // この下にwaitForSecond 追加
            yield return new WaitForSeconds(float.Parse(valBox[1]));

            // Optional fields after the target cell: a 5th field makes reverse true; with a 6th, a
            // 5th field of "1" sets it back to false and the 6th sets moveSpeed. A 7th field turns
            // denyRotate on. E.g. "0:0.5:3:4:0:0.1" waits 0.5 s, then walks to (3,4) with reverse
            // true and 0.1 s per cell.
            bool reverse = false;

            //回転オフにする
            denyRotate = false;

            if(valBox.Length > 4)
            {
                reverse = true;
            }

            if(valBox.Length > 5)
            {
                if(valBox[4] == "1")
                {
                    reverse = false;
                }

                //スピードアップ
                moveSpeed = float.Parse(valBox[5]);
            }

            //回転をオフにする
            if(valBox.Length > 6)
            {
                denyRotate = true;
            }

            MoveUsingAStar(new Point2(int.Parse(valBox[2]), int.Parse(valBox[3])), 0, reverse);
        }
        //入ってきたレイヤーから消す
        else if(int.Parse(valBox[0]) == 1 && objId != 1000)
        {
            // この下にwaitForSecond 追加
            yield return new WaitForSeconds(float.Parse(valBox[1]));

            //マップ情報の初期化
            MapManager.Instance.LayerSetOnMapManager(currentGridPosition, 0);

            //辞書記録も削除
            MapManager.Instance.objDic.Remove(objId);

            // Clears this object's cell and its objDic entry first. Unity destroys the object only
            // at the end of the frame, so the callback below still runs.
            Destroy(gameObject);

            if (moveCallBack != null)
            {
                moveCallBack(true);
            }
        }
        //方向転換
        else if(int.Parse(valBox[0]) == 2)
        {
            // この下にwaitForSecond 追加
            yield return new WaitForSeconds(float.Parse(valBox[1]));

            // リアクションの呼び出し
            RotationObj2(int.Parse(valBox[2]));

            // Field 2 is the facing, 0–3, passed to RotationObj2.
            if (moveCallBack != null)
            {
                moveCallBack(true);
            }
        }
        //フキダシ表示
        else if(int.Parse(valBox[0]) == 3)
        {
            // この下にwaitForSecond 追加
            yield return new WaitForSeconds(float.Parse(valBox[1]));

            // フキダシ表示
            StartCoroutine(BalloonAnimation(int.Parse(valBox[2]) , float.Parse(valBox[3])));

            // Fires right after the balloon starts, not when it ends, so the next command runs
            // while the balloon is still shown.
            if (moveCallBack != null)
            {
                moveCallBack(true);
            }
        }
    }

    //マップ情報の初期化
    public void PositionReset(int posX , int posY)
    {
        // Frees the old cell and writes objId into the new one, then snaps the transform there
        // without a tween.
        MapManager.Instance.LayerSetOnMapManager(new Point2(currentGridPosition.x, currentGridPosition.y), 0, 0);
        MapManager.Instance.LayerSetOnMapManager(new Point2(posX, posY), objId, 0);

        //3D用に変換(見れる)
        float x = MapManager.Instance.ClcCoordinateX(posX, posY);
        // The 1.3 vertical offset matches the one MoveObj adds during walking.
        float y = MapManager.Instance.ClcCoordinateY(posX, posY) + 1.3f;
        transform.localPosition = new Vector3(x, y, Point2.CalcZ(posX, posY));

        // Updated last, because the first call above needs the old cell.
        currentGridPosition = new Point2(posX, posY);
    }

    //慌てた時に挙動を止めるためのコールバックセット
    public void PreMoveUsingAStar(Point2 gPoint, int originGoalObjId = 0)
    {
        // While walking with nothing pending, the new target waits until the current step
        // finishes; the lambda clears itself before moving so it runs only once. Otherwise,
        // including a second request while one is pending, any pending request is dropped and the
        // move starts at once.
        if (state == eStatus.Walk && insertEvent == null)
        {
            //挿入コールバックセット
            insertEvent = () => { insertEvent = null; MoveUsingAStar(gPoint, originGoalObjId); };
        }
        else
        {
            insertEvent = null;
            MoveUsingAStar(gPoint, originGoalObjId);
        }
    }

    //このゲームオブジェクトを移動させる
    public void MoveUsingAStar(Point2 gPoint, int originGoalObjId = 0 , bool reverse = false)
    {
        // MoveClass treats element 0 as the cell being left, because its step counter starts at 1.
        List<Point2> _MovePointList = MapManager.Instance.ObjMove(currentGridPosition, gPoint, objId, originGoalObjId, reverse);
        // An empty path or denied movement changes no state and only reports false to
        // moveCallBack.
        if (_MovePointList.Count > 0 && canMove == eMove.allowMove)
        {
            PlayerAnim.SetBool("beMove", true);
            state = eStatus.Walk;
            // Replaces any previous MoveClass; later iTween completions advance this new one.
            moveClass = new MoveClass(_MovePointList, this);

            if (originGoalObjId != 0)
            {
                // A nonzero goal id lets ExitMove fire MapManager's layer event when the walk is
                // stopped by that object.
                moveClass.SetGoalTileId(originGoalObjId);
            }

            //AStar内の処理を実行
            moveClass.MoveClassItweenCallback();
        }
        else
        {
            if (moveCallBack != null)
            {
                moveCallBack(false);
            }
        }
    }

    /// <summary>
    /// 画像回転の実装部分
    /// </summary>
    /// <param name="targetPoint"></param>
    private void RotationObj(Point2 targetPoint)
    {

        //指定マスに斜め移動
        if(targetPoint.x > currentGridPosition.x)
        {
            //右方向に行く
            RotationObj2(2);
        }
        //指定マスに斜め移動
        else if(targetPoint.x < currentGridPosition.x)
        {
            //左方法に行く
            RotationObj2(1);
        }
        //指定マスに前後移動
        else if(targetPoint.y > currentGridPosition.y)
        {
            //下方向に行く
            RotationObj2(3);
        }
        //指定マスに前後移動
        else if(targetPoint.y < currentGridPosition.y)
        {
            //上方向に行く
            RotationObj2(0);
        }
    }

    //方向転換処理(専用)
    public void RotationObj2(int i)
    {
        //向き代入
        rotate = i;

        //上：i(0)
        if(i == 0)
        {
            // Each facing/size pair sets its own shadow offset under the sprite. A size not listed
            // leaves the shadow where it was.
            PlayerSprite.sprite = RUSprite;

            if(objSize == eSize.LLSize)
            {
                shadowObj.localPosition = new Vector3(-0.19f, -1.81f, 1.0f);
            }
            else if(objSize == eSize.LSize)
            {
                shadowObj.localPosition = new Vector3(-0.05f, -1.92f, 1.0f);
            }
            else if(objSize == eSize.mSize)
            {
                shadowObj.localPosition = new Vector3(-0.07f, -2.00f, 1.0f);
            }
            else if(objSize == eSize.sSize)
            {
                shadowObj.localPosition = new Vector3(-0.03f, -2.03f, 1.0f);
            }
        }
        //右：i(2)
        else if(i == 2)
        {
            PlayerSprite.sprite = RBSprite;

            if(objSize == eSize.LLSize)
            {
                shadowObj.localPosition = new Vector3(-0.18f, -1.81f, 1.0f);
            }
            else if(objSize == eSize.LSize)
            {
                shadowObj.localPosition = new Vector3(-0.10f, -1.90f, 1.0f);
            }
            else if(objSize == eSize.mSize)
            {
                shadowObj.localPosition = new Vector3(-0.08f, -2.0f, 1.0f);
            }
            else if(objSize == eSize.sSize)
            {
                shadowObj.localPosition = new Vector3(-0.05f, -1.97f, 1.0f);
            }
        }
        //下：i(3)
        else if(i == 3)
        {
            PlayerSprite.sprite = LBSprite;

            if(objSize == eSize.LLSize)
            {
                shadowObj.localPosition = new Vector3(0.07f, -1.82f, 1.0f);
            }
            else if(objSize == eSize.LSize)
            {
                shadowObj.localPosition = new Vector3(-0.03f, -1.91f, 1.0f);
            }
            else if(objSize == eSize.mSize)
            {
                shadowObj.localPosition = new Vector3(-0.05f, -2.05f, 1.0f);
            }
            else if(objSize == eSize.sSize)
            {
                shadowObj.localPosition = new Vector3(-0.05f, -1.99f, 1.0f);
            }
        }
        //左：i(1)
        else
        {
            // Facing 1 and any value other than 0, 2 or 3 land here, although rotate keeps the raw
            // value.
            PlayerSprite.sprite = LUSprite;

            if(objSize == eSize.LLSize)
            {
                shadowObj.localPosition = new Vector3(0.05f, -1.80f, 1.0f);
            }
            else if(objSize == eSize.LSize)
            {
                shadowObj.localPosition = new Vector3(-0.08f, -1.93f, 1.0f);
            }
            else if(objSize == eSize.mSize)
            {
                shadowObj.localPosition = new Vector3(-0.08f, -1.98f, 1.0f);
            }
            else if(objSize == eSize.sSize)
            {
                shadowObj.localPosition = new Vector3(-0.03f, -1.96f, 1.0f);
            }
        }
    }

    //自分の向きに関する方向転換
    public void RelatedRotationObj(int i)
    {
        // i == 1 steps the facing through the cycle 0→2→3→1→0, i == 2 goes the opposite way, and
        // any other i turns to the opposite facing. Any rotate outside 0–2 is handled as 3.
        if(rotate == 0)
        {
            //上を向いているとき=>右回転
            if(i == 1 )
            {
                RotationObj2(2);
            }
            //左回転
            else if(i == 2 )
            {
                RotationObj2(1);
            }
            //裏を向く
            else
            {
                RotationObj2(3);
            }
        }
        else if(rotate == 1)
        {
            //左を向ているとき=>右回転
            if(i == 1 )
            {
                RotationObj2(0);
            }
            //左回転
            else if(i == 2 )
            {
                RotationObj2(3);
            }
            //裏を向く
            else
            {
                RotationObj2(2);
            }
        }
        else if(rotate == 2)
        {
            //右を向いているとき=>右回転
            if(i == 1 )
            {
                RotationObj2(3);
            }
            //左回転
            else if(i == 2 )
            {
                RotationObj2(0);
            }
            //裏を向く
            else
            {
                RotationObj2(1);
            }
        }
        else
        {
            //下を向いているとき=>右回転
            if(i == 1 )
            {
                RotationObj2(1);
            }
            //左回転
            else if(i == 2 )
            {
                RotationObj2(2);
            }
            //裏を向く
            else
            {
                RotationObj2(0);
            }
        }
    }

    //自分の向きに関する相対座標
    public Point2 RelativePoint(int r , int i)
    {
      //上
      if(this.rotate == 0)
      {
        //左
        if(r == 0)
        {
          // r picks one of four axis offsets for each facing, and i is the distance in cells. E.g.
          // facing 0 at (4,4) with r = 1 and i = 2 gives (6,4). Any r of 3 or more uses the last
          // offset.
          return new Point2(currentGridPosition.x, currentGridPosition.y - i);
        }
        //右
        else if(r == 1)
        {
          return new Point2(currentGridPosition.x + i, currentGridPosition.y);
        }
        //後
        else if(r == 2)
        {
          return new Point2(currentGridPosition.x - i, currentGridPosition.y);
        }
        //前
        else
        {
          return new Point2(currentGridPosition.x, currentGridPosition.y + i);
        }
      }
      //左
      else if(this.rotate == 1)
      {
        //左
        if(r == 0)
        {
          // Facing 1 swaps the axes of facing 0, e.g. r = 1 and i = 2 at (4,4) gives (4,2).
          return new Point2(currentGridPosition.x - i, currentGridPosition.y);
        }
        //右
        else if(r == 1)
        {
          return new Point2(currentGridPosition.x, currentGridPosition.y - i);
        }
        //後
        else if(r == 2)
        {
          return new Point2(currentGridPosition.x, currentGridPosition.y + i);
        }
        //前
        else
        {
          return new Point2(currentGridPosition.x + i, currentGridPosition.y);
        }
      }
      //右
      else if(this.rotate == 2)
      {
        //左
        if(r == 0)
        {
          return new Point2(currentGridPosition.x + i, currentGridPosition.y);
        }
        //右
        else if(r == 1)
        {
          return new Point2(currentGridPosition.x, currentGridPosition.y + i);
        }
        //後
        else if(r == 2)
        {
          return new Point2(currentGridPosition.x, currentGridPosition.y - i);
        }
        //前
        else
        {
          return new Point2(currentGridPosition.x - i, currentGridPosition.y);
        }
      }
      //下
      else
      {
        //左
        if(r == 0)
        {
          // Facing 3 and any rotate outside 0–2 use this block.
          return new Point2(currentGridPosition.x, currentGridPosition.y + i);
        }
        //右
        else if(r == 1)
        {
          return new Point2(currentGridPosition.x - i, currentGridPosition.y);
        }
        //後
        else if(r == 2)
        {
          return new Point2(currentGridPosition.x + i, currentGridPosition.y);
        }
        //前
        else
        {
          return new Point2(currentGridPosition.x, currentGridPosition.y - i);
        }
      }
    }

    //吹き出しアニメーションコールバック
    public IEnumerator BalloonAnimation(int i = 0 , float waitTime = 2.0f)
    {
        string animVal;

        //前の吹き出し更新状況を破棄する
        int _CurrentBalloonCount = ++ CurrentBalloonCount;
        // The incremented counter marks this call as the newest. Any showing balloon, including
        // the event balloon set in InitializeObj, is hidden first; that also clears hasEvent.
        if(balloonAnimCallBack != null)
        {
            balloonAnimCallBack();
            balloonAnimCallBack = null;
        }

        //0：！マーク
        if(i == 0)
        {
            animVal =  "surprised";
        }
        //1：!!マーク
        else if(i == 1)
        {
            animVal =  "bigSurprised";
        }
        //2：..コメント
        else if(i == 2)
        {
            animVal =  "silence";
        }
        //3：zzzzコメント
        else if(i == 3)
        {
            animVal =  "sleep";
        }
        //4：もわもわコメント
        else if(i == 4)
        {
            animVal =  "talk";
        }
        //5：汗びっしょり
        else if(i == 5)
        {
            animVal =  "sweat";
        }
        //6：もわもわ困惑
        else if(i == 6)
        {
            animVal =  "confusion";
        }
        //7：ハテナ
        else if(i == 7)
        {
            animVal =  "question";
        }
        //8：ひらめき
        else
        {
            // Any i other than 0–7, including a negative one, shows "conceive".
            animVal =  "conceive";
        }

        //吹き出しフッテーベース作る
        if(i != 0 && i != 1)
        {
            // Types 0 and 1 show only the mark, without the balloon base.
            BalloonAnim.SetBool("balloon", true);
        }

        // The callback stored next hides both flags, and it does nothing if the Animator has been
        // destroyed in the meantime.
        BalloonAnim.SetBool(animVal, true);

        //吹き出さコールバック代入
        balloonAnimCallBack = () => { if(BalloonAnim == null){return;} BalloonAnim.SetBool("balloon", false); BalloonAnim.SetBool(animVal, false); };
        yield return new WaitForSeconds(waitTime);

        // Only the latest call hides its balloon. E.g. call A takes count 1 and call B takes count
        // 2 before A's wait ends; A then sees 1 ≠ 2 and leaves B's balloon shown.
        if(balloonAnimCallBack != null && _CurrentBalloonCount == CurrentBalloonCount)
        {
            balloonAnimCallBack();
            balloonAnimCallBack = null;

            //吹き出し数リセット
            CurrentBalloonCount = 0;
        }
    }

    //モーション 
    public void motionAnimation(int i)
    {
        // Values other than 0–2 play nothing.
        if(i == 0)
        {
            PlayerAnim.SetTrigger("jump");
        }
        else if(i == 1)
        {
            PlayerAnim.SetTrigger("jump_c2");
        }
        else if(i == 2)
        {
           PlayerAnim.SetTrigger("jump_s");
        }
    }

    //iTween移動完了時に呼ばれるコールバック
    private IEnumerator MoveClassItweenCallback()
    {
        //割り込みイベントがあれば優先する
        if (insertEvent != null)
        {
            // A pending insertEvent wins: it starts the new move, and the old path stops here
            // without ExitMove.
            insertEvent();
            yield break;
        }

        // moveInterval, 0 unless set, pauses between cells.
        yield return new WaitForSeconds(moveInterval);
        moveClass.MoveClassItweenCallback();
    }

    //AStarで使用するClass
    private class MoveClass
    {
        //親オブジェクト
        private MapObject _parent;

        //移動経路
        private List<Point2> _movePointList;

        //移動失敗時に発動する無視するマス
        private int _goalObjId;

        /// <summary>
        /// 移動経路の何マス目をアニメーションに使うか
        /// </summary>
        private int _moveCount = 1;

        //コンストラクタ
        public MoveClass(List<Point2> movePointList, MapObject parent)
        {
            // Holds the list as given; _moveCount indexes the next cell to enter.
            _movePointList = movePointList;
            _parent = parent;
        }

        public void SetGoalTileId(int goalObjId)
        {
            // The goal id is compared against a blocking tile id in ExitMove.
            _goalObjId = goalObjId;
        }

        //iTween移動後呼ばれるコールバックメソッド
        public void MoveClassItweenCallback()
        {
            //自分がIdle状態にする(移動可能にする)
            //移動予定のマスにイベントがあれば発動させる
            if (_moveCount >= _movePointList.Count || _parent.canMove == eMove.denyMove)
            {
                ExitMove();
                return;
            }

            //次に移動するマスにオブジェクトのポイントがあるか
            Point2 nextPoint = _movePointList[_moveCount];
            // Any nonzero id other than this object's own blocks the step. The blocking id goes to
            // ExitMove, so if it is the goal object, its layer event fires. On a free cell, the
            // previous cell is released and the next cell is claimed before the tween starts.
            int nextTileId = MapManager.Instance.LayerGetOnMapManager(nextPoint);
            //オブジェクトがあったら自分にObjIdをセット
            //無視するIDが無い場合は自分自身とぶつかると終了する
            if (nextTileId != 0 && nextTileId != _parent.objId)
            {
                //モデルを移動先に回転させる
                _parent.RotationObj(nextPoint);
                ExitMove(nextTileId);
                return;
            }

            //仮想マップ配列を更新する
            //更新前の座標から抜ける
            MapManager.Instance.LayerSetOnMapManager(_movePointList[_moveCount - 1], 1);

            //移動するマスに自分のIDをセットする。
            MapManager.Instance.LayerSetOnMapManager(nextPoint, _parent.objId);

            //1マス移動で、dsマップに通知する。
            MapManager.Instance.LayerSetOnMapManager(_movePointList[_moveCount - 1], 0, 0.1f);

            //進行方向を向かせるか
            if(!_parent.denyRotate)
            {
                //モデルを移動先に回転させる
                _parent.RotationObj(nextPoint);
            }

            //objを指定先に移動させる
            MoveObj(nextPoint);

            //行き先をインクリメント
            _moveCount++;
        }

        //移動終了後に移動状態をIdleに戻す
        //指定先に移動トリガーが設定されていたら、発動させる
        private void ExitMove(int nextTileId = 0)
        {
            // moveCallBack always receives true here, whether the path ended or was stopped by a
            // blocker or by denyMove. It is not cleared, so later moves call it again.
            _parent.state = eStatus.Idle;
            _parent.PlayerAnim.SetBool("beMove", false);

            //mapparts側に通知
            if (_parent.moveCallBack != null)
            {
                _parent.moveCallBack(true);
            }

            //移動をやめた場所と、移動先が一致してたら、移動先に触れたことを通知する(トリガーオブジェクト用)
            if (nextTileId == _goalObjId && nextTileId != 0)
            {
                // Reaching the last cell normally passes tile id 0, so the event fires only when
                // the goal object blocks the path.
                MapManager.Instance.ExecuteLayerEvent(_goalObjId);
            }
        }

        //最終またはブロック発見の移動をする処理
        private void MoveObj(Point2 targetPoint)
        {
            // Isometric projection: x = 1.72·(gx − gy), y = −(gx + gy) + 1.3. E.g. cell (3,1)
            // gives (3.44, −2.7).
            float x = -targetPoint.y * 1.72f + targetPoint.x * 1.72f;
            float y = -targetPoint.y * 1f - targetPoint.x * 1f + 1.3f;

            //キャラクター現在位置代入
            _parent.currentGridPosition = new Point2(targetPoint.x, targetPoint.y);

            // currentGridPosition already points at the target during the tween. moveSpeed is the
            // seconds per cell, the easing is linear, and the completion calls the parent's
            // MoveClassItweenCallback, which drives the next step.
            iTween.MoveTo(_parent.gameObject, iTween.Hash("position", new Vector3(x, y, targetPoint.GetZ()), "time", _parent.moveSpeed, "easeType", "linear", "oncomplete", "MoveClassItweenCallback", "oncompletetarget", _parent.gameObject));
        }
    }

}
