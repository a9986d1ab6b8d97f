/*
 * Builds and runs scripted scene sequences keyed by tile id: a loader calls CreateEventNodeClass
 * to size an EventNode array for a tile, then the Add*Event methods parse colon-separated command
 * text and store one delegate per slot. ExecuteNewEventNode starts a chain at slot 0. Each node
 * raises the shared cursor runEventCount and then calls AdditionalRunEventNode, either directly or
 * later from a coroutine, tween, Invoke or ad callback. AdditionalRunEventNode runs the slot the
 * cursor now points at. When the cursor passes the end of the array, DoExitEventCallback fires the
 * one-shot exit callback, returns state to Idle and saves player data. Map transitions destroy
 * objects tagged destroy, rebuild the map and start the chain stored under the negated last map
 * id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Collections;
using System.Text.RegularExpressions;
/// <summary>
/// Scene singleton reached through SingletonMonoBehaviour&lt;EventManager&gt;.Instance; several
/// nodes depend on this GameObject receiving Invoke and iTween oncomplete messages by method name.
/// </summary>
public class EventManager : SingletonMonoBehaviour<EventManager> {

	//アニメーション用パネルオブジェクト参照用
	public Animator stagingObj;
	//他エフェクトアニメーション用オブジェクト参照用
	public Animator effectObj;
	//フラッシュ文字用オブジェクト参照用
	public Animator flashTextObj;
	//時空移行エフェクト参照用
	public Animator timeleapEffectObj;
	/// <summary>
	/// Dark overlay shown at alpha 0.392 by SceneEffect2Event effects 11 and 27 and hidden again by
	/// effect 12.
	/// </summary>
	public Image effectObjImage;
	//アニメーション用パネルを動かす時間
	public float  animatePanelMoveTime;
	//アニメーション用パネルが止まる時間
	public float  animatePanelWaitTime;
	//カメラ参照用
	public Camera subCamera;
	//プレイヤー画面アニメーション参照用
	public Animator SolidPlayerScreen;
	//壁画像オブジェクト参照用
	public Image WallImage;
	//タイトルコール用アニメション参照用
	public Animator titleCallAnim;
	//タイトルコールのチャプター名文字
	public Text titlecallChapter;
	//タイトルコールのサブタイトル文字
	public Text titlecallSubTitle;
	//タイトルコールの最後だけ消えない文字
	public Text titlecallEnd;
	//タイトルコール用の黒背景
	public Image titleCallOverlay;
	//チャプター開始表示用オブジェクト参照用変数
	public GameObject startChapter;
	//クレジットパネルプレハブ
	public GameObject CreditPanelPref;
	//ミニロゴ参照
	public GameObject LogoImage;
	//ロゴ参照
	public Animator LogoImage_mini;
	//再会日付表示
	public Animator dateText;

    /// <summary>
    /// [tileId_実行中]
    /// </summary>
    public Dictionary<int, EventNode[]> eventDic = new Dictionary<int, EventNode[]>();

    /// <summary>
    /// 実行中のid
    /// </summary>
    public int runTileId;
    /// <summary>
    /// 実行中のイベントカウント
    /// </summary>
    public int runEventCount;

    /// <summary>
    /// Event while a chain or map transition is running; MapMove and ExecuteNewEventNode set it,
    /// DoExitEventCallback and the end of MapMoveCoroutine return it to Idle.
    /// </summary>
    public enum eStatus
    {
		Idle,
		Event
	}
	/// <summary>
	/// Public so other components can read it; nothing in this class holds back node execution
	/// because of it.
	/// </summary>
	public eStatus state;

	/// <summary>
	/// Within this class touchState is only ever assigned Idle, by IdleForNextTouchEvent after its
	/// delay, and InitializeEventManager does not reset it.
	/// </summary>
	public enum eTouchStatus
    {
		None,
		Idle
	}
	public eTouchStatus touchState;		

    /// <summary>
    /// True for the 1.5 s of OnGameStartFadein; MapMoveCoroutine polls it each frame, so a map move
    /// waits until the chapter-start fade has played.
    /// </summary>
    private bool LoadGameFadeTime;

    /// <summary>
    /// One-shot: DoExitEventCallback invokes it and then nulls it, SetExitEventCallback replaces
    /// rather than adds, and InitializeEventManager drops it.
    /// </summary>
    public event System.Action exitEventCallback; 
	

    /// <summary>
    /// SetElevatorState picks these values from the ints 0 to 4, in declaration order.
    /// </summary>
    public enum eElevatorStatus
    {
		_1_4_,
		_1_4_5,
		_1_4_B1,
		_1_4_6_BI,
		_1_4_5_6_BI
	}
	/// <summary>
	/// Written only by SetElevatorState in this class; an unknown int leaves it unchanged.
	/// </summary>
	public eElevatorStatus elevatorState;

    //===== メソッド ===============
    
    /// <summary>
    /// イベントマネージャを初期化
    /// mainSceneManagerクラスでinitialize時に呼ばれる
    /// </summary>	
    public void InitializeEventManager () 
    {
		// After this reset, only a new ExecuteNewEventNode call can run a chain; runTileId 0 is no
		// longer a key unless it is added again.
		eventDic = new Dictionary<int, EventNode[]>();
		runTileId = 0;
		runEventCount = 0;
		exitEventCallback = null;
	}

	/// <summary>
	/// EventNode配列を生成し、辞書に加える
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventCount">何イベントあるか</param>
	public void CreateEventNodeClass (int tileId, int eventCount) 
    {
		// Removing the old entry first lets a tile be rebuilt; Dictionary.Add throws on a
		// duplicate key.
		DeleteEventNodeClass(tileId);

		// Slots start as null; each Add*Event call fills slot eventOrder, so orders must lie in
		// 0..eventCount-1, and every slot must be filled before the chain reaches it.
		eventDic.Add(tileId, new EventNode[eventCount]);
	}


	/// <summary>
	///	指定したtileIdのKeyをEventNode配列Dictionaryから消す
	/// </summary>
	/// <param name="tileId">削除したいtileId</param>
	public void DeleteEventNodeClass (int tileId) {
		// An unknown tile id is ignored, so deleting a tile that was never created does nothing.
		if(eventDic.ContainsKey(tileId)) {
			eventDic.Remove(tileId);
		}
	}

	/// <summary>
	/// イベントノードにトーク表示のイベントを追加
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>	
	public void AddTalkEvent (int tileId, int eventOrder, string command, string mainText) {

		string trimText = mainText.Trim();
		// mainText holds the dialogue pieces separated by "//", and the resulting array is passed
		// whole to StartTalk.
		string[] valBox = trimText.Split(new string[]{ "//" }, StringSplitOptions.None);
		trimText = command.Trim();
		// command is colon-separated: field 0 is StartTalk's second argument, 1 picks the bracket
		// style, 2 and 3 are ints, 4 is a float and 5 is a flag; a seventh field of any content
		// turns callSEonNextTouch off.
		string[] commandBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);
		string[] brackets = new string[2];

		// Fields 1 and 5 are parsed now, while the node is built, but fields 2 to 4 are parsed
		// only when it runs, so a bad number there fails at play time.
		int textType = int.Parse(commandBox[1]);
		// Style 0 wraps the text in 「」, styles 1 and 2 use no brackets, and any other value opens
		// with 「 and leaves the close empty; for example style 3 gives an opening bracket only.
		if(textType == 0) {
			brackets[0] = "「";
			brackets[1] = "」";
		}else if(textType == 1) 
        {
			brackets[0] = string.Empty;
			brackets[1] = string.Empty;
		}else if(textType == 2) 
        {
			brackets[0] = string.Empty;
			brackets[1] = string.Empty;
		}else
        {
			brackets[0] = "「";
			brackets[1] = string.Empty;
		}
		// Any nonzero value turns notRemove on; a field 5 of 2, for example, gives true.
		bool notRemove = (int.Parse(commandBox[5]) == 0) ? false : true;
		// Example: "A:0:1:2:0.5:1" has six fields, so callSEonNextTouch is true; adding a seventh
		// field makes it false.
		bool callSEonNextTouch = (commandBox.Length >= 7) ? false : true;

		EventNode node = new EventNode(
			delegate {
                //実行されたイベント数をカウント
                runEventCount++;
				// This node never calls AdditionalRunEventNode itself; the cursor is already
				// advanced, so whatever continues after the talk reaches the next slot.
				SingletonMonoBehaviour<TalkManager>.Instance.StartTalk(valBox, commandBox[0], brackets[0], brackets[1], int.Parse(commandBox[2]), int.Parse(commandBox[3]), float.Parse(commandBox[4]), notRemove, callSEonNextTouch);					
			}
		, false);
		// Overwrites any node already in that slot; an eventOrder outside the array throws
		// IndexOutOfRangeException here, at build time.
		eventDic[tileId][eventOrder] = node;

	}

	/// <summary>
	/// 章進行と文字切り替えと音楽切り替え（マップ移動とフラグ移動）
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>	
	public void AddProceedEvent (int tileId, int eventOrder,  int mainText, bool SPmode) {

		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;
				// mainText here is the section number, not text; ProceedSection stores it and
				// switches the DB tables to this tile.
				ProceedSection(mainText, tileId);

				//ゲーム進行状態を保存
				SingletonMonoBehaviour<DBManager>.Instance.UpdateDBEvent();
				// Ends the current chain without visiting any later slots of this tile: the exit
				// callback fires and state returns to Idle.
				DoExitEventCallback();

				//直後に実行するイベントノードがあれば追加
				if(SPmode) {
					// With SPmode set, a new chain starts from the array stored under the negated
					// last map id; if there is none, ExecuteNewEventNode returns without changing
					// anything.
					ExecuteNewEventNode(-DataManager.LoadData.LastMapId);
				}
			}
		, false);
		eventDic[tileId][eventOrder] = node;

	}

	/// <summary>
	/// 指定キャラを移動させるイベント追加
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>	
	public void AddMoveEvent (int tileId, int eventOrder, string mainText, int SPmode, bool relative = false) {

		string trimText = mainText.Trim();
		// Fields are target id (1000 routes to the player), x, y and move speed; a fifth field of
		// any content turns reverse on.
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		//ジャンプオプション
		bool reverse = false;
		// Example: "1000:3:4:2.0:1" has five fields, so reverse is true and the player heads for
		// (3,4) at speed 2.0.
		if(valBox.Length > 4) {
			reverse = true;
		}

		//使用数値
		int command2 = int.Parse(valBox[1]);
		// x and y are parsed at build time; the id and speed are parsed again each time they are
		// used inside the node.
		int command3 = int.Parse(valBox[2]);

		EventNode node = new EventNode(
			delegate {

				//アニメーション用変数
				Point2 pos = new Point2();
				// Positions are absolute by default; with relative set, (x, y) is an offset
				// resolved through the target's RelativePoint at run time, and an unknown
				// non-player id leaves pos at the default Point2.
				if(!relative) {
					pos = new Point2(command2, command3);
				}else if(int.Parse(valBox[0]) == 1000) {
					pos = SingletonMonoBehaviour<Player>.Instance.mapObject.RelativePoint(command2, command3);
				}else if(SingletonMonoBehaviour<MapManager>.Instance.objDic.ContainsKey(int.Parse(valBox[0]))) {
					pos = SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].RelativePoint(command2, command3);
				}
                //実行されたイベント数をカウント
                runEventCount++;


				//コールバックメソッド
				Action<bool> callbackMethod = delegate(bool canMove) {	
					// Completion path for SPmode 0 and 2: mode 2 unlocks rotation, the target's
					// move callback is cleared, and then the chain continues.
					if(int.Parse(valBox[0]) == 1000) {
						if(SPmode == 2) SingletonMonoBehaviour<Player>.Instance.mapObject.denyRotate = false;
						SingletonMonoBehaviour<Player>.Instance.mapObject.InsertmoveCallBackToNull();
					}else{
						if(SPmode == 2) SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].denyRotate = false;
						SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].InsertmoveCallBackToNull();
					}

					// A blocked move resumes the chain 1.5 s later instead; Invoke finds the
					// method by its name, so renaming AdditionalRunEventNode breaks this call.
					if(canMove) {
						AdditionalRunEventNode();
					}else{
						Invoke("AdditionalRunEventNode" , 1.5f);
					}
				};			
			

				//もし射線場合
				if(SPmode == 1 || SPmode == 3) {
					callbackMethod = null;
					if(SPmode == 1 && int.Parse(valBox[0]) == 1000) {
						callbackMethod = delegate(bool canMove) {	
							SingletonMonoBehaviour<Player>.Instance.mapObject.InsertmoveCallBackToNull();
						};
					} else if(SPmode == 3) {
						callbackMethod = delegate(bool canMove) {	
							if(int.Parse(valBox[0]) == 1000) {
								SingletonMonoBehaviour<Player>.Instance.mapObject.denyRotate = false;
								SingletonMonoBehaviour<Player>.Instance.mapObject.InsertmoveCallBackToNull();
							}else{
								SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].denyRotate = false;
								SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].InsertmoveCallBackToNull();
							}
						};
					}
					// Runs the next slot synchronously, so the following nodes start in the same
					// frame, ahead of this move.
					AdditionalRunEventNode();
				}

				//対象がプレイヤーorマップオブジェクト
				if(int.Parse(valBox[0]) == 1000) {			
					// For the player, DoExitEventCallback resets the speed set here to
					// PlayerWalkSpeed when the chain ends.
					SingletonMonoBehaviour<Player>.Instance.mapObject.moveSpeed = float.Parse(valBox[3]);
					SingletonMonoBehaviour<Player>.Instance.mapObject.canMove = MapObject.eMove.allowMove;
					// Modes 2 and 3 lock facing during the move, and their callbacks unlock it.
					if(SPmode == 2 || SPmode == 3) SingletonMonoBehaviour<Player>.Instance.mapObject.denyRotate = true;
					SingletonMonoBehaviour<Player>.Instance.mapObject.MoveOnEvent(pos, callbackMethod, reverse);
				}else{
					// An unknown id skips the move; modes 1 and 3 have already continued the
					// chain, so they only return.
					if(!SingletonMonoBehaviour<MapManager>.Instance.objDic.ContainsKey(int.Parse(valBox[0]))) { if(SPmode != 1 && SPmode != 3) AdditionalRunEventNode(); return; } 				
					SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].moveSpeed = float.Parse(valBox[3]);
					SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].canMove = MapObject.eMove.allowMove;
					if(SPmode == 2 || SPmode == 3) SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].denyRotate = true;
					SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].MoveOnEvent(pos, callbackMethod, reverse);
				}
			}	
		,false);
		eventDic[tileId][eventOrder] = node;
	}


	/// <summary>
	/// 画面暗くなるエフェクト追加
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddSceneEffectEvent (int tileId, int eventOrder, string mainText) {

		string trimText = mainText.Trim();
		// One field is the effect number; a second field is passed to SceneEffectEvent as SPmode.
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				if(valBox.Length == 1) {
					StartCoroutine(SceneEffectEvent(int.Parse(valBox[0])));
				}else{				
					StartCoroutine(SceneEffectEvent(int.Parse(valBox[0]), int.Parse(valBox[1])));
				}
			}
		, false);
		eventDic[tileId][eventOrder] = node;

	}

	/// <summary>
	/// SceneEffectのコルーチン
	/// </summary>
	/// <param name="i">再生したいエフェクトの番号</param>
	private IEnumerator SceneEffectEvent(int i, int SPmode = 0) {
		
		// Both timing fields are overwritten on every call, replacing inspector values: 2.5 s
		// after an outgoing transition and 1.5 s after the incoming one.
		animatePanelMoveTime = 1.5f;	
		animatePanelWaitTime = 2.5f;

		// SPmode 1 continues the chain before the animation and SPmode 0 after it; any other value
		// never continues it from here.
		if(SPmode == 1) AdditionalRunEventNode();
		
		//===== ↓改ページ -暗転有り ============
		if(i == 0) {
			// Effects 0 to 7 each fire one trigger and wait 2.5 s; effect 11 shows that
			// FadeOut_Black and FadeOut_Black2 play as a pair, in that order.
			stagingObj.SetTrigger("FadeOut_Black");
			yield return new WaitForSeconds(animatePanelWaitTime);			
		}else if(i == 1) {
			stagingObj.SetTrigger("FadeOut_Black2");
			yield return new WaitForSeconds(animatePanelWaitTime);	
		}else if(i == 2) {
			stagingObj.SetTrigger("SlideOut_Black");
			yield return new WaitForSeconds(animatePanelWaitTime);
		}else if(i == 3) {
			stagingObj.SetTrigger("SlideOut_Black2");
			yield return new WaitForSeconds(animatePanelWaitTime);
		}else if(i == 4) {
			stagingObj.SetTrigger("FadeOut_White");
			yield return new WaitForSeconds(animatePanelWaitTime);
		}else if(i == 5) {
			stagingObj.SetTrigger("FadeOut_White2");
			yield return new WaitForSeconds(animatePanelWaitTime);			
		}else if(i == 6) {
			stagingObj.SetTrigger("SlideOut_White");
			yield return new WaitForSeconds(animatePanelWaitTime);
		}else if(i == 7) {
			stagingObj.SetTrigger("SlideOut_White2");
			yield return new WaitForSeconds(animatePanelWaitTime);
		//===== ↓改ページ -暗転無し ============							
		}else if(i == 8) {
			// Effects 8 to 10 set the FadeOut_Black_Tick integer to 1, 2 or 3 instead of firing a
			// trigger, waiting 0.5, 0.5 and 1.0 s; effect 12 sets it back to 0.
			stagingObj.SetInteger("FadeOut_Black_Tick", 1);
			yield return new WaitForSeconds(0.5f);
		}else if(i == 9) {
			stagingObj.SetInteger("FadeOut_Black_Tick", 2);
			yield return new WaitForSeconds(0.5f);
		}else if(i == 10) {
			stagingObj.SetInteger("FadeOut_Black_Tick", 3);
			yield return new WaitForSeconds(1.0f);
		//====== ↓トランジション =============		
		}else if(i == 11) {

			// Effect 11 is a full transition: 2.5 s for the first trigger plus 1.5 s for the
			// second, 4 s in all before a mode 0 chain continues.
			stagingObj.SetTrigger("FadeOut_Black");
			yield return new WaitForSeconds(animatePanelWaitTime);
			stagingObj.SetTrigger("FadeOut_Black2");
			yield return new WaitForSeconds(animatePanelMoveTime);

		}else if(i == 12) {
			// There is no wait here, so in mode 0 the chain continues in the same frame.
			stagingObj.SetTrigger("Moment_Black");
			stagingObj.SetInteger("FadeOut_Black_Tick", 0);

		}else if(i == 13) {

			stagingObj.SetTrigger("SlideOut_Black");
			yield return new WaitForSeconds(animatePanelWaitTime);
			stagingObj.SetTrigger("SlideOut_Black2");
			yield return new WaitForSeconds(animatePanelMoveTime);
		//===== ↓黒半暗転 ==============
		}else if(i == 14) {
			stagingObj.SetTrigger("FadeOut_Half");
			yield return new WaitForSeconds(1f);
		}else if(i == 15) {
			stagingObj.SetTrigger("FadeOut_Half2");
			yield return new WaitForSeconds(1f);
		//===== ↓カメラ移動前暗転 ======
		}else if(i == 16) {
			// These are the MapMove and MapMove2 triggers that MapMoveCoroutine uses around a map
			// rebuild, each followed here by 1 s.
			stagingObj.SetTrigger("MapMove");
			yield return new WaitForSeconds(1);
		}else if(i == 17) {
			stagingObj.SetTrigger("MapMove2");
			yield return new WaitForSeconds(1);
		}

		// An effect number outside 0 to 17 fires nothing and, in mode 0, continues at once.
		if(SPmode == 0) AdditionalRunEventNode();	
	}

	/// <summary>
	/// SceneEffect２のコルーチン
	/// </summary>
	private IEnumerator SceneEffect2Event(int i) {

		// Unlike SceneEffectEvent, every branch here calls AdditionalRunEventNode itself; a number
		// outside 0 to 27 never continues the chain.
		float effectTime = 1f;

		//匂いアニメ
		if(i == 0) {
			// Find looks up the child by name on each call, so the child must keep the name
			// fragranceImage.
			effectObj.transform.Find("fragranceImage").gameObject.SetActive(true);
			effectObj.SetBool("fragrance", true);
			yield return new WaitForSeconds(effectTime);
			AdditionalRunEventNode();
		}else if(i == 1) {
			effectObj.SetBool("fragrance", false);
			effectObj.transform.Find("fragranceImage").gameObject.SetActive(false);
			AdditionalRunEventNode();
		//真っ白状態にしてすぐ戻すエフェクト
		}else if(i == 2) {
			stagingObj.SetTrigger("Moment_White");
			yield return null;
			stagingObj.SetTrigger("Moment_White");
			AdditionalRunEventNode();
		//プレイヤーの写真
		}else if(i == 3) {
			// Effects 3 and 5 turn on the sub camera and the player screen with the Black or White
			// bool; effects 4 and 6 clear that bool, wait 1.5 s for the animation, then turn both
			// off.
			subCamera.gameObject.SetActive(true);
			SolidPlayerScreen.gameObject.SetActive(true);
			SolidPlayerScreen.SetBool("Black", true);
			yield return new WaitForSeconds(1.5f);
			AdditionalRunEventNode();
		}else if(i == 4) {
			SolidPlayerScreen.SetBool("Black", false);
			yield return new WaitForSeconds(1.5f);
			subCamera.gameObject.SetActive(false);
			SolidPlayerScreen.gameObject.SetActive(false);
			AdditionalRunEventNode();
		}else if(i == 5) {
			subCamera.gameObject.SetActive(true);
			SolidPlayerScreen.gameObject.SetActive(true);
			SolidPlayerScreen.SetBool("White", true);
			yield return new WaitForSeconds(1.5f);
			AdditionalRunEventNode();
		}else if(i == 6) {
			SolidPlayerScreen.SetBool("White", false);
			yield return new WaitForSeconds(1.5f);
			subCamera.gameObject.SetActive(false);
			SolidPlayerScreen.gameObject.SetActive(false);
			AdditionalRunEventNode();
		//ホワイト画面に戻る
		}else if(i == 7) {
			effectObj.transform.Find("fragranceImage").gameObject.SetActive(true);
			effectObj.SetTrigger("half_black_and_return");
			yield return new WaitForSeconds(4f);
			effectObj.transform.Find("fragranceImage").gameObject.SetActive(false);
			AdditionalRunEventNode();
		//ホワイト画面に戻る
		}else if(i == 8) {
			effectObj.transform.Find("fragranceImage").gameObject.SetActive(true);
			effectObj.SetBool("half_black", true);
			AdditionalRunEventNode();
		//フラッシュ文字エフェクト
		}else if(i == 9) {
			// Effect 9 holds the chain for 15.5 s in all: 0.5 s before the flash text and 15 s
			// after it.
			effectObj.SetTrigger("half_black_add");	
			yield return new WaitForSeconds(0.5f);
			flashTextObj.SetTrigger("FlashText");
			yield return new WaitForSeconds(15);
			AdditionalRunEventNode();
		//ホワイト画面に戻る
		}else if(i == 10) {
			flashTextObj.SetTrigger("Return");
			effectObj.SetBool("half_black", false);
			yield return new WaitForSeconds(4f);
			effectObj.transform.Find("fragranceImage").gameObject.SetActive(false);
			AdditionalRunEventNode();
		//ホワイトぼかしパーティクルを追加。CHのみimageが追加で0.125f
		}else if(i == 11) {
			// Effects 11 and 27 differ only in vignette intensity and blur (0.7 and 0.8 against
			// 0.42 and 0.48); the main camera must carry this component, which is fetched again on
			// each line.
			Camera.main.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().enabled = true;
			Camera.main.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().intensity = 0.7f;
			Camera.main.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().blur = 0.8f;
			effectObjImage.gameObject.SetActive(true);
			effectObjImage.color =  new Color(0f, 0f, 0f, 0.392f);
			AdditionalRunEventNode();
		//ぼかすのを戻す
		}else if(i == 12) {
			Camera.main.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().enabled = false;
			effectObjImage.gameObject.SetActive(false);
			AdditionalRunEventNode();
		//ドクロ砂のエフェクトオープン
		}else if(i == 13) {
			effectObj.transform.Find("fragranceImage").gameObject.SetActive(true);
			effectObj.SetBool("burning", true);
			AdditionalRunEventNode();
		//ドクロ砂のエフェクトクローズ
		}else if(i == 14) {
			effectObj.SetBool("burning", false);
			effectObj.transform.Find("fragranceImage").gameObject.SetActive(false);
			AdditionalRunEventNode();
		//プレイヤー画面の一時停止
		}else if(i == 15) {
			subCamera.gameObject.SetActive(true);
			SolidPlayerScreen.gameObject.SetActive(true);
			// Effects 15 and 17 freeze the player screen by disabling its Animator and painting
			// the sprite opaque black or white; effects 16 and 18 make it transparent and
			// re-enable the Animator before hiding it.
			SolidPlayerScreen.enabled = false;
			SolidPlayerScreen.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 1f);
			AdditionalRunEventNode();
		//プレイヤー画面の一時停止を戻す
		}else if(i == 16) {			
			SolidPlayerScreen.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0f);	
			SolidPlayerScreen.enabled = true;
			subCamera.gameObject.SetActive(false);
			SolidPlayerScreen.gameObject.SetActive(false);
			AdditionalRunEventNode();
		//プレイヤー画面の一時停止
		}else if(i == 17) {
			subCamera.gameObject.SetActive(true);
			SolidPlayerScreen.gameObject.SetActive(true);
			SolidPlayerScreen.enabled = false;
			SolidPlayerScreen.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
			AdditionalRunEventNode();
		//プレイヤー画面の一時停止を戻す
		}else if(i == 18) {			
			SolidPlayerScreen.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
			SolidPlayerScreen.enabled = true;
			subCamera.gameObject.SetActive(false);
			SolidPlayerScreen.gameObject.SetActive(false);
			AdditionalRunEventNode();
		//壁の画像追加
		}else if(i == 19) {
			stagingObj.SetTrigger("FadeOut_White");
			yield return new WaitForSeconds(1.5f);
			// The wall is instantiated while the screen is covered in white, between the two
			// halves of the fade.
			Image wall = Instantiate(WallImage, Vector3.zero, Quaternion.identity);
			wall.transform.SetParent(effectObj.transform, false);
			stagingObj.SetTrigger("FadeOut_White2");
			yield return new WaitForSeconds(1.5f);
			AdditionalRunEventNode();
		//「彼女」の写真から戻す
		}else if(i == 20) {
			// Here the chain continues first, and the fade back plays alongside the next nodes.
			AdditionalRunEventNode();
			SolidPlayerScreen.SetBool("Black", false);
			yield return new WaitForSeconds(1.5f);
			subCamera.gameObject.SetActive(false);
			SolidPlayerScreen.gameObject.SetActive(false);
		//只人当たり判定を復活させる
		}else if(i == 21) {
			// Requires object 1005 to be in objDic; its parent GameObject goes back to the Player
			// layer.
			SingletonMonoBehaviour<MapManager>.Instance.objDic[1005].transform.parent.gameObject.layer = LayerMask.NameToLayer("Player");
			AdditionalRunEventNode();
		//匂いだけのエフェクト
		}else if(i == 22) {
			effectObj.transform.Find("fragranceImage").gameObject.SetActive(true);
			effectObj.SetBool("fragrance", true);
			AdditionalRunEventNode();
		//ロゴ縮小エフェクト
		}else if(i == 23) {
			yield return new WaitForSeconds(1);
			LogoImage.SetActive(true);
			yield return new WaitForSeconds(4);
			AdditionalRunEventNode();
		//ロゴ表示オン
		}else if(i == 24) {			
			LogoImage.GetComponent<Animator>().SetTrigger("rivers");
			yield return new WaitForSeconds(2);
			LogoImage.SetActive(false);
			AdditionalRunEventNode();
		//時空移行エフェクト追加
		}else if(i == 25) {
			// Effect 25 holds the chain for 7 s while the time-leap animation plays.
			timeleapEffectObj.SetTrigger("time_leap");
			yield return new WaitForSeconds(7);
			AdditionalRunEventNode();
		//タップエフェクト２追加
		}else if(i == 26) {
			// The tap effect coroutine runs on this object while the chain continues immediately.
			StartCoroutine (SingletonMonoBehaviour<UtilManager>.Instance.TapEffect ());
			AdditionalRunEventNode();
		}else if(i == 27) {
			Camera.main.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().enabled = true;
			Camera.main.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().intensity = 0.42f;
			Camera.main.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().blur = 0.48f;
			effectObjImage.gameObject.SetActive(true);
			effectObjImage.color =  new Color(0f, 0f, 0f, 0.392f);
			AdditionalRunEventNode();
		}

	}

	/// <summary>
	/// ワープダンジョンとカメラ移動のイベント追加
	/// </summary>
	/// <param name="mainText">本文</param>	
	public void AddMapMoveAndSceneEffectEvent (int tileId, int eventOrder, string mainText) {
		
		string trimText = mainText.Trim();
		// Needs six fields: transition type, map id, x, y, rotation and section, all parsed when
		// the node runs; -1 for rotation keeps the facing and -1 for section skips ProceedSection.
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;
				
				StartCoroutine(MapMoveAndSceneEffectEvent(tileId, int.Parse(valBox[0]), int.Parse(valBox[1]), int.Parse(valBox[2]), int.Parse(valBox[3]), int.Parse(valBox[4]), int.Parse(valBox[5])));

			}
		, false);
		eventDic[tileId][eventOrder] = node;

	}

	/// <summary>
	/// MapMoveAndSceneEffectのコルーチン
	/// </summary>
	private IEnumerator MapMoveAndSceneEffectEvent(int tileId, int i, int mapId, int x, int y, int r = -1, int section = -1) {

		// Uses the same timings as SceneEffectEvent: 2.5 s for the outgoing transition and 1.5 s
		// for the incoming one.
		animatePanelMoveTime = 1.5f;	
		animatePanelWaitTime = 2.5f;

		//===== ↓改ページ -暗転有り ============
		if(i == 0) {
			stagingObj.SetTrigger("FadeOut_Black");
			yield return new WaitForSeconds(animatePanelWaitTime);
			
			// The section is saved while the screen is covered, before the old map objects are
			// destroyed and the new map is built.
			if(section != -1) ProceedSection(section, tileId);				

			// Destroy takes effect at the end of the frame, so ResetMap runs while the old tagged
			// objects still exist.
			DestroyMapObj();
			ResetMap(mapId, x, y, r);

			stagingObj.SetTrigger("FadeOut_Black2");
			yield return new WaitForSeconds(animatePanelMoveTime);
			
		}else if(i == 1) {
			stagingObj.SetTrigger("SlideOut_Black");
			yield return new WaitForSeconds(animatePanelWaitTime);
			
			if(section != -1) ProceedSection(section, tileId);				

			DestroyMapObj();
			ResetMap(mapId, x, y, r);
			
			stagingObj.SetTrigger("SlideOut_Black2");
			yield return new WaitForSeconds(animatePanelMoveTime);

		}else if(i == 2) {
			stagingObj.SetTrigger("FadeOut_White");
			yield return new WaitForSeconds(animatePanelWaitTime);

			if(section != -1) ProceedSection(section, tileId);				

			DestroyMapObj();
			ResetMap(mapId, x, y, r);
			
			stagingObj.SetTrigger("FadeOut_White2");
			yield return new WaitForSeconds(animatePanelMoveTime);
			
		}else if(i == 3) {
			stagingObj.SetTrigger("SlideOut_White");
			yield return new WaitForSeconds(animatePanelWaitTime);

			if(section != -1) ProceedSection(section, tileId);				

			DestroyMapObj();
			ResetMap(mapId, x, y, r);
			
			stagingObj.SetTrigger("SlideOut_White2");
			yield return new WaitForSeconds(animatePanelMoveTime);

		}else if(i == 4) {
	
			// Type 4 rebuilds the map with no transition; any other unknown type skips the rebuild
			// but still exits below.
			if(section != -1) ProceedSection(section, tileId);				
			
			DestroyMapObj();
			ResetMap(mapId, x, y, r);
		}
		// Ends the current chain without running later slots of this tile, then starts the chain
		// stored under the negated last map id, if there is one.
		DoExitEventCallback();
		ExecuteNewEventNode(-DataManager.LoadData.LastMapId);

	}

	/// <summary>
	/// プレイヤーの画像を変更するイベント追加
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddChangePlayerImageEvent (int tileId, int eventOrder, string mainText) {
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				// mainText is a single integer image index, parsed when the node runs.
				SingletonMonoBehaviour<Player>.Instance.ChangeImage(int.Parse(mainText));
				AdditionalRunEventNode();
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// 指定マスへカメラを移動させるイベント追加
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddMoveCameraEvent (int tileId, int eventOrder, string mainText) {

		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		// Grid coordinates are converted to world space when the node is built, not when it runs.
		float convX = SingletonMonoBehaviour<MapManager>.Instance.ClcCoordinateX(int.Parse(valBox[0]), int.Parse(valBox[1]));
		float convY = SingletonMonoBehaviour<MapManager>.Instance.ClcCoordinateY(int.Parse(valBox[0]), int.Parse(valBox[1]));

		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				// The chain continues from iTween's oncomplete, which calls AdditionalRunEventNode
				// by name on this GameObject after the given seconds; z stays at -50.
				iTween.MoveTo(Camera.main.gameObject, iTween.Hash("position", new Vector3(convX, convY, -50f), "time", float.Parse(valBox[2]), "easeType", "linear", "oncomplete", "AdditionalRunEventNode", "oncompletetarget", gameObject));
				//サブカメラも合わせる
				if(valBox.Length >= 4) {
					// A fourth field of any content snaps the sub camera to the same spot at once
					// instead of tweening it.
					subCamera.transform.position = new Vector3(convX, convY, -50f);
				}
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// カメラをプレイヤーの位置に戻すイベント追加
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddReturnCameraEvent (int tileId, int eventOrder, string mainText) {

		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				// Re-parenting first makes the tween's local target (0, -1.4, -50) relative to the
				// player; the tween continues the chain when it finishes.
				Camera.main.transform.parent = SingletonMonoBehaviour<Player>.Instance.transform;
				iTween.MoveTo(Camera.main.gameObject, iTween.Hash("position", new Vector3(0f, -1.4f, -50f), "time", float.Parse(valBox[0]), "easeType", "linear", "isLocal", true, "oncomplete", "AdditionalRunEventNode", "oncompletetarget", gameObject));
				//サブカメラも合わせる
				if(valBox.Length >= 2) {
					// A second field of any content snaps the sub camera to the same local
					// position.
					subCamera.transform.localPosition = new Vector3(0f, -1.4f, -50f);
				}
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// カメラをプレイヤーから切り離すイベント追加
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	public void AddLeaveCameraEvent (int tileId, int eventOrder) {
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				// With no parent the camera keeps its world position while the player moves;
				// AddReturnCameraEvent attaches it again.
				Camera.main.transform.parent = null;
				AdditionalRunEventNode();
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// タイトルコールイベント追加
	/// </summary>
	/// <param name="mainText">本文</param>	
	public void AddTitleCallEvent (int tileId, int eventOrder, string mainText) {
		
		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);
		
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				// With one field only the step number is passed and text defaults to "0"; a second
				// field becomes the subtitle or chapter text.
				if(valBox.Length == 1) {
					StartCoroutine(TitleCallEvent(int.Parse(valBox[0])));
				}else{				
					StartCoroutine(TitleCallEvent(int.Parse(valBox[0]), valBox[1]));
				}
			}
		, false);
		eventDic[tileId][eventOrder] = node;

	}

	/// <summary>
	/// TitleCallのコルーチン
	/// </summary>
	private IEnumerator TitleCallEvent(int i, string text = "0") {
        
		// During an interlude, steps 0, 5 and 8 match no branch and fall through to the
		// AdditionalRunEventNode call at the end, so they are skipped.
		if(i == 0 && !DataManager.LoadData.IsInterlude) {
			// Taller screens move the mini logo down: the ratio's excess over 9 is capped at 3 and
			// scaled to at most 0.05. Ratio 10.5 gives 1.5 and an anchor of 0.25 - 0.025 = 0.225,
			// and ratio 13 gives 0.2; a ratio below 9 raises the anchor above 0.25.
			float exTitleRatio = CurrentState.screenRatio - 9f;
			exTitleRatio = (exTitleRatio > 3f) ? 3f : exTitleRatio;
			float anchorYmin = 0.25f - (exTitleRatio/3f)*0.05f;
			RectTransform anchorOffset = LogoImage_mini.GetComponent<RectTransform> ();
			//とりあえずYを下げる
			anchorOffset.anchorMax = new Vector2 (anchorOffset.anchorMax.x, anchorYmin);

			LogoImage_mini.SetBool("view", true);
			SingletonMonoBehaviour<UtilManager>.Instance.StartTitleCallSaveMethod();
			// Step 0 ends here without calling AdditionalRunEventNode.
			yield break;
			
		}else if(i == 1) {
			titlecallChapter.gameObject.SetActive(true);
			titlecallSubTitle.gameObject.SetActive(true);
			titlecallEnd.gameObject.SetActive(true);
			titlecallChapter.text = "Chapter" + DataManager.LoadData.LastGameChapter.ToString();
			// Only the first run of digits sets the new size, but Regex.Replace then rewrites
			// every digit run with it; "<size=40>Sub</size>" at fontScale 1.5, for example,
			// becomes size 60.
			Regex r = new Regex("[0-9]+");
			Match m = r.Match(text);
			if(m.Success) {
				int newSize = (int)(int.Parse(m.Value) * CurrentState.fontScale);
				text = Regex.Replace(text, "[0-9]+", newSize.ToString());
			}
			titlecallSubTitle.text = text;

		}else if(i == 2) {
			titlecallChapter.gameObject.SetActive(true);
			titlecallSubTitle.gameObject.SetActive(true);
			titlecallChapter.text = "Chapter" + DataManager.LoadData.LastGameChapter.ToString();
			// Step 2 matches only "size=N", and Substring(5) drops the "size=" prefix before
			// scaling; size=40 at fontScale 0.75 gives size=30, written into every size= tag.
			Regex r = new Regex("size=[0-9]+");
			Match m = r.Match(text);
			if(m.Success) {
				int newSize = (int)(int.Parse(m.Value.Substring(5)) * CurrentState.fontScale);
				text = Regex.Replace(text, "size=[0-9]+", "size=" + newSize.ToString());
			}
			titlecallSubTitle.text = text;
			titleCallOverlay.gameObject.SetActive(true);
			titleCallAnim.SetTrigger("FadeinLetter");

			// The end text appears 3 s after the letter fade-in starts, and then the chain
			// continues.
			yield return new WaitForSeconds(3f);
			titlecallEnd.gameObject.SetActive(true);

		}else if(i == 3 && !DataManager.LoadData.IsInterlude) {
			// Step 3 waits 1 s, plays the second letter animation, waits 1 s more, then hides all
			// the title texts and the overlay.
			yield return new WaitForSeconds(1);
			titleCallAnim.SetTrigger("FadeinLetter2");

			yield return new WaitForSeconds(1);
			titlecallChapter.gameObject.SetActive(false);
			titlecallSubTitle.gameObject.SetActive(false);
			titlecallEnd.gameObject.SetActive(false);

			titleCallOverlay.gameObject.SetActive(false);
		}else if(i == 3 && DataManager.LoadData.IsInterlude){
			// In an interlude, step 3 only clears the flag, so later title calls no longer skip
			// steps 0, 5 and 8.
			DataManager.LoadData.IsInterlude = false;
		//チャプター開始表記
		}else if(i == 4) {
			Text startChapterText = startChapter.GetComponentInChildren<Text>();
			startChapter.SetActive(true);

			startChapterText.text = "Chapter" + DataManager.LoadData.LastGameChapter.ToString();
			// Measures the chapter label with its generation settings so the underline can be
			// sized to match.
			TextGenerationSettings settings = startChapterText.GetGenerationSettings(startChapterText.rectTransform.rect.size);
			TextGenerator textGenerator = new TextGenerator();
			//サイズ変更をかける
			if(startChapterText.fontSize == 80) {
				settings.fontSize = (int)(startChapterText.fontSize * CurrentState.fontScale);
			}
			float startChapterTextPreferredWidth = textGenerator.GetPreferredWidth(startChapterText.text, settings);
			// The width becomes a fraction of the screen width plus 0.07; 540 px of text on a 1080
			// px screen gives anchorMax.x 0.57.
			float LineWidth = startChapterTextPreferredWidth / Screen.width + 0.07f;
			RectTransform LineRect = startChapter.transform.Find("LineImage").GetComponent<RectTransform>();
			LineRect.anchorMax = new Vector2(LineWidth, LineRect.anchorMax.y);

			titleCallAnim.SetTrigger("ViewChapter");
			// The chain continues now while the label stays up for 6 s in parallel; yield break
			// keeps the coroutine from calling AdditionalRunEventNode a second time.
			AdditionalRunEventNode();

			yield return new WaitForSeconds(6);
			startChapter.SetActive(false);
			yield break;
		//広告
		}else if(i == 5 && !DataManager.LoadData.IsInterlude) {
			//iPhoneとAndroidで広告が切り替わる
            try
            {
                // The random ad branch runs only for the CH language on Android with Adview set;
                // other Android and iPhone builds use the second interstitial call, and other
                // platforms continue at once.
                if (CurrentState.Language == "CH" && Application.platform == RuntimePlatform.Android && SingletonMonoBehaviour<GoogleAdsScript>.Instance.Adview)
                {
                    // Random.value above 0.85 gives about a 15% chance of showing an ad; the rest
                    // only wait through MonitorAdInterstitialFlag.
                    if (UnityEngine.Random.value > 0.85f)
                    {
                        //ビデオ広告20%
                        if (UnityEngine.Random.value > 0.2f)
                        {
                            //広告フラグが戻っていれば
                            if (SingletonMonoBehaviour<GoogleAdsScript>.Instance.AdviewInterState == GoogleAdsScript.eAdivewStatus.Idle)
                            {
                                //状態フラグを初期化
                                SingletonMonoBehaviour<GoogleAdsScript>.Instance.AdviewInterState = GoogleAdsScript.eAdivewStatus.disable;
                                // Within that 15%, values above 0.2 (about 80%) take this
                                // interstitial path; an Idle state is switched to disable before
                                // the ad shows, and the chain continues 1 s later through
                                // DelayMethod.
                                SingletonMonoBehaviour<GoogleAdsScript>.Instance.ShowAdviewInter();

                                StartCoroutine(DelayMethod(1.0f, () =>
                                {
                                    //コールバックなし
                                    AdditionalRunEventNode();
                                }));
                            }
                            else
                            {
                                //広告フラグ回収用クラス生成
                                ViewInterstitialUnit interstitialUnit = new ViewInterstitialUnit(() =>
                                {
                                    AdditionalRunEventNode();
                                }, 3f);

                                //フラグ確認コルーチンを追加
                                StartCoroutine(MonitorAdInterstitialFlag(interstitialUnit));

                                // When the state is not Idle, an ad is requested, and the unit's
                                // callback continues the chain once MonitorAdInterstitialFlag
                                // hands control to it.
                                SingletonMonoBehaviour<GoogleAdsScript>.Instance.RequestAdviewInter();
                            }
                        }
                        else
                        {
                            if (SingletonMonoBehaviour<GoogleAdsScript>.Instance.AdviewRewardState == GoogleAdsScript.eAdivewStatus.Idle)
                            {
                                //状態フラグを初期化
                                SingletonMonoBehaviour<GoogleAdsScript>.Instance.AdviewRewardState = GoogleAdsScript.eAdivewStatus.disable;
                                // The remaining 20% use the reward ad, with the same Idle check,
                                // disable marking and chain continuation after 1 s.
                                SingletonMonoBehaviour<GoogleAdsScript>.Instance.ShowAdviewReward();

                                StartCoroutine(DelayMethod(1.0f, () =>
                                {
                                    //コールバックなし
                                    AdditionalRunEventNode();
                                }));
                            }
                            else
                            {
                                ViewInterstitialUnit interstitialUnit = new ViewInterstitialUnit(() =>
                                {
                                    AdditionalRunEventNode();
                                }, 3f);

                                StartCoroutine(MonitorAdInterstitialFlag(interstitialUnit));

                                SingletonMonoBehaviour<GoogleAdsScript>.Instance.RequestAdviewReward();
                            }
                        }

                    }
                    else
                    {
						// No ad is requested here; the unit alone drives the continuation through
						// MonitorAdInterstitialFlag.
						ViewInterstitialUnit interstitialUnit = new ViewInterstitialUnit(() =>
						{
							AdditionalRunEventNode();
						}, 3f);
						StartCoroutine(MonitorAdInterstitialFlag(interstitialUnit));
                    }
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                {
                    // The first callback continues the chain directly; the second falls back to a
                    // monitored unit.
                    SingletonMonoBehaviour<GoogleAdsScript>.Instance.ShowAppLovinInterstitial(() =>
                    {
                        AdditionalRunEventNode();
                    },
                    () =>
                    {
                        ViewInterstitialUnit interstitialUnit = new ViewInterstitialUnit(() =>
                        {
                            AdditionalRunEventNode();
                        }, 3f);

                        StartCoroutine(MonitorAdInterstitialFlag(interstitialUnit));
                    });                    
                }
                else
                {
                    AdditionalRunEventNode();
                }
            }
            catch
            {
                // Any exception in the ad code logs a warning and continues the chain, so the
                // event does not stall.
                Debug.LogWarning("catch NullReferenceException");
                //念のための処理。ランダム分岐に入らなかった時のみ通る
                AdditionalRunEventNode();
            }
			// Each ad branch ends here and relies on its own callback to continue the chain.
			yield break;
		//クレジットタイトル追加
		}else if(i == 6) {


            // Step 6 records the game-clear state in the DB before the credits play.
            SingletonMonoBehaviour<DBManager>.Instance.WriteGameState((int)ConstUtil.DB.GAME_STATE.GAME_CLEAR, 1);

			yield return new WaitForSeconds(0.5f);

			// The credit panel is created under the staging object's parent, as its last child.
			GameObject CreditPanelIns = Instantiate(CreditPanelPref, stagingObj.transform.parent, false);
			// The panel's button plays the OK sound and destroys the panel.
			CreditPanelIns.GetComponentInChildren <Button>().onClick.AddListener(() => {
				SingletonMonoBehaviour<SoundManager>.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);
				Destroy(CreditPanelIns);
				CreditPanelIns = null;
			});
			
			// When the credit flow finishes, touchState becomes Idle at once and the panel stops
			// blocking raycasts; this step never advances the event chain.
			StartCoroutine(CreditPanelIns.GetComponent<CreditPanel>().FlowCreditPanelCoroutine(() => {
				StartCoroutine(IdleForNextTouchEvent(0.0f));
				CreditPanelIns.GetComponent<Image>().raycastTarget = false;
			}));

			stagingObj.SetTrigger("FadeOut_Black2");
			yield return new WaitForSeconds(3f);

			//タイトルの親オブジェクトからステージングオブジェクトのインデックスを取得
			int targetOrder = stagingObj.transform.GetSiblingIndex ();
			// Inserting the panel at the staging object's index moves the staging object one place
			// later, so the staging panel draws over the credits.
			CreditPanelIns.transform.SetSiblingIndex (targetOrder);

			yield break;
		//タイトルメニューシーンに
		}else if(i == 7) {
			// Step 7 leaves for the Start scene and never advances the chain.
			StartCoroutine(SingletonMonoBehaviour<UtilManager>.Instance.MoveSceneCoroutine("Start"));
			yield break;
		//タイトル保存イベントカット。
		//インターリュード「始めからの章」に使用
		}else if (i == 8 && !DataManager.LoadData.IsInterlude) {
			// Step 8 sets the chapter from the text field ("3" makes LastGameChapter 3) and then
			// saves with the arguments 7 and true.
			DataManager.LoadData.LastGameChapter = int.Parse(text);
            SingletonMonoBehaviour<UtilManager>.Instance.SaveMethod(7, true);
		}
		// Steps 1, 2 and 3, step 8 and any unknown number all continue the chain here.
		AdditionalRunEventNode();
	} 

    private IEnumerator IdleForNextTouchEvent(float waitTime)
    {
		// After the delay only touchState changes; this coroutine does not advance the chain, so
		// continuing after such a node depends on code outside this method.
		yield return new WaitForSeconds(waitTime);
		touchState = eTouchStatus.Idle;						
	} 

	/// <summary>
	/// 指定キャラを移動させるイベント追加
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>			
	public void AddExtraMoveEvent (int tileId, int eventOrder, string mainText) {

		string trimText = mainText.Trim();
		// Fields are target id (1000 for the player), x and y offsets in world units, and duration
		// in seconds.
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;
				
				//アニメーション用変数
				float moveX;
				float moveY;
				float moveZ;
				float waitTime = float.Parse(valBox[3]);
				GameObject obj;
				
				if(int.Parse(valBox[0]) == 1000) {
					obj = SingletonMonoBehaviour<Player>.Instance.gameObject;				
					// The destination is the target's grid cell in world space plus the offsets,
					// with the same 1.3 upward shift used when characters are spawned, and z taken
					// from the grid cell; offsets 0.5 and 0 land half a unit right of the cell.
					moveX = SingletonMonoBehaviour<MapManager>.Instance.ClcCoordinateX(SingletonMonoBehaviour<Player>.Instance.mapObject.currentGridPosition.x, SingletonMonoBehaviour<Player>.Instance.mapObject.currentGridPosition.y) + float.Parse(valBox[1]);
					moveY = SingletonMonoBehaviour<MapManager>.Instance.ClcCoordinateY(SingletonMonoBehaviour<Player>.Instance.mapObject.currentGridPosition.x, SingletonMonoBehaviour<Player>.Instance.mapObject.currentGridPosition.y)+1.3f + float.Parse(valBox[2]);
					moveZ = SingletonMonoBehaviour<Player>.Instance.mapObject.currentGridPosition.GetZ(); 
				} else {
					// An unknown id goes straight to the next node.
					if(!SingletonMonoBehaviour<MapManager>.Instance.objDic.ContainsKey(int.Parse(valBox[0]))) { AdditionalRunEventNode(); return; } 
					obj = SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].gameObject;				
					moveX = SingletonMonoBehaviour<MapManager>.Instance.ClcCoordinateX(SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].currentGridPosition.x, SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].currentGridPosition.y) + float.Parse(valBox[1]);
					moveY = SingletonMonoBehaviour<MapManager>.Instance.ClcCoordinateY(SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].currentGridPosition.x, SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].currentGridPosition.y)+1.3f + float.Parse(valBox[2]);
					moveZ = SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].currentGridPosition.GetZ(); 
				}

				
				// The chain continues before the movement starts, so this motion plays alongside
				// the following nodes.
				AdditionalRunEventNode();
				//モーションアニメーション
				if(int.Parse(valBox[0]) == 1000) {
					// The walk motion and the tween share waitTime, so the walk stops as the tween
					// ends; only the transform moves, and currentGridPosition is not changed here.
					StartCoroutine(MoveMotionForExMoveEvent(SingletonMonoBehaviour<Player>.Instance.mapObject.PlayerAnim ,waitTime));
				}else{
					StartCoroutine(MoveMotionForExMoveEvent(SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].PlayerAnim ,waitTime));
				}
				//移動アニメーション
				iTween.MoveTo(obj, iTween.Hash("position", new Vector3(moveX, moveY, moveZ), "time", waitTime, "easeType", "linear"));
			}


		, false);
		eventDic[tileId][eventOrder] = node;

	}

	/// <summary>
	/// 移動中のモーションを指定秒数だけ再生する
	/// </summary>
	/// <param name="animCom">対象のアニメーター</param>
	/// <param name="waitTime">アニメーション時間</param>
	private IEnumerator MoveMotionForExMoveEvent(Animator animCom, float waitTime) {
		// beMove stays true for the given seconds whether or not the object actually moves.
		animCom.SetBool("beMove", true);
		yield return new WaitForSeconds(waitTime);
		animCom.SetBool("beMove", false);
	}

	/// <summary>
	/// レイヤー値を書き換える
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddLayerSetEvent (int tileId, int eventOrder, string mainText) {

		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		// x, y and the id to write are parsed at build time; a fourth field of any content also
		// spawns an entrance tile on that cell.
		int posX = int.Parse(valBox[0]);
		int posY = int.Parse(valBox[1]);
		int setId = int.Parse(valBox[2]);
		bool createEntranceTile = (valBox.Length >= 4) ? true : false;

		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				SingletonMonoBehaviour<MapManager>.Instance.layer.Set(posX, posY, setId);
				if(createEntranceTile) {
					GameObject entranceTile = SingletonMonoBehaviour<MapManager>.Instance.CreateEntranceTile (posX, posY);
					// The destroy tag makes DestroyMapObj remove the tile on the next map rebuild.
					entranceTile.tag = "destroy";
				}
				AdditionalRunEventNode();
			}
		, false);
		eventDic[tileId][eventOrder] = node;

	}

	/// <summary>
	/// 指定キャラを回転させるイベント
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>	
	public void AddRotateEvent (int tileId, int eventOrder, string mainText, bool relative = false) {

		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				// Absolute mode passes the value to RotationObj2 as a direction, relative mode
				// passes it to RelatedRotationObj as an offset, and an unknown non-player id just
				// continues.
				if(int.Parse(valBox[0]) == 1000) {
					if(!relative) {
						SingletonMonoBehaviour<Player>.Instance.mapObject.RotationObj2(int.Parse(valBox[1]));
					}else{
						SingletonMonoBehaviour<Player>.Instance.mapObject.RelatedRotationObj(int.Parse(valBox[1]));
					}
				}else{
					if(!SingletonMonoBehaviour<MapManager>.Instance.objDic.ContainsKey(int.Parse(valBox[0]))) { AdditionalRunEventNode(); return; } 
					if(!relative) {
						SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].RotationObj2(int.Parse(valBox[1]));
					}else{
						SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].RelatedRotationObj(int.Parse(valBox[1]));
					}
				}
				AdditionalRunEventNode();
				
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// 指定キャラのバルーンアニメーションイベントを生成
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>	
	public void AddBalloonAnimEvent (int tileId, int eventOrder, string mainText) {
		
		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);
		
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				if(int.Parse(valBox[0]) == 1000) {				
					// The balloon coroutine runs on this object, and the chain continues without
					// waiting for it.
					StartCoroutine(SingletonMonoBehaviour<Player>.Instance.mapObject.BalloonAnimation(int.Parse(valBox[1]), float.Parse(valBox[2])));
				}else {
					if(!SingletonMonoBehaviour<MapManager>.Instance.objDic.ContainsKey(int.Parse(valBox[0]))) { AdditionalRunEventNode(); return; } 				
					StartCoroutine(SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].BalloonAnimation(int.Parse(valBox[1]), float.Parse(valBox[2])));
				}
				AdditionalRunEventNode();

			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// テレポートを指定キャラを削除する
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddDeleteChrEvent (int tileId, int eventOrder, string mainText) {
		// mainText is the object id, which must be in objDic when the node runs; its grid cell is
		// reset in the layer with 0 and 0.0f before the object is destroyed.
		EventNode node = new EventNode(
			delegate {
				
				//実行されたイベント数をカウント
				runEventCount++;

				//キャラを消すと焼印の色を戻す
				SingletonMonoBehaviour<MapManager>.Instance.LayerSetOnMapManager(SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(mainText)].currentGridPosition, 0, 0.0f);
				//消す
				Destroy(SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(mainText)].gameObject);
				// Removing the entry makes later lookups of this id fail their ContainsKey checks
				// instead of reaching a destroyed object.
				SingletonMonoBehaviour<MapManager>.Instance.objDic.Remove (int.Parse(mainText));
				
				AdditionalRunEventNode();
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// 指定秒数待つイベント生成
	/// インターリュード時は生成しない（１章、２章用）
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddWaitTimeEvent (int tileId, int eventOrder, string mainText) {

		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;
				
				//インターリュード時は生成しない
				if (DataManager.LoadData.IsInterlude) {
					AdditionalRunEventNode();
					return;
				}
				// mainText is the delay in seconds, parsed when the node runs; Invoke then calls
				// AdditionalRunEventNode by name.
				Invoke ("AdditionalRunEventNode" , float.Parse(mainText));
			}
		, false);
		eventDic[tileId][eventOrder] = node;

	}
	
	/// <summary>
	/// 指定キャラを新規生成するイベントを生成
	/// 0:指定ID番号
	/// 1:xマス
	/// 2:yマス
	/// 3:プレハブ名
	/// 4:objNameId
	/// 5:キャラ名
	/// 6:向き
	/// 7:aiType =行動パターン
	/// 8:moveX
	/// 9:moveY
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>	
	public void AddCreateNewChrEvent (int tileId, int eventOrder, string mainText) {

		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		EventNode node = new EventNode(
			delegate {
				//変数用意
				int IdNum = int.Parse(valBox[0]);
				int posX  = int.Parse(valBox[1]);
				int posY  = int.Parse(valBox[2]);				
				string prefab  = valBox[3];
				int objNameId = int.Parse(valBox[4]);
				string chrName = valBox[5];
				int rotate = int.Parse(valBox[6]);
				int aiType = int.Parse(valBox[7]);
				int moveX = int.Parse(valBox[8]);
				int moveY = int.Parse(valBox[9]);

				//レイヤークラスにIdを書き込み
				SingletonMonoBehaviour<MapManager>.Instance.layer.Set(posX, posY, IdNum);

				//キャラチップが表示される位置に指定してキャラを表示
				float insPosX = SingletonMonoBehaviour<MapManager>.Instance.ClcCoordinateX(posX, posY);
				// Characters stand 1.3 units above the cell's world position, with z from
				// Point2.CalcZ so that depth follows the grid.
				float insPosY = SingletonMonoBehaviour<MapManager>.Instance.ClcCoordinateY (posX, posY) + 1.3f;
				Vector3 insVector = new Vector3 (insPosX, insPosY, Point2.CalcZ(posX, posY));

				//マスオブジェクト生成
				GameObject ins;
				GameObject pre;
				int objType = (int)MapObject.OBJECT_TYPE.MOB_OBJ;
				// An eleventh field of any content selects the bed variant: a no-collision object
				// loaded from the Pregabs_bed folder and placed at the origin rather than at the
				// grid cell.
				if(valBox.Length >= 11) {
					objType = (int)MapObject.OBJECT_TYPE.NO_COLLISION_OBJ;
					pre = Resources.Load("Pregabs_bed/" + prefab) as GameObject; 
					ins = GameObject.Instantiate(pre, Vector3.zero, Quaternion.identity);
				}else {
					pre = Resources.Load("Prefabs/" + prefab) as GameObject;
					ins = GameObject.Instantiate(pre, insVector, Quaternion.identity);
				}

				// nonChr and bed objects initialise with false and their chosen type; all other
				// prefabs initialise with true and NAME_OBJ.
				if(prefab == "nonChr" || valBox.Length >= 11) {
					ins.GetComponent<MapObject>().InitializeObj(IdNum, new Point2(posX, posY), false, chrName, objType, objNameId, 0, rotate, aiType, moveX, moveY);
				}else{
					ins.GetComponent<MapObject>().InitializeObj(IdNum, new Point2(posX, posY), true, chrName, (int)MapObject.OBJECT_TYPE.NAME_OBJ, objNameId, 0, rotate, aiType, moveX, moveY);
				}

				//すでにぶつかられているキャラ(1005)だったら、名簿を消して新規登録
				if (SingletonMonoBehaviour<MapManager>.Instance.objDic.ContainsKey(IdNum)) {
					// An existing entry is removed first so that Add does not throw on the
					// duplicate id; the old object itself is not destroyed here.
					SingletonMonoBehaviour<MapManager>.Instance.objDic.Remove(IdNum);
				}
				
				//マスオブジェクトを名簿に登録
				SingletonMonoBehaviour<MapManager>.Instance.objDic.Add(IdNum, ins.GetComponent<MapObject>());

                //実行されたイベント数をカウント
                runEventCount++;

                AdditionalRunEventNode();
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// 音楽を制御するイベントを生成
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddSoundClipEvent (int tileId, int eventOrder, string mainText) {

		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);
		// The command number is parsed at build time: 0 plays BGM, 1 stops it, 2 stops it with a
		// fade, 3 plays a sound effect, 4 plays BGM with a fade and 5 sets the volume.
		int cmd1 = int.Parse(valBox[0]);

		EventNode node = new EventNode(
			delegate {
				
				//BGM再生
				if(cmd1 == 0) {
					SingletonMonoBehaviour<SoundManager>.Instance.StartBGM(int.Parse(valBox[1]));
				//BGM停止
				}else if(cmd1 == 1) {	
					SingletonMonoBehaviour<SoundManager>.Instance.StopBGM();
				//フェードアウトして停止の場合
				}else if(cmd1 == 2) {
					// The fade time comes from the third field, so command 2 needs three fields
					// even though the second goes unused.
					SingletonMonoBehaviour<SoundManager>.Instance.StopBGM(float.Parse(valBox[2]));
				//SEを鳴らす場合
				}else if(cmd1 == 3) {	
					// Two fields play the effect now; three fields pass the third as a float to
					// the coroutine version; any other count plays nothing.
					if (valBox.Length == 2) {
						SingletonMonoBehaviour<SoundManager>.Instance.Soundeffect(int.Parse(valBox[1]));
					}else if(valBox.Length == 3) {
						StartCoroutine(SingletonMonoBehaviour<SoundManager>.Instance.SoundeffectCoroutine(int.Parse(valBox[1]),float.Parse(valBox[2])));
					}
				//フェード再生
				}else if(cmd1 == 4) {
					SingletonMonoBehaviour<SoundManager>.Instance.StartBGM(int.Parse(valBox[1]), float.Parse(valBox[2]));
				//即到達
				}else if(cmd1 == 5) {
					// Two fields set the volume at once, and three or four fields pass the extra
					// floats to FadeVolume.
					if(valBox.Length == 2) {
						SingletonMonoBehaviour<SoundManager>.Instance.SetVolume (float.Parse(valBox[1]));
					}else if(valBox.Length == 3) {
						SingletonMonoBehaviour<SoundManager>.Instance.FadeVolume (float.Parse(valBox[1]), float.Parse(valBox[2]));
					}else if(valBox.Length == 4) {
						SingletonMonoBehaviour<SoundManager>.Instance.FadeVolume (float.Parse(valBox[1]), float.Parse(valBox[2]),float.Parse(valBox[3]));
					}
				}

                //実行されたイベント数をカウント
                runEventCount++;
                // Every command, including an unknown one, continues the chain straight away.
                AdditionalRunEventNode();
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// マップテキスト変更イベントを生成
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddChangeMapTitleTextEvent (int tileId, int eventOrder, string mainText) {
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				// The text is shown untrimmed, exactly as it was given.
				SingletonMonoBehaviour<MapManager>.Instance.CurrentMapText.text = mainText;

				AdditionalRunEventNode();
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// 非タッチ待機中
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddIdleForNextTouchEvent (int tileId, int eventOrder, string mainText) {
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;
				// During an interlude the touch wait is skipped and the chain continues; otherwise
				// only touchState changes after the delay.
				if (DataManager.LoadData.IsInterlude) {
					AdditionalRunEventNode();
					return;
				}
				StartCoroutine(IdleForNextTouchEvent(float.Parse(mainText)));	
			}
		, false);
		eventDic[tileId][eventOrder] = node;		
	}

	/// <summary>
	/// 一連動作
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddSeriesMoveEvent (int tileId, int eventOrder, string mainText) {

		// listCommand
		List<string> listCommand = new List<string>();
		// リストに待機の命令を入れていく
		string trimText = mainText.Trim();
		// The text is slash-separated: the first item is the target id and the rest go to
		// MoveOnEvent2 in order; "1000/a/b" moves the player with commands a then b.
		string[] valBox = trimText.Split(new string[]{ "/" }, StringSplitOptions.None);
		// Only the first item is skipped, so the id is not added to the command list.
		bool set = true;

		foreach(string val in valBox) {
			if(set) {
				set = false;
				continue;
			}
			listCommand.Add(val);
		}
		
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				// The chain continues before the series starts, so the series plays in parallel;
				// an unknown id then just returns.
				AdditionalRunEventNode();
				
				if(int.Parse(valBox[0]) == 1000) {
					StartCoroutine(SingletonMonoBehaviour<Player>.Instance.mapObject.MoveOnEvent2(listCommand));
				}else {
					if(!SingletonMonoBehaviour<MapManager>.Instance.objDic.ContainsKey(int.Parse(valBox[0]))) return; 				
					StartCoroutine(SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].MoveOnEvent2(listCommand));
				}
				

			}
		, false);

		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// モーションアニメイベント
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddMotionAnimEvent (int tileId, int eventOrder, string mainText) {
		
		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);
		
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				
				// Field 0 is the target id (1000 for the player) and field 1 the motion number.
				if(int.Parse(valBox[0]) == 1000) {				
					SingletonMonoBehaviour<Player>.Instance.mapObject.motionAnimation(int.Parse(valBox[1]));
				}else {
					if(!SingletonMonoBehaviour<MapManager>.Instance.objDic.ContainsKey(int.Parse(valBox[0]))) { AdditionalRunEventNode(); return; } 				
					SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].motionAnimation(int.Parse(valBox[1]));
				}
				AdditionalRunEventNode();
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}

	/// <summary>
	/// マスオブジェクトの移動だけ管理するイベント
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddImmediatelyMove (int tileId, int eventOrder, string mainText) {
		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		EventNode node = new EventNode(
			delegate {

				// Two fields move the player to x, y, and three fields move object id to x, y; any
				// other count moves nothing but still continues.
				if(valBox.Length == 2) {
						SingletonMonoBehaviour<Player>.Instance.mapObject.PositionReset(int.Parse(valBox[0]), int.Parse(valBox[1]));
				}else if(valBox.Length == 3) {
					SingletonMonoBehaviour<MapManager>.Instance.objDic[int.Parse(valBox[0])].PositionReset(int.Parse(valBox[1]), int.Parse(valBox[2]));
				}													

				//実行されたイベント数をカウント
				runEventCount++;
				AdditionalRunEventNode();
			}
		, false);
		eventDic[tileId][eventOrder] = node;

	}

	/// <summary>
	/// 匂いや時空転移などのエフェクトイベント生成
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>	
	public void AddSceneEffect2Event (int tileId, int eventOrder, int mainText) {
		
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				// The effect number arrives as an int, and SceneEffect2Event continues the chain
				// itself.
				StartCoroutine(SceneEffect2Event(mainText));
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}


	/// <summary>
	/// セミナリオ間のエレベーターの状態を変更するイベントを生成
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddControlElevatorEvent (int tileId, int eventOrder, int mainText) {		
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;
				
				SetElevatorState(mainText);
				AdditionalRunEventNode();
			}
			, false);
		eventDic[tileId][eventOrder] = node;
	}
	
	/// <summary>
	/// エレベーターの動く状態を変更
	/// 上層、下層いった状態
	/// </summary>
	public void SetElevatorState(int i) {

		//データをセーブ
		DataManager.LoadData.LastElevatorState = i;

		// The raw value is saved first, so an int outside 0 to 4 is still stored while
		// elevatorState keeps its previous value.
		if(i == 0) {
			elevatorState = eElevatorStatus._1_4_;
		} else if(i == 1) {
			elevatorState = eElevatorStatus._1_4_5;
		} else if(i == 2) {
			elevatorState = eElevatorStatus._1_4_B1;
		} else if(i == 3) {
			elevatorState = eElevatorStatus._1_4_6_BI;
		} else if(i == 4) {
			elevatorState = eElevatorStatus._1_4_5_6_BI;
		}
	}

	/// <summary>
	/// 置き換えマップを生成
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>	
	public void AddChangeMapImageSetEvent (int tileId, int eventOrder, int mainText) {
		
		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				
				if(mainText == 0) {					
					// 0 places mapImagePrefab[36], and 1 to 9 place mapPartsImagePrefab[n-1] (3
					// uses index 2); both get the destroy tag, so the next map rebuild removes
					// them.
					GameObject map = Instantiate(SingletonMonoBehaviour<MapBox>.Instance.mapImagePrefab[36], Vector3.zero, Quaternion.identity);	
					map.tag = "destroy";
				}else if(mainText >= 1 && mainText <= 9) {					
					GameObject map = Instantiate(SingletonMonoBehaviour<MapBox>.Instance.mapPartsImagePrefab[mainText-1], Vector3.zero, Quaternion.identity);	
					map.tag = "destroy";
				}else if(mainText == 10) {
					// 10 removes objects currently tagged mapParts; the copies made above carry
					// the destroy tag instead.
					GameObject[] maps = GameObject.FindGameObjectsWithTag("mapParts");
					foreach(GameObject mapTag in maps) {
						Destroy(mapTag);
					}
				}

				AdditionalRunEventNode();
			}		
		, false);
		eventDic[tileId][eventOrder] = node;

	}

	/// <summary>
	/// 日付テキストを表示・非表示にするイベントを生成
	/// </summary>
	/// <param name="tileId">タイルID</param>
	/// <param name="eventOrder">順番</param>
	/// <param name="mainText">本文</param>
	public void AddViewDateTextEvent (int tileId, int eventOrder, string mainText) {

		string trimText = mainText.Trim();
		string[] valBox = trimText.Split(new string[]{ ":" }, StringSplitOptions.None);

		EventNode node = new EventNode(
			delegate {
				//実行されたイベント数をカウント
				runEventCount++;

				// "0:text" shows the date label with that text and "1" hides it; text after a
				// second colon is lost in the split, so "0:10:30" shows only "10".
				if(int.Parse(valBox[0]) == 0) {
					dateText.SetBool("DateText", true);
					dateText.GetComponent<Text>().text = valBox[1];
				}else if(int.Parse(valBox[0]) == 1) {
					dateText.SetBool("DateText", false);
				}
				AdditionalRunEventNode();
			}
		, false);
		eventDic[tileId][eventOrder] = node;
	}


	//============================= イベント管理メソッド ===========================

	/// <summary>
	/// 章状況と面談数を保存するため
	/// 章進行はmovetile(900)のイベントに何度も書かれるためここに
	/// </summary>
	/// <param name="section">section</param>
	/// <param name="tileId">タイルID</param>
	private void ProceedSection (int section, int tileId) {		
		// Proceed events and map-move effects share this method, so the section and the DB tables
		// always change together.
		DataManager.LoadData.LastGameSection = section;

		//デバック時、セーブ進行度も合わせて保存
		if(SingletonMonoBehaviour<UtilManager>.Instance.debug_mode) {
			SingletonMonoBehaviour<UtilManager>.Instance.debug_game_section = section;
		}

		//進行状況をDBに保存
		SingletonMonoBehaviour<DBManager>.Instance.ChangeCurrentEventTable(tileId);
		SingletonMonoBehaviour<DBManager>.Instance.ChangeCurrentMapObjTable();
	}

	/// <summary>
	/// マップ移動した際に起こるイベントを生成する
	/// </summary>
	///「tileId」を使ってイベント予約されているCSVを合わせる
	public void MapMove (int tileId) {
		//マップ移動が実行されたのでデータを更新する
		SingletonMonoBehaviour<Player>.Instance.UpdatePlayerPosition();
		// Player position and data are saved before the transition, and state turns to Event so it
		// reads as busy for the whole move.
		DataManager.SaveCurrentData();
		SingletonMonoBehaviour<UtilManager>.Instance.SaveMethod(7, false);
		state = eStatus.Event;

		StartCoroutine(MapMoveCoroutine(tileId));
	}

	/// <summary>
	/// 章開始時のフェイドイングと待機メソッド
	/// MapMove関連のアニメーションが始まれないためコルーチン分けた
	/// </summary>
	public IEnumerator MapMoveCoroutine (int tileId) {

		//章開始演出の終了まで待つ
		while(LoadGameFadeTime) {
			// Polls once per frame until OnGameStartFadein clears the flag.
			yield return null;
		}
		
		stagingObj.SetTrigger("MapMove");
		// Half a second of the MapMove animation covers the screen before objects are destroyed.
		yield return new WaitForSeconds(0.5f);
		
		//initCommand
		DestroyMapObj();
		
		//ダンジョンマップ画像をアクティブ
		int[] mapBox = SingletonMonoBehaviour<DBManager>.Instance.SelectMapMoveEvent(tileId);			
		// SelectMapMoveEvent returns map id, x, y and rotation in that order; a rotation below 0
		// keeps the current facing.
		ResetMap(mapBox[0], mapBox[1], mapBox[2], mapBox[3]);
		if(SingletonMonoBehaviour<UtilManager>.Instance.debug_mode) {
			SingletonMonoBehaviour<UtilManager>.Instance.debug_map_id = mapBox[0];
		}
		//画面全体を覆う黒い布をスライドさせれるように
		stagingObj.SetTrigger("MapMove2"); 
		yield return new WaitForSeconds(0.75f);
		// State returns to Idle before the follow-up chain, which sets it to Event again if the
		// new map has one.
		state = eStatus.Idle;
		
		//直後に実行するイベントノードがあれば追加
		ExecuteNewEventNode(-DataManager.LoadData.LastMapId);
	}

	/// <summary>
	/// マップ全てのタグがdestroyのオブジェクトを削除
	/// </summary>
	private void DestroyMapObj () {		
		// Objects that must vanish on a map rebuild carry this tag; Destroy completes at the end
		// of the frame.
		GameObject[] maps = GameObject.FindGameObjectsWithTag("destroy");
		foreach(GameObject map in maps) {				
			Destroy(map);
		}
	}

	/// <summary>
	/// マップを生成し直すための初期化処理
	/// </summary>
	private void ResetMap (int mapId, int x, int y, int rotate = -1) {

		//動作中アニメストップ
		iTween.Stop(SingletonMonoBehaviour<Player>.Instance.mapObject.gameObject);
		// Tweens are stopped before PositionReset, so a running move cannot keep changing the
		// player's position after the jump.
		iTween.tweens.Clear();		
		SingletonMonoBehaviour<Player>.Instance.mapObject.PlayerAnim.SetBool("beMove", false);

		SingletonMonoBehaviour<Player>.Instance.mapObject.PositionReset(x, y);

		// A rotate value below 0, such as the default -1, keeps the current facing.
		if(rotate >= 0) {
			SingletonMonoBehaviour<Player>.Instance.mapObject.RotationObj2(rotate);
		}
		SingletonMonoBehaviour<MapManager>.Instance.RestartMap(mapId);
		// Writes the player id 1000 into the layer at the start cell after the new map has been
		// built.
		SingletonMonoBehaviour<MapManager>.Instance.LayerSetOnMapManager(new Point2(x, y), 1000);
	}

	public void MapMoveSpecial (int tileId) {
		//小田薙、ワープエレベーター
		if(tileId == 900) {
			// Tile 900 opens the floor panel with 0; every other tile opens it with 1.
			SingletonMonoBehaviour<UtilManager>.Instance.OpenSelectFloorPanel(0);
		}else{
			SingletonMonoBehaviour<UtilManager>.Instance.OpenSelectFloorPanel(1);
		}
	}

	/// <summary>
	/// ゲーム開始時のフェードアウトアニメを呼び出し終わるまでLoadGameFadeTimeをtrueにするコルーチン（終了フラグはtrue）
	/// </summary>
	public IEnumerator OnGameStartFadein() {
		// MapMoveCoroutine waits on this flag, so a map move requested during the first 1.5 s
		// starts only after the fade.
		LoadGameFadeTime = true;
		SingletonMonoBehaviour<EventManager>.Instance.stagingObj.SetTrigger("FadeOut_Black2");
		yield return new WaitForSeconds (1.5f);
		LoadGameFadeTime = false;
	}

	/// <summary>
	/// 新規イベントノードを生成
	/// </summary>
	/// <param name="tileId">タイルID</param>
	public void ExecuteNewEventNode (int tileId) {

		//続けて生成するイベントがある場合
		if (!eventDic.ContainsKey (tileId)) {
			// No chain exists for this id, so state and the cursor stay as they are.
			return;
		}

		state = eStatus.Event;

		//マスタイルのキラキラをオフ
		GameObject[] entranceTiles = GameObject.FindGameObjectsWithTag("entrance_hex");
		foreach(GameObject tile in entranceTiles) {
			// Entrance tiles go idle for the length of the chain; DoExitEventCallback sets the
			// bool back to false.
			tile.GetComponent<Animator>().SetBool("idle", true);
		}

		//イベントノードを実行
		runEventCount = 0;
		runTileId = tileId;
		// The array needs a filled slot 0; node 0 moves the cursor to 1, and later nodes follow
		// through AdditionalRunEventNode.
		eventDic [tileId] [0].ExecuteEvent ();			
		
	}

	/// <summary>
	/// 次に予約されたイベントを実行
	/// イベント予約でマップ移動を指定していてもその場のタイルIdからイベントを生成すればOK
	/// ex）F棟->地下のマップ移動でF棟ーエレベーターの間だったら900の9番になるはずだって自由に設定できる
	/// </summary>
	public void AdditionalRunEventNode () {

		//新規イベントノードを生成
		if(eventDic[runTileId].Length <= runEventCount) {
			// Example: with three nodes, node 2 raises runEventCount to 3, and the next call finds
			// 3 >= 3 and ends the chain here.
			DoExitEventCallback();
			return;
		}

		// runTileId must still be a key; recreating or deleting that tile's array mid-chain
		// replaces or removes what this line reads.
		eventDic [runTileId] [runEventCount].ExecuteEvent ();
	}

	/// <summary>
	/// 章開始時のタッチ可能状態をonに
	/// ついでに最後のイベント時にはexitEventCallbackをNULLに
	/// </summary>
	public void DoExitEventCallback() {
		// Reached after the last node and called directly by proceed and map-move events; the
		// callback runs before it is cleared.
		if(exitEventCallback != null) {
			exitEventCallback();
			exitEventCallback = null;
		}

		GameObject[] entranceTiles = GameObject.FindGameObjectsWithTag("entrance_hex");
		foreach(GameObject tile in entranceTiles) {
			tile.GetComponent<Animator>().SetBool("idle", false);
		}

		state = eStatus.Idle;

		//デフォルトスピードにモーションスピードを戻す
		SingletonMonoBehaviour<Player>.Instance.mapObject.moveSpeed = DataManager.LoadData.PlayerWalkSpeed;

		//プレイヤー情報を更新
		SingletonMonoBehaviour<Player>.Instance.UpdatePlayerPosition();
		// Each chain end resets the player's speed after move events have changed it, and saves
		// the player's position.
		DataManager.SaveCurrentData();
	}

	/// <summary>
	/// コールバックを入れるメソッド
	/// </summary>
	public void SetExitEventCallback (Action callback) {
		// Replaces any callback already set; the callback runs at most once, at the next
		// DoExitEventCallback.
		exitEventCallback = callback;
	}

	//============================== 以下デバック用ボタンメソッド ============
	/// <summary>
	/// デバック用でダンジョンマップの回転位置を揃える
	/// </summary>
	/// <param name="i">回転方向の指示</param>
	public void DebugRotateButton (int i) {
		// Applies the same absolute direction to every registered map object; the player turns
		// only if it is in objDic.
		foreach(KeyValuePair<int, MapObject> mapObject in SingletonMonoBehaviour<MapManager>.Instance.objDic) {
			mapObject.Value.RotationObj2(i);
		}		
	}

	/// <summary>
	/// 広告ウェイトのコールバックメソッド
	/// </summary>
	/// <param name="unit">広告表示終了のフラグクラス</param>
	public IEnumerator MonitorAdInterstitialFlag(ViewInterstitialUnit unit) {
		
		//一定秒数フラグの変化が無かった場合狂うよ
		float limitTime = Time.time;

		// Loops each frame until the unit's loopFlag turns false, which this coroutine never sets
		// itself.
		while(unit.loopFlag) {
			yield return null;
			// A close report is handed to the unit on the main thread; if no open report arrives
			// within 3 s of the start, the open handler is called instead.
			if(unit._closeFlag) {
				unit.HandleOnAdClosedForMainThread();
			}else if(!unit._openedFlag && Time.time - limitTime > 3f) {
				unit.HandleOnAdOpenedForMainThread();					
			}
		}
	}

	private IEnumerator DelayMethod(float waitTime, Action action) {
            yield return new WaitForSeconds(waitTime);
            // Used by the ad branches to continue the chain 1 s after an ad is shown.
            action();
        }

}
