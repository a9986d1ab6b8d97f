/*
 * Starts the main game scene and runs its in-game menus. Start fills DataManager.LoadData from the
 * debug fields or from new-game defaults, may empty the working map-object and event tables, then
 * calls StartMainGame to set up the managers, place the player and start music and events. The
 * slide menu, save/load panels, confirm dialog, elevator floor panel and share button are each
 * driven by Animator bools or triggers plus a status enum. Each transition coroutine sets its
 * status to Running for the length of the animation wait, and the button handlers ignore presses
 * while it is Running. The confirm dialog stores its pending action in PushOKButtonCallback, which
 * PushOKButton calls once and then clears; the title-call save flow also routes a cancel action
 * through PushCancelButtonCallback.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;


public class UtilManager : SingletonMonoBehaviour<UtilManager>
{
	/// <summary>
	/// When true, Start overwrites part of the resume data with the debug_* fields. StartMainGame
	/// then handles the session like a new game for table copying and for running the map's opening
	/// event.
	/// </summary>
	public bool debug_mode = false;
	/// <summary>
	/// When true, Start empties the CurrentMapObj and CurrentEvent tables even when resuming a
	/// save, as a new game does.
	/// </summary>
	public bool refresh_DB = false;
	public int debug_map_id = 101;
	public int debug_map_x = 2;
	public int debug_map_y = 2;
	public int debug_game_section = 0;
	/// <summary>
	/// 0 keeps the player's default image, because StartMainGame calls ChangeImage only for a
	/// non-zero shape.
	/// </summary>
	public int debug_player_image = 0;
	/// <summary>
	/// -1 means no background music: StartMainGame skips StartBGM when LastMusic is -1.
	/// </summary>
	public int debug_music = -1;
	public bool show_grid = false;
	public bool hide_map_image = false;

	public GameObject UIOpenPanel;
	public GameObject BackColorImage_UIOpenPanel;

	public GameObject CheckPanel;
	public Text CheckPanelText;
	public GameObject BackColorImage_CheckPanel;
	public GameObject SavePanelText;
	public GameObject LoadPanelText;
	public GameObject BackColorImage_TitleCall;

	/// <summary>
	/// Indexed by save slot number. Both arrays need at least ConstUtil.SaveSlot.MAX_SLOT entries,
	/// because UpdateSaveSlotText writes to every slot index.
	/// </summary>
	public Text[] SavePanelSlotTitle;
	public Text[] SavePanelSlotDate;

	/// <summary>
	/// Menu state machine. Close → OpenSlidePanel opens the menu; OpenSlidePanel ↔
	/// OpenSavePanel/OpenLoadPanel and Save ↔ Load switch panels; any open state → Close shuts it.
	/// Running marks an animation in progress and blocks the Push* handlers.
	/// </summary>
	public eUiStatus UiStatus = eUiStatus.Close;
	public enum eUiStatus
	{
		Close,
		OpenSlidePanel,
		OpenSavePanel,
		OpenLoadPanel,
		Running,
	}

	/// <summary>エレベーターパネルStatus</summary>
	public Animator SelectFloorPanel;
	/// <summary>
	/// Records which side opened the floor panel, which picks the map ids in PushSelectFloorPanel.
	/// While Close, floor button presses are ignored.
	/// </summary>
	public eSelectFloorPanelStatus SelectFloorPanelStatus = eSelectFloorPanelStatus.Close;
	public enum eSelectFloorPanelStatus
	{
		Close,
		LeftOpen,
		RightOpen,
	}


	/// <summary>
	/// Confirm dialog state. Closing only runs from Open and opening only from Close, so a
	/// PushCheckUICoroutine call made while Running does nothing.
	/// </summary>
	public eCheckStatus CheckStatus = eCheckStatus.Close;
	public enum eCheckStatus
	{
		Close,
		Open,
		Running,
	}

	/// <summary>
	/// Normal in regular play. Select while the title-call save prompt is shown, where PushCheckUI
	/// acts as cancel. TitleCall after that prompt is accepted. Any non-Normal value lets the
	/// dialog buttons work during an event.
	/// </summary>
	public eTitleCallStatus TitleCallStatus = eTitleCallStatus.Normal;
	public enum eTitleCallStatus
	{
		Normal,
		Select,
		TitleCall,
	}

	public Animator OverallFadeOutImage;


	public Animator ShareButtonMini;

	public eShareButtonStatus ShareButtonStatus = eShareButtonStatus.Close;

	public enum eShareButtonStatus
	{
		Close,
		Open,
	}


	/// <summary>
	/// This class assigns these with = rather than +=, which replaces any earlier handler. Each is
	/// called at most once and then set to null.
	/// </summary>
	public event Action PushOKButtonCallback;
	public event Action PushCancelButtonCallback;


	/// <summary>
	/// Order matters here: LoadData must be filled before anything reads it, and the tables must be
	/// emptied before StartMainGame copies fresh data into them.
	/// </summary>
	private void Start()
	{
		if (SingletonMonoBehaviour<UtilManager>.Instance.debug_mode)
		{
			// Debug mode overrides only these six values. Chapter, map title, rotation, interlude
			// flag, elevator state and walk speed keep whatever LoadData already holds.
			DataManager.LoadData.LastGameSection = this.debug_game_section;
			DataManager.LoadData.LastMapId = SingletonMonoBehaviour<UtilManager>.Instance.debug_map_id;
			DataManager.LoadData.LastGridPositionX = SingletonMonoBehaviour<UtilManager>.Instance.debug_map_x;
			DataManager.LoadData.LastGridPositionY = SingletonMonoBehaviour<UtilManager>.Instance.debug_map_y;
			DataManager.LoadData.LastShape = SingletonMonoBehaviour<UtilManager>.Instance.debug_player_image;
			DataManager.LoadData.LastMusic = SingletonMonoBehaviour<UtilManager>.Instance.debug_music;
		}
		else if (CurrentState.IsNewGame)
		{
			// New-game defaults: chapter 1, map 109 at grid (5,5), no music (-1), not in an
			// interlude.
			DataManager.LoadData.LastGameSection = 0;
			DataManager.LoadData.LastGameChapter = 1;
			DataManager.LoadData.LastMapTitle = string.Empty;
			DataManager.LoadData.LastMapId = 109;
			DataManager.LoadData.LastGridPositionX = 5;
			DataManager.LoadData.LastGridPositionY = 5;
			DataManager.LoadData.LastRotate = 0;
			DataManager.LoadData.LastShape = 0;
			DataManager.LoadData.LastMusic = -1;
			DataManager.LoadData.IsInterlude = false;
			DataManager.LoadData.LastElevatorState = 0;
			DataManager.LoadData.PlayerWalkSpeed = 0.1f;
		}

		// "WHERE 1" matches every row, so both working tables are emptied completely.
		if (SingletonMonoBehaviour<UtilManager>.Instance.refresh_DB || CurrentState.IsNewGame)
		{
			var sqliteDatabase = new SqliteDatabase(ConstUtil.Game.DB_NAME, false);
			var cmd = "DELETE FROM CurrentMapObj WHERE 1;";
			sqliteDatabase.ExecuteNonQuery(cmd);
			cmd = "DELETE FROM CurrentEvent WHERE 1;";
			sqliteDatabase.ExecuteNonQuery(cmd);
		}

		if (SingletonMonoBehaviour<UtilManager>.Instance.debug_mode)
		{
			// Only in debug mode does this method itself initialize the sound manager and run the
			// size adjustment.
			SingletonMonoBehaviour<SoundManager>.Instance.InitializeSoundManager(0);
			SingletonMonoBehaviour<NonDestoryManager>.Instance.AdjustmentSize();
		}

		// Restores the saved elevator state, which OpenSelectFloorPanel later reads to choose
		// which floor buttons to show.
		SingletonMonoBehaviour<EventManager>.Instance.SetElevatorState(DataManager.LoadData.LastElevatorState);

		// Fills CurrentState's slot use, title and date data, which UpdateSaveSlotText reads
		// straight afterwards.
		SingletonMonoBehaviour<DBManager>.Instance.LoadSaveSlotTextData();
		UpdateSaveSlotText();

		StartMainGame();
	}


	public void StartMainGame()
	{
		//各テキストをアクティブ
		SingletonMonoBehaviour<TalkManager>.Instance.bigPanel.SetActive(true);
		SingletonMonoBehaviour<TalkManager>.Instance.normalPanel.SetActive(true);
		SingletonMonoBehaviour<TalkManager>.Instance.smallPanel.SetActive(true);
		SingletonMonoBehaviour<TalkManager>.Instance.monologuePanel.SetActive(true);
		SingletonMonoBehaviour<TalkManager>.Instance.subPanel.SetActive(true);
		SingletonMonoBehaviour<TalkManager>.Instance.namePanel.SetActive(true);
		SingletonMonoBehaviour<TalkManager>.Instance.subNamePanel.SetActive(true);
		SingletonMonoBehaviour<TalkManager>.Instance.ViewBackLogButton.SetActive(true);

		// The font fit runs while every talk panel and the backlog button are active, between the
		// enable and disable blocks; all of them are hidden again right after.
		SingletonMonoBehaviour<NonDestoryManager>.Instance.FitFontSizeToScreenSize();

		//各テキストを非アクティブ
		SingletonMonoBehaviour<TalkManager>.Instance.bigPanel.SetActive(false);
		SingletonMonoBehaviour<TalkManager>.Instance.normalPanel.SetActive(false);
		SingletonMonoBehaviour<TalkManager>.Instance.smallPanel.SetActive(false);
		SingletonMonoBehaviour<TalkManager>.Instance.monologuePanel.SetActive(false);
		SingletonMonoBehaviour<TalkManager>.Instance.subPanel.SetActive(false);
		SingletonMonoBehaviour<TalkManager>.Instance.namePanel.SetActive(false);
		SingletonMonoBehaviour<TalkManager>.Instance.subNamePanel.SetActive(false);
		SingletonMonoBehaviour<TalkManager>.Instance.ViewBackLogButton.SetActive(false);


		// EventManagerの初期化
		SingletonMonoBehaviour<EventManager>.Instance.InitializeEventManager();

		// 新規スタートなら
		if (SingletonMonoBehaviour<UtilManager>.Instance.debug_mode || CurrentState.IsNewGame)
		{
			// For a new game or debug start, the working event and map-object tables are rebuilt
			// from their source data.
			SingletonMonoBehaviour<DBManager>.Instance.ChangeCurrentEventTable(0);
			SingletonMonoBehaviour<DBManager>.Instance.ChangeCurrentMapObjTable();
		}

		// MapManagerの初期化
		SingletonMonoBehaviour<MapManager>.Instance.InitializeMapManager();

		// 初期位置と画像
		SingletonMonoBehaviour<MapBox>.Instance.LoadMapImage(DataManager.LoadData.LastMapId);
		// The position is reset first, then the object is initialized at the same grid point with
		// the saved rotation. The remaining literal arguments are passed through unchanged.
		SingletonMonoBehaviour<Player>.Instance.mapObject.PositionReset(DataManager.LoadData.LastGridPositionX, DataManager.LoadData.LastGridPositionY);
		SingletonMonoBehaviour<Player>.Instance.mapObject.InitializeObj(1000
			, new Point2(DataManager.LoadData.LastGridPositionX, DataManager.LoadData.LastGridPositionY), true, "プレイヤー", 0, 1, 0, DataManager.LoadData.LastRotate, -1, -1, -1);
		if (DataManager.LoadData.LastShape != 0)
		{
			SingletonMonoBehaviour<Player>.Instance.ChangeImage(DataManager.LoadData.LastShape);
		}

		//音声再生
		if (DataManager.LoadData.LastMusic != -1)
		{
			SingletonMonoBehaviour<SoundManager>.Instance.StartBGM(DataManager.LoadData.LastMusic, 0f, false);
		}

		// 中断再開
		if (! DataManager.LoadData.IsInterlude && ! CurrentState.IsNewGame)
		{
			// The start fade-in runs only when resuming a save that was not made during an
			// interlude.
			StartCoroutine(SingletonMonoBehaviour<EventManager>.Instance.OnGameStartFadein());
		}


		// TapEffect
		if (! CurrentState.IsNewGame)
		{
			// The share-button tap hint plays on every resume, but never on a new game.
			StartCoroutine(TapEffect());
		}

		// マップ開始初回表示イベントが有ればイベント実行
		if (debug_mode || DataManager.LoadData.IsInterlude || CurrentState.IsNewGame)
		{
			// The map's opening event node is addressed by the negated map id; for example, map
			// 109 runs node -109.
			SingletonMonoBehaviour<EventManager>.Instance.ExecuteNewEventNode(-DataManager.LoadData.LastMapId);
		}
	}


	/// <summary>
	/// Used slots show their stored title and date. Empty slots show "no data" with the title's
	/// anchorMin moved to y 0.1, and their date text is left as it is. SaveMethod moves the anchor
	/// back to y 0.5 on the first save into that slot.
	/// </summary>
	private void UpdateSaveSlotText()
	{
		// セーブスロットテキスト読み込み
		for (int i = 0; i < ConstUtil.SaveSlot.MAX_SLOT; i++)
		{
			if (CurrentState.SaveSlotUse[i])
			{
				SavePanelSlotTitle[i].text = CurrentState.SaveSlotTitle[i];
				SavePanelSlotDate[i].text = CurrentState.SaveSlotDate[i];
			}
			else
			{
				SavePanelSlotTitle[i].text = "no data";
				SavePanelSlotTitle[i].GetComponent<RectTransform>().anchorMin = new Vector2(0.1f, 0.1f);
			}
		}
	}


	// ▼▼▼▼ スライドパネル制御
	// パネルが開けるか
	public void PushOpenUI()
	{
		// Menu input is ignored while an event runs or while a menu animation is in progress.
		if (SingletonMonoBehaviour<EventManager>.Instance.state == EventManager.eStatus.Event)
		{
			return;
		}

		if (UiStatus == eUiStatus.Running)
		{
			return;
		}

		//効果音再生
		SingletonMonoBehaviour<SoundManager>.Instance.ButtonSE(AudioEmSeId.SE_CHANGE_DISP);

		// パネルが開閉
		StartCoroutine(PushOpenUICoroutine());
	}

	// パネルの開閉時の制御
	public IEnumerator PushOpenUICoroutine()
	{
		// Close → Open
		if (UiStatus == eUiStatus.Close)
		{
			// Running is set before the animation starts so that repeated taps during the 0.41 s
			// wait are rejected.
			UiStatus = eUiStatus.Running;
			// The player cannot move while the menu is open; both close branches allow movement
			// again.
			SingletonMonoBehaviour<Player>.Instance.mapObject.canMove = MapObject.eMove.denyMove;

			BackColorImage_UIOpenPanel.SetActive(true);
			UIOpenPanel.GetComponent<Animator>().SetBool("openMenu", true);
			SingletonMonoBehaviour<TalkManager>.Instance.textWindowCanvas.gameObject.SetActive(true);
			SingletonMonoBehaviour<TalkManager>.Instance.ViewBackLogButton.SetActive(true);
			SingletonMonoBehaviour<TalkManager>.Instance.ViewBackLogButton.GetComponent<Animator>().SetBool("FadeIn", true);
			// The wait matches the panel animation. The final state is set only after it, which is
			// why the guards check for Running.
			yield return new WaitForSeconds(0.41f);
			UiStatus = eUiStatus.OpenSlidePanel;
		}
		// Open → Close
		else if (UiStatus == eUiStatus.OpenSlidePanel)
		{
			UiStatus = eUiStatus.Running;
			SingletonMonoBehaviour<Player>.Instance.mapObject.canMove = MapObject.eMove.allowMove;

			UIOpenPanel.GetComponent<Animator>().SetBool("openMenu", false);
			SingletonMonoBehaviour<TalkManager>.Instance.ViewBackLogButton.GetComponent<Animator>().SetBool("FadeIn", false);
			// The backlog is marked Close while the slide-out plays, then set to Idle once the
			// canvas is hidden.
			SingletonMonoBehaviour<TalkManager>.Instance.BackLogStatus = TalkManager.eBackLogStatus.Close;
			yield return new WaitForSeconds(0.41f);
			SingletonMonoBehaviour<TalkManager>.Instance.textWindowCanvas.gameObject.SetActive(false);
			SingletonMonoBehaviour<TalkManager>.Instance.ViewBackLogButton.SetActive(false);
			SingletonMonoBehaviour<TalkManager>.Instance.BackLogStatus = TalkManager.eBackLogStatus.Idle;
			BackColorImage_UIOpenPanel.SetActive(false);
			UiStatus = eUiStatus.Close;
		}
		// セーブかロードパネル → Close
		else if (UiStatus == eUiStatus.OpenSavePanel || UiStatus == eUiStatus.OpenLoadPanel)
		{
			// All three animator bools are cleared together, so the panel returns to closed
			// whether it was showing save or load.
			UiStatus = eUiStatus.Running;
			SingletonMonoBehaviour<Player>.Instance.mapObject.canMove = MapObject.eMove.allowMove;

			UIOpenPanel.GetComponent<Animator>().SetBool("openSavePanel", false);
			UIOpenPanel.GetComponent<Animator>().SetBool("openLoadPanel", false);
			UIOpenPanel.GetComponent<Animator>().SetBool("openMenu", false);
			SingletonMonoBehaviour<TalkManager>.Instance.ViewBackLogButton.GetComponent<Animator>().SetBool("FadeIn", false);
			SingletonMonoBehaviour<TalkManager>.Instance.BackLogStatus = TalkManager.eBackLogStatus.Close;
			yield return new WaitForSeconds(0.41f);
			SingletonMonoBehaviour<TalkManager>.Instance.textWindowCanvas.gameObject.SetActive(false);
			SingletonMonoBehaviour<TalkManager>.Instance.ViewBackLogButton.SetActive(false);
			SingletonMonoBehaviour<TalkManager>.Instance.BackLogStatus = TalkManager.eBackLogStatus.Idle;
			BackColorImage_UIOpenPanel.SetActive(false);
			UiStatus = eUiStatus.Close;
		}
	}


	// セーブパネルを開く
	public void PushOpenSavePanelUI()
	{
		if (SingletonMonoBehaviour<EventManager>.Instance.state == EventManager.eStatus.Event)
		{
			return;
		}

		if (UiStatus == eUiStatus.Running)
		{
			return;
		}

		//効果音再生
		SingletonMonoBehaviour<SoundManager>.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);

		StartCoroutine(PushOpenSavePanelUICoroutine());
	}

	// セーブパネル時の制御
	public IEnumerator PushOpenSavePanelUICoroutine()
	{
		// A toggle: it opens the save panel from the slide menu or closes it back to the slide
		// menu. From Close it does nothing.
		if (UiStatus == eUiStatus.OpenSlidePanel)
		{
			UiStatus = eUiStatus.Running;
			UIOpenPanel.GetComponent<Animator>().SetBool("openSavePanel", true);
			yield return new WaitForSeconds(0.41f);
			UiStatus = eUiStatus.OpenSavePanel;
		}
		else if (UiStatus == eUiStatus.OpenSavePanel)
		{
			UiStatus = eUiStatus.Running;
			UIOpenPanel.GetComponent<Animator>().SetBool("openSavePanel", false);
			yield return new WaitForSeconds(0.41f);
			UiStatus = eUiStatus.OpenSlidePanel;
		}
		else if (UiStatus == eUiStatus.OpenLoadPanel)
		{
			UiStatus = eUiStatus.Running;
			// Switching from load to save fires the loadTosave trigger and swaps the two bools in
			// the same frame.
			UIOpenPanel.GetComponent<Animator>().SetTrigger("loadTosave");
			UIOpenPanel.GetComponent<Animator>().SetBool("openLoadPanel", false);
			UIOpenPanel.GetComponent<Animator>().SetBool("openSavePanel", true);
			yield return new WaitForSeconds(0.41f);
			UiStatus = eUiStatus.OpenSavePanel;
		}
	}


	// ロードパネルを開く
	public void PushOpenLoadPanelUI()
	{
		if (SingletonMonoBehaviour<EventManager>.Instance.state == EventManager.eStatus.Event)
		{
			return;
		}

		if (UiStatus == eUiStatus.Running)
		{
			return;
		}

		//効果音再生
		SingletonMonoBehaviour<SoundManager>.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);

		StartCoroutine(PushOpenLoadPanelUICoroutine());
	}

	// ロードパネル時の制御
	public IEnumerator PushOpenLoadPanelUICoroutine()
	{
		// Mirror of the save-panel coroutine with the roles of the load and save bools and the
		// trigger reversed.
		if (UiStatus == eUiStatus.OpenSlidePanel)
		{
			UiStatus = eUiStatus.Running;
			UIOpenPanel.GetComponent<Animator>().SetBool("openLoadPanel", true);
			yield return new WaitForSeconds(0.41f);
			UiStatus = eUiStatus.OpenLoadPanel;
		}
		else if (UiStatus == eUiStatus.OpenLoadPanel)
		{
			UiStatus = eUiStatus.Running;
			UIOpenPanel.GetComponent<Animator>().SetBool("openLoadPanel", false);
			yield return new WaitForSeconds(0.41f);
			UiStatus = eUiStatus.OpenSlidePanel;
		}
		else if (UiStatus == eUiStatus.OpenSavePanel)
		{
			UiStatus = eUiStatus.Running;
			UIOpenPanel.GetComponent<Animator>().SetTrigger("saveToload");
			UIOpenPanel.GetComponent<Animator>().SetBool("openSavePanel", false);
			UIOpenPanel.GetComponent<Animator>().SetBool("openLoadPanel", true);
			yield return new WaitForSeconds(0.41f);
			UiStatus = eUiStatus.OpenLoadPanel;
		}
	}


	// パネルを開いた時
	public void OpenSelectFloorPanel(int i)
	{
		// 0 marks the panel as opened from the left; any other value counts as right.
		if (i == 0)
		{
			SelectFloorPanelStatus = eSelectFloorPanelStatus.LeftOpen;
		}
		else
		{
			SelectFloorPanelStatus = eSelectFloorPanelStatus.RightOpen;
		}

		// Which animator bool opens the panel depends on the elevator state. For a state not
		// listed, no bool is set, but SelectFloorPanelStatus is still changed.
		if (SingletonMonoBehaviour<EventManager>.Instance.elevatorState == EventManager.eElevatorStatus._1_4_)
		{
			SelectFloorPanel.SetBool("1_4Open", true);
		}
		else if (SingletonMonoBehaviour<EventManager>.Instance.elevatorState == EventManager.eElevatorStatus._1_4_5)
		{
			SelectFloorPanel.SetBool("1_4_5Open", true);
		}
		else if (SingletonMonoBehaviour<EventManager>.Instance.elevatorState == EventManager.eElevatorStatus._1_4_B1)
		{
			SelectFloorPanel.SetBool("1_4_B1Open", true);
		}
		else if (SingletonMonoBehaviour<EventManager>.Instance.elevatorState == EventManager.eElevatorStatus._1_4_6_BI)
		{
			SelectFloorPanel.SetBool("1_4_6_B1Open", true);
		}
		else if (SingletonMonoBehaviour<EventManager>.Instance.elevatorState == EventManager.eElevatorStatus._1_4_5_6_BI)
		{
			SelectFloorPanel.SetBool("FullOpen", true);
		}
	}


	// パネル上のボタンを押した時
	public void PushSelectFloorPanel(int i)
	{
		if (SelectFloorPanelStatus == eSelectFloorPanelStatus.Close)
		{
			return;
		}

		// Clears the same bool that OpenSelectFloorPanel set for the current elevator state, which
		// closes the panel.
		if (SingletonMonoBehaviour<EventManager>.Instance.elevatorState == EventManager.eElevatorStatus._1_4_)
		{
			SelectFloorPanel.SetBool("1_4Open", false);
		}
		else if (SingletonMonoBehaviour<EventManager>.Instance.elevatorState == EventManager.eElevatorStatus._1_4_5)
		{
			SelectFloorPanel.SetBool("1_4_5Open", false);
		}
		else if (SingletonMonoBehaviour<EventManager>.Instance.elevatorState == EventManager.eElevatorStatus._1_4_B1)
		{
			SelectFloorPanel.SetBool("1_4_B1Open", false);
		}
		else if (SingletonMonoBehaviour<EventManager>.Instance.elevatorState == EventManager.eElevatorStatus._1_4_6_BI)
		{
			SelectFloorPanel.SetBool("1_4_6_B1Open", false);
		}
		else if (SingletonMonoBehaviour<EventManager>.Instance.elevatorState == EventManager.eElevatorStatus._1_4_5_6_BI)
		{
			SelectFloorPanel.SetBool("FullOpen", false);
		}

		// The button index and side together pick the target map. For example, LeftOpen with i = 2
		// moves to map 132, and RightOpen with i = 2 moves to 133. An index outside 0–4 moves
		// nowhere, but the panel still closes.
		if (SelectFloorPanelStatus == eSelectFloorPanelStatus.LeftOpen)
		{
			if (i == 0)
			{
				SingletonMonoBehaviour<EventManager>.Instance.MapMove(138); // fadeinでステータス変更(DB)
			}
			else if (i == 1)
			{
				SingletonMonoBehaviour<EventManager>.Instance.MapMove(124); // fadeinでステータス変更(DB)
			}
			else if (i == 2)
			{
				SingletonMonoBehaviour<EventManager>.Instance.MapMove(132); // fadeinでステータス変更(DB)
			}
			else if (i == 3)
			{
				SingletonMonoBehaviour<EventManager>.Instance.MapMove(128); // fadeinでステータス変更(DB)
			}
			else if (i == 4)
			{
				SingletonMonoBehaviour<EventManager>.Instance.MapMove(130); // fadeinでステータス変更(DB)
			}
		}
		else if (SelectFloorPanelStatus == eSelectFloorPanelStatus.RightOpen)
		{
			if (i == 0)
			{
				SingletonMonoBehaviour<EventManager>.Instance.MapMove(139); // fadeinでステータス変更(DB)
			}
			else if (i == 1)
			{
				SingletonMonoBehaviour<EventManager>.Instance.MapMove(125); // fadeinでステータス変更(DB)
			}
			else if (i == 2)
			{
				SingletonMonoBehaviour<EventManager>.Instance.MapMove(133); // fadeinでステータス変更(DB)
			}
			else if (i == 3)
			{
				SingletonMonoBehaviour<EventManager>.Instance.MapMove(129); // fadeinでステータス変更(DB)
			}
			else if (i == 4)
			{
				SingletonMonoBehaviour<EventManager>.Instance.MapMove(131); // fadeinでステータス変更(DB)
			}
		}

		// Reset last, so any further presses are ignored until the panel is opened again.
		SelectFloorPanelStatus = eSelectFloorPanelStatus.Close;
	}


	// ▲▲▲▲
	// ▼▼▼▼ 確認パネル制御
	// 確認パネルを開く
	public void PushCheckUI(int i)
	{
		// タイトル呼び出され対応
		if (SingletonMonoBehaviour<EventManager>.Instance.state == EventManager.eStatus.Event && TitleCallStatus == eTitleCallStatus.Normal)
		{
			return;
		}
		// During the title-call prompt, this button always acts as cancel: it runs the cancel
		// callback and clears it, ignoring the slot index.
		if (TitleCallStatus == eTitleCallStatus.Select)
		{
			PushCancelButtonCallback();
			PushCancelButtonCallback = null;
			return;
		}

		if (CheckStatus == eCheckStatus.Running || UiStatus == eUiStatus.Running)
		{
			return;
		}

		// Index 7 is rejected only while the save panel is open; the load panel accepts it.
		if (UiStatus == eUiStatus.OpenSavePanel && i == 7)
		{
			return;
		}

		//効果音再生
		SingletonMonoBehaviour<SoundManager>.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);

		// パネルが開閉
		StartCoroutine(PushCheckUICoroutine(i));
	}

	// 確認パネルの開閉時の制御
	public IEnumerator PushCheckUICoroutine(int i)
	{
		// Close → Open
		if (CheckStatus == eCheckStatus.Close)
		{
			// -1 is tested before UiStatus, so the quit prompt takes priority whatever panel is
			// showing.
			if (i == -1)    //終了パネル
			{
				CheckPanelText.text = "終了します";
				if (CurrentState.Language == "CH")
				{
					CheckPanelText.text = "正在结束游戏";
				}

				PushOKButtonCallback = () =>
				{
					CheckStatus = eCheckStatus.Running;
					StartCoroutine(MoveSceneCoroutine("Start"));
				};
			}

			else if (UiStatus == eUiStatus.OpenLoadPanel)    //ロードパネル
			{
				CheckPanelText.text = "ロードします";
				if (CurrentState.Language == "CH")
				{
					CheckPanelText.text = "正在读取";
				}

				PushOKButtonCallback = () =>
				{
					// OK on an empty slot only closes the dialog; nothing is loaded.
					if (! CurrentState.SaveSlotUse[i])
					{
						StartCoroutine(PushCheckUICoroutine(0));
						return;
					}

					// Copies the chosen save into the working data and reloads Main. The new
					// scene's Start then resumes from these values, since IsNewGame is now false.
					CurrentState.IsNewGame = false;
					SingletonMonoBehaviour<DBManager>.Instance.ReadAndCopySaveData(i);
					SingletonMonoBehaviour<DBManager>.Instance.ReadSaveSlotData(i);

					CheckStatus = eCheckStatus.Running;
					StartCoroutine(MoveSceneCoroutine("Main"));
				};
			}
			else if (UiStatus == eUiStatus.OpenSavePanel)   //セーブパネル
			{
				CheckPanelText.text = "セーブします";
				if (CurrentState.Language == "CH")
				{
					CheckPanelText.text = "正在存储";
				}

				PushOKButtonCallback = () =>
				{
					//セーブ処理
					SaveMethod(i);

					// Blocks the dialog after saving. Every ad path below sets CheckStatus back to
					// Open before calling PushCheckUICoroutine(0), because the close branch runs
					// only from Open.
					CheckStatus = eCheckStatus.Running;

					//広告
					if (! DataManager.LoadData.IsInterlude)
					{
						try
						{
							if (CurrentState.Language == "CH" && Application.platform == RuntimePlatform.Android && SingletonMonoBehaviour<GoogleAdsScript>.Instance.Adview)
							{
								// With Random.value in [0,1], about 25% of saves reach an ad. Of
								// those, about 90% try an interstitial and the rest a reward ad,
								// so roughly 22.5% and 2.5% overall.
								if (UnityEngine.Random.value > 0.75f)
								{
									if (UnityEngine.Random.value > 0.1f)
									{
										//インタースティシャル
										if (SingletonMonoBehaviour<GoogleAdsScript>.Instance.AdviewInterState == GoogleAdsScript.eAdivewStatus.ready)
										{
											// The state is set to disable before showing, so a
											// ready ad cannot be shown twice.
											SingletonMonoBehaviour<GoogleAdsScript>.Instance.AdviewInterState = GoogleAdsScript.eAdivewStatus.disable;
											SingletonMonoBehaviour<GoogleAdsScript>.Instance.ShowAdviewInter();
											CheckStatus = eCheckStatus.Open;
											StartCoroutine(PushCheckUICoroutine(0));
										}
										else
										{
											// When no ad is ready, a ViewInterstitialUnit carrying
											// the dialog-close action is watched by an
											// EventManager coroutine while a new ad is requested.
											ViewInterstitialUnit ad = new ViewInterstitialUnit
											(
												() =>
												{
													CheckStatus = eCheckStatus.Open;
													StartCoroutine(PushCheckUICoroutine(0));
												}, 3);
											StartCoroutine(SingletonMonoBehaviour<EventManager>.Instance.MonitorAdInterstitialFlag(ad));
											SingletonMonoBehaviour<GoogleAdsScript>.Instance.RequestAdviewInter();
										}
									}
									else
									{
										//リワード
										if (SingletonMonoBehaviour<GoogleAdsScript>.Instance.AdviewRewardState == GoogleAdsScript.eAdivewStatus.ready)
										{
											SingletonMonoBehaviour<GoogleAdsScript>.Instance.AdviewRewardState = GoogleAdsScript.eAdivewStatus.disable;
											SingletonMonoBehaviour<GoogleAdsScript>.Instance.ShowAdviewReward();
											CheckStatus = eCheckStatus.Open;
											StartCoroutine(PushCheckUICoroutine(0));
										}
										else
										{
											ViewInterstitialUnit ad = new ViewInterstitialUnit
											(
												() =>
												{
													CheckStatus = eCheckStatus.Open;
													StartCoroutine(PushCheckUICoroutine(0));
												}, 3);
											StartCoroutine(SingletonMonoBehaviour<EventManager>.Instance.MonitorAdInterstitialFlag(ad));
											SingletonMonoBehaviour<GoogleAdsScript>.Instance.RequestAdviewReward();
										}
									}
								}
								else
								{
									// The roughly 75% of saves that skip the ad still go through
									// the same monitored unit before the dialog closes.
									ViewInterstitialUnit ad = new ViewInterstitialUnit
									(
										() =>
										{
											CheckStatus = eCheckStatus.Open;
											StartCoroutine(PushCheckUICoroutine(0));
										}, 3);
									StartCoroutine(SingletonMonoBehaviour<EventManager>.Instance.MonitorAdInterstitialFlag(ad));
								}
							}
							else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
							{
								//インタースティシャル
								SingletonMonoBehaviour<GoogleAdsScript>.Instance.ShowAppLovinInterstitial(() =>
								{
									CheckStatus = eCheckStatus.Open;
									StartCoroutine(PushCheckUICoroutine(0));
								}, () =>
								{
									ViewInterstitialUnit ad = new ViewInterstitialUnit
									(
										() =>
										{
											CheckStatus = eCheckStatus.Open;
											StartCoroutine(PushCheckUICoroutine(0));
										}, 3);
									StartCoroutine(SingletonMonoBehaviour<EventManager>.Instance.MonitorAdInterstitialFlag(ad));
								});
							}
							else
							{
								CheckStatus = eCheckStatus.Open;
								StartCoroutine(PushCheckUICoroutine(0));
							}
						}
						catch
						{
							// Any exception thrown by the ad code still leads to the dialog
							// closing, so CheckStatus does not stay Running.
							Debug.LogWarning("catch NullReferenceException");
							CheckStatus = eCheckStatus.Open;
							StartCoroutine(PushCheckUICoroutine(0));
						}
					}
					else
					{
						CheckStatus = eCheckStatus.Open;
						StartCoroutine(PushCheckUICoroutine(0));
					}
				};
			}

			// The callback is chosen before the panel opens. Opening waits 0.21 s, while closing
			// waits 0.41 s before the backdrop is hidden.
			CheckStatus = eCheckStatus.Running;
			BackColorImage_CheckPanel.SetActive(true);
			CheckPanel.GetComponent<Animator>().SetBool("openCheckPanel", true);
			yield return new WaitForSeconds(0.21f);
			CheckStatus = eCheckStatus.Open;
		}
		// Open → Close
		else if (CheckStatus == eCheckStatus.Open)
		{
			CheckStatus = eCheckStatus.Running;
			CheckPanel.GetComponent<Animator>().SetBool("openCheckPanel", false);
			yield return new WaitForSeconds(0.41f);
			BackColorImage_CheckPanel.SetActive(false);
			CheckStatus = eCheckStatus.Close;
			// Clearing the callback on close means a later OK press with nothing pending only
			// closes the dialog.
			PushOKButtonCallback = null;
		}
	}


	// パネル上SAVEボタンを押した時
	public void SaveMethod(int i, bool autoSaveIsInterlude = false)
	{
		//セーブデータ作成
		var saveName = "第" + DataManager.LoadData.LastGameChapter + "章　" + DataManager.LoadData.LastMapTitle;
		// Date parts are not zero-padded; for example, hour 9 and minute 5 give "9:5".
		var d = DateTime.Now;
		var saveDate = d.Year.ToString()
			+ "/" + d.Month.ToString()
			+ "/" + d.Day.ToString()
			+ " " + d.Hour.ToString()
			+ ":" + d.Minute.ToString();

		SavePanelSlotTitle[i].text = saveName;
		SavePanelSlotDate[i].text = saveDate;
		// The first save into an empty slot moves the title anchor from y 0.1, set by
		// UpdateSaveSlotText, to y 0.5.
		if (! CurrentState.SaveSlotUse[i])
		{
			SavePanelSlotTitle[i].GetComponent<RectTransform>().anchorMin = new Vector2(0.1f, 0.5f);
		}


		// db is 1 when saving during an interlude, or when the caller passes autoSaveIsInterlude;
		// otherwise 0.
		int db = 0;
		if (DataManager.LoadData.IsInterlude || autoSaveIsInterlude)
		{
			db = 1;
		}

		// The grid position and rotation come from the player's live map object, not from the
		// LastGridPosition fields.
		SingletonMonoBehaviour<DBManager>.Instance.WriteSaveSlotData(i, 1, saveName, saveDate, DataManager.LoadData.LastGameSection, DataManager.LoadData.LastGameChapter, SingletonMonoBehaviour<Player>.Instance.mapObject.currentGridPosition.x, SingletonMonoBehaviour<Player>.Instance.mapObject.currentGridPosition.y, DataManager.LoadData.LastMapId, SingletonMonoBehaviour<Player>.Instance.mapObject.rotate, DataManager.LoadData.LastShape, DataManager.LoadData.LastMusic, db, DataManager.LoadData.LastElevatorState);
	}


	// ▲▲▲▲
	// ▼▼▼▼ ダイアログOKボタンエリア
	// ダイアログのOKボタン（セーブ開始処理）
	public void PushOKButton()
	{
		// Like PushCheckUI, OK works during an event only when the title-call flow is active.
		if (SingletonMonoBehaviour<EventManager>.Instance.state == EventManager.eStatus.Event && TitleCallStatus == eTitleCallStatus.Normal)
		{
			return;
		}

		if (CheckStatus == eCheckStatus.Running)
		{
			return;
		}

		//効果音再生
		SingletonMonoBehaviour<SoundManager>.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);

		// With no pending action, OK just closes the dialog.
		if (PushOKButtonCallback == null)
		{
			StartCoroutine(PushCheckUICoroutine(0));
		}
		else
		{
			// The callback is cleared after it runs, so a callback that sets a new
			// PushOKButtonCallback has it removed straight away.
			PushOKButtonCallback();
			PushOKButtonCallback = null;
		}
	}


	//▲▲▲▲▲
	/// TITLE CALL
	public void StartTitleCallSaveMethod()
	{
		// Marks an interlude before the prompt opens. Saves made in this flow therefore get db = 1
		// and skip ads.
		DataManager.LoadData.IsInterlude = true;
		SingletonMonoBehaviour<TalkManager>.Instance.ResetTalkPanel();
		StartCoroutine(StartTitleCallSaveMethodCoroutine());
	}

	/// <summary>
	/// Opens the confirm dialog directly rather than through PushCheckUICoroutine, and sets
	/// TitleCallStatus to Select only after the 0.5 s animation.
	/// </summary>
	public IEnumerator StartTitleCallSaveMethodCoroutine()
	{
		CheckPanelText.text = "ここまでをセーブします";
		if (CurrentState.Language == "CH")
		{
			CheckPanelText.text = "存储目前的进度";
		}

		// Accepting switches to TitleCall, removes the cancel action and opens the save panel in
		// title-call mode.
		PushOKButtonCallback = () =>
		{
			TitleCallStatus = eTitleCallStatus.TitleCall;
			PushCancelButtonCallback = null;
			StartCoroutine(OpenLoadPanelOnTitleCallMethodCoroutine());
		};
		// Cancelling closes the dialog, restores Normal, hides the mini logo, clears the interlude
		// flag and resumes event processing.
		PushCancelButtonCallback = () =>
		{
			StartCoroutine(PushCheckUICoroutine(0));
			PushCancelButtonCallback = null;
			TitleCallStatus = eTitleCallStatus.Normal;
			SingletonMonoBehaviour<EventManager>.Instance.LogoImage_mini.SetBool("view", false);
			DataManager.LoadData.IsInterlude = false;
			SingletonMonoBehaviour<EventManager>.Instance.AdditionalRunEventNode();
		};

		CheckStatus = eCheckStatus.Running;
		BackColorImage_CheckPanel.SetActive(true);
		CheckPanel.GetComponent<Animator>().SetBool("openCheckPanel", true);
		yield return new WaitForSeconds(0.5f);
		TitleCallStatus = eTitleCallStatus.Select;
		CheckStatus = eCheckStatus.Open;
	}

	public IEnumerator OpenLoadPanelOnTitleCallMethodCoroutine()
	{
		// The dialog is closed first; its coroutine needs CheckStatus Open, which the OK press
		// left in place.
		StartCoroutine(PushCheckUICoroutine(0));
		UiStatus = eUiStatus.Running;
		UIOpenPanel.GetComponent<Animator>().SetBool("titleCall", true);
		yield return new WaitForSeconds(0.41f);
		BackColorImage_TitleCall.SetActive(true);
		// Setting OpenSavePanel lets slot presses go through the normal save confirmation. The
		// TitleCall status lets them pass the event guard.
		UiStatus = eUiStatus.OpenSavePanel;
	}


	// パネル上SAVEボタンを押した時
	public void FinishTitleCallSaveMethod()
	{
		StartCoroutine(FinishTitleCallSaveMethodCoroutine());
	}

	public IEnumerator FinishTitleCallSaveMethodCoroutine()
	{
		// UiStatus is Running for the 0.41 s slide-out. Afterwards, the same flags are restored as
		// in the cancel path.
		UiStatus = eUiStatus.Running;
		PushCheckUI(0);
		UIOpenPanel.GetComponent<Animator>().SetBool("titleCall", false);
		BackColorImage_TitleCall.SetActive(false);
		yield return new WaitForSeconds(0.41f);
		UiStatus = eUiStatus.Close;
		TitleCallStatus = eTitleCallStatus.Normal;
		SingletonMonoBehaviour<EventManager>.Instance.LogoImage_mini.SetBool("view", false);
		DataManager.LoadData.IsInterlude = false;
		SingletonMonoBehaviour<EventManager>.Instance.AdditionalRunEventNode();
	}


	// シーン間を移動するときのやつ
	public IEnumerator MoveSceneCoroutine(string name)
	{
		// Fades out the BGM over 1 s and the screen, waits 1.5 s, then loads the scene
		// asynchronously.
		SingletonMonoBehaviour<SoundManager>.Instance.StopBGM(1f, true);
		OverallFadeOutImage.SetBool("fadeout", true);
		yield return new WaitForSeconds(1.5f);
		// Reset so the newly loaded scene fits font and button sizes again.
		CurrentState.didAdjustFontSize = false;    //フォント・ボタンサイズを合わせるための変数
		AsyncOperation loadScene = SceneManager.LoadSceneAsync(name);
		loadScene.allowSceneActivation = true;
		yield return loadScene;
	}


	/// <summary>
	/// After 1.5 s, plays the tap hint on the mini share button, then shows the button 1.15 s
	/// later.
	/// </summary>
	public IEnumerator TapEffect()
	{
		yield return new WaitForSeconds(1.5f);
		ShareButtonMini.SetTrigger("TapEffect");
		yield return new WaitForSeconds(1.15f);
		PushTransparentButton();
	}


	//▲▲▲▲▲
	// Share機能ボタン制御
	public void PushTransparentButton()
	{
		ShareButtonMini.SetTrigger("ViewShareButton");
	}


	public void PushShareGameButton()
	{
		//効果音再生
		SingletonMonoBehaviour<SoundManager>.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);
		StartCoroutine(ShareGameCoroutine(1));
	}

	private IEnumerator ShareGameCoroutine(int i)
	{
		ShareButtonMini.gameObject.SetActive(false);
		yield return null;
		ShareButtonMini.gameObject.SetActive(true);

		// Any old capture is deleted first so that the wait below cannot succeed on a previous
		// file. In the editor, a relative capture name is written under the project folder, so the
		// wait checks the bare file name there.
		string captureDirectory = Application.persistentDataPath;
		string captureFileName = "ScreenShot.png";
		string capturePath = Path.Combine(captureDirectory, captureFileName);
		if (File.Exists(capturePath))
		{
			File.Delete(capturePath);
		}

		//スクリーンショット
		ScreenCapture.CaptureScreenshot(captureFileName);

		//ローディング表示
		Handheld.StartActivityIndicator();

		//スクリーンショットが撮れるまで待機
		yield return new WaitUntil(() => File.Exists(Application.isEditor ? captureFileName : capturePath));

		//ローディング消去
		Handheld.StopActivityIndicator();

		var body = "7年前、ぼくは記憶を失った……"
					+ " でも、たった一つ、あの約束だけが忘れられない――"
					+ " #" + ConstUtil.Game.APP_TITLE
					+ " ";

		// iOS and Android share the text, store link and screenshot; other platforms only show a
		// toast.
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
				SocialConnector.Share(body, ConstUtil.Game.APP_IOS_URL, capturePath);
				break;
			case RuntimePlatform.Android:
				SocialConnector.Share(body, ConstUtil.Game.APP_ARD_URL, capturePath);
				break;
			default:
				Anz.Utils.NativeMessenger.ShowToast("シェアしました");
				break;
		}
	}
}
