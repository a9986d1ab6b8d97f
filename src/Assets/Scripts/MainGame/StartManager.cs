/*
 * Runs the title screen. On start it reads saved game state and fills the save-slot labels, then
 * adjusts the layout and shows extras once the game is cleared: the side-story button, the coin
 * count and a one-time review prompt. Panel buttons share a small state machine in UiStatus: each
 * open or close coroutine sets Running, flips a bool on MainUI's Animator, waits out the
 * animation, then sets the resting state, so presses during Running are ignored. Starting or
 * loading a game fades out and loads the "Main" scene. The review panel steps through RevStatus,
 * and the share buttons capture a screenshot before handing it to a native share call.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SWorker;
using Anz.Utils;

public class StartManager : SingletonMonoBehaviour<StartManager> {
    public GameObject MainUI;
    public Canvas BackImageCanvas;

    /// <summary>
    /// Close means no panel is open, so a new one may open. Running blocks the Push handlers while
    /// an animation or scene change is under way. The three Open values tell PushClosePanel which
    /// Animator bool to clear.
    /// </summary>
    public enum eUiStatus { Close, OpenLoadPanel, OpenMenuPanel, OpenSideStoryPanel, Running }
    public eUiStatus UiStatus = eUiStatus.Close;

    /// <summary>
    /// Both arrays are indexed by save slot. UpdateSaveSlotText writes indexes 0 to
    /// ConstUtil.SaveSlot.MAX_SLOT-1, so each array needs at least that many entries.
    /// </summary>
    public Text[] SavePanelSlotTitle;
    public Text[] SavePanelSlotDate;

    public GameObject CreditPanelPref;

    public Text CoinText;

    public GameObject SideStoryButton;
    public GameObject SideStoryLine;

    public Animator stagingObj;
    public Transform ReviewMenu;
    /// <summary>
    /// Close is the value before the panel is first shown; while it is Close, both review button
    /// coroutines do nothing.
    /// </summary>
    public enum eRevStatus { Close = 0, Qinteresting, QReview, QMail }
    public eRevStatus RevStatus = eRevStatus.Close;

    void Start() {
        //games state
        DBManager.Instance.ReadGameState();

        // Cleared so that the IsNewGame guard in PushStartGame starts open on this screen.
        CurrentState.IsNewGame = false;
        //staging obj
        stagingObj.SetTrigger("FadeOut_Black2");

        //sound
        SoundManager.Instance.InitializeSoundManager(0);

        //save game slot state
        DBManager.Instance.LoadSaveSlotTextData();
        // Placed after LoadSaveSlotTextData; the labels are taken from CurrentState.SaveSlotUse,
        // SaveSlotTitle and SaveSlotDate.
        UpdateSaveSlotText();

        //font & line size
        NonDestoryManager.Instance.AdjustmentSize();
        NonDestoryManager.Instance.FitFontSizeToScreenSize();
        FitButtonLineWidthSize();

        //if clear Game, view to sideStory
        if (CurrentState.GameClear) {
            SideStoryButton.SetActive(true);
            SideStoryLine.SetActive(true);
        }

        //bgm
        SoundManager.Instance.StartBGM(AudioEmBGMId.BGM_ED);

        //if game clear, view coin and review menu
        if (CurrentState.GameClear && CurrentState.Coin != 0 && CurrentState.Language != "CH")
        { CoinText.text = "所持コイン\n" + CurrentState.Coin.ToString() + "coin"; }
        // The prompt is shown at most once per stored state: the REVIEW entry is written as 1
        // right away, before the player answers anything.
        if (CurrentState.GameClear && !CurrentState.Review) {
            StartCoroutine(ViewReviewPanelCoroutine());
            DBManager.Instance.WriteGameState((int)ConstUtil.DB.GAME_STATE.REVIEW, 1);
        }
    }

    /// <summary>
    /// Moves the left anchors of the top button block and the underline further left on screens
    /// whose ratio exceeds 9.1. The excess over 9.0 is clamped to 3.0 and scaled linearly. For
    /// example, ratio 10.5 gives an excess of 1.5, so the button anchorMin.x becomes 0.5 - 0.5*0.15
    /// = 0.425 and the underline's becomes 0.4 - 0.5*0.12 = 0.34. At ratio 12 or more they stop at
    /// 0.35 and 0.28. Only x changes; y is kept.
    /// </summary>
    private void FitButtonLineWidthSize() {
        if (CurrentState.screenRatio > 9.1f) {
            Debug.Log("FitButtonLineWidthSize");
            float fitSizeBeyondScreenRatio = CurrentState.screenRatio - 9.0f;
            fitSizeBeyondScreenRatio = fitSizeBeyondScreenRatio > 3.0f ? 3.0f : fitSizeBeyondScreenRatio;
            float topButton_AnchorMinX = 0.5f - (fitSizeBeyondScreenRatio / 3.0f) * 0.15f;
            float underLineObj_AnchorMinX = 0.4f - (fitSizeBeyondScreenRatio / 3.0f) * 0.12f;

            // Both children are found by name under MainUI. If either is renamed, Find returns
            // null and the GetComponent call throws.
            RectTransform topButtonRect = MainUI.transform.Find ("TopButtonObj").GetComponent<RectTransform> ();
            topButtonRect.anchorMin = new Vector2 (topButton_AnchorMinX, topButtonRect.anchorMin.y);
            RectTransform underLineRect = MainUI.transform.Find ("MapUnderLine").GetComponent<RectTransform> ();
            underLineRect.anchorMin = new Vector2 (underLineObj_AnchorMinX, underLineRect.anchorMin.y);
        }
    }

    public void PushStartGame() {
        // Checking both IsNewGame and Running keeps a double tap from starting two scene loads.
        // UiStatus need not be Close, so this also works while a panel is open.
        if (CurrentState.IsNewGame || (UiStatus == eUiStatus.Running)) { return; }
        UiStatus = eUiStatus.Running;
        CurrentState.IsNewGame = true;

        SoundManager.Instance.ButtonSE(AudioEmSeId.SE_MENU_TO_GAME);

        StartCoroutine(MoveSceneCoroutine());
    }
    /// <summary>
    /// Used by both new game and load. The 2.5 s wait lets the fade trigger play before
    /// LoadSceneAsync starts. didAdjustFontSize is cleared before the load. With
    /// allowSceneActivation true, "Main" activates as soon as it finishes loading. UiStatus is left
    /// at Running because this scene is being replaced.
    /// </summary>
    IEnumerator MoveSceneCoroutine() {
        SoundManager.Instance.StopBGM(1.0f, true);

        stagingObj.SetTrigger("FadeOut_Black");
        yield return new WaitForSeconds(2.5f);

        CurrentState.didAdjustFontSize = false;
        AsyncOperation loadScene = SceneManager.LoadSceneAsync("Main");
        loadScene.allowSceneActivation = true;
        yield return loadScene;
    }

    /// <summary>
    /// Opens only from Close, so a panel that is already open must be closed first. The coroutine
    /// checks Close again because it is public and can be started directly.
    /// </summary>
    public void PushOpenLoadPanel() {
        if (UiStatus == eUiStatus.Running) { return; }

        if (UiStatus == eUiStatus.Close) {
            SoundManager.Instance.ButtonSE(AudioEmSeId.SE_CHANGE_DISP);
            StartCoroutine(PushOpenLoadPanelCoroutine());
        }
    }
	/// <summary>
	/// Holds Running for 0.41 s while the Animator plays, then records OpenLoadPanel so the close
	/// coroutine knows which bool to clear.
	/// </summary>
	public IEnumerator PushOpenLoadPanelCoroutine() {
		if (UiStatus == eUiStatus.Close) {
			UiStatus = eUiStatus.Running;

			MainUI.GetComponent<Animator>().SetBool("openLoadPanel", true);
			yield return new WaitForSeconds(0.41f);

			UiStatus = eUiStatus.OpenLoadPanel;
		}
	}

	/// <summary>
	/// Same pattern as the load panel, but it drives the openMenuPanel bool.
	/// </summary>
	public void PushOpenMenuPanel() {
		if (UiStatus == eUiStatus.Running) { return; }

        if (UiStatus == eUiStatus.Close) {
            SoundManager.Instance.ButtonSE(AudioEmSeId.SE_CHANGE_DISP);
            StartCoroutine(PushOpenMenuPanelCoroutine());
        }
    }
	public IEnumerator PushOpenMenuPanelCoroutine() {
		if (UiStatus == eUiStatus.Close) {
			UiStatus = eUiStatus.Running;

			MainUI.GetComponent<Animator>().SetBool("openMenuPanel", true);
			yield return new WaitForSeconds(0.41f);

			UiStatus = eUiStatus.OpenMenuPanel;
		}
	}

	public void PushOpenSideStoryPanel() {
		if (UiStatus == eUiStatus.Running) { return; }

        if (UiStatus == eUiStatus.Close) {
            SoundManager.Instance.ButtonSE(AudioEmSeId.SE_CHANGE_DISP);
            StartCoroutine(PushOpenSideStoryPanelCoroutine());
        }
    }
	/// <summary>
	/// The side-story open waits 2.5 s, longer than the other panels, before recording
	/// OpenSideStoryPanel.
	/// </summary>
	public IEnumerator PushOpenSideStoryPanelCoroutine() {
		if (UiStatus == eUiStatus.Close) {
			UiStatus = eUiStatus.Running;

			MainUI.GetComponent<Animator>().SetBool("OpenSideStoryPanel", true);
			yield return new WaitForSeconds(2.5f);

			UiStatus = eUiStatus.OpenSideStoryPanel;
		}
	}

	/// <summary>
	/// Only Running is rejected here. If nothing is open, the coroutine matches no branch and does
	/// nothing, with no sound.
	/// </summary>
	public void PushClosePanel() {
		if (UiStatus == eUiStatus.Running) { return; }

		StartCoroutine(PushClosePanelCoroutine());
	}
	/// <summary>
	/// Each branch clears the same Animator bool that its open coroutine set. Closing the side
	/// story waits 1.7 s instead of its 2.5 s opening time.
	/// </summary>
	public IEnumerator PushClosePanelCoroutine() {
		if (UiStatus == eUiStatus.OpenLoadPanel) {
            SoundManager.Instance.ButtonSE(AudioEmSeId.SE_CHANGE_DISP);
            UiStatus = eUiStatus.Running;

			MainUI.GetComponent<Animator>().SetBool("openLoadPanel", false);
			yield return new WaitForSeconds(0.41f);

			UiStatus = eUiStatus.Close;

		} else if (UiStatus == eUiStatus.OpenMenuPanel) {
            SoundManager.Instance.ButtonSE(AudioEmSeId.SE_CHANGE_DISP);
            UiStatus = eUiStatus.Running;

			MainUI.GetComponent<Animator>().SetBool("openMenuPanel", false);
			yield return new WaitForSeconds(0.41f);

			UiStatus = eUiStatus.Close;

		}else if (UiStatus == eUiStatus.OpenSideStoryPanel) {
            SoundManager.Instance.ButtonSE(AudioEmSeId.SE_CHANGE_DISP);
            UiStatus = eUiStatus.Running;

			MainUI.GetComponent<Animator>().SetBool("OpenSideStoryPanel", false);
			yield return new WaitForSeconds(1.7f);

			UiStatus = eUiStatus.Close;
		}
	}

	/// <summary>
	/// Empty slots are rejected before the Running check, so tapping one plays no sound. i must be
	/// a valid index into CurrentState.SaveSlotUse. IsNewGame false marks this as a load. The save
	/// data is copied and the slot data read before the scene change starts.
	/// </summary>
	public void PushLoadGame(int i) {
        if (CurrentState.SaveSlotUse[i] == false) { return; }

        if (UiStatus == eUiStatus.Running) { return; }
        CurrentState.IsNewGame = false;
        UiStatus = eUiStatus.Running;

        SoundManager.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);

        //instant copy saveData file 
        DBManager.Instance.ReadAndCopySaveData(i);

        //instant write sqlite save_slot_table use value
        DBManager.Instance.ReadSaveSlotData(i);

        //move to main scene
        StartCoroutine(MoveSceneCoroutine());
    }

    /// <summary>
    /// A used slot shows its stored title and date. An empty slot shows "no data" and moves the
    /// title's anchorMin to (0.1, 0.1); its date text is left as it was.
    /// </summary>
    private void UpdateSaveSlotText() {
        for(int i = 0; i < ConstUtil.SaveSlot.MAX_SLOT; i++) { 
			if (CurrentState.SaveSlotUse[i] == true) {
				SavePanelSlotTitle[i].text = CurrentState.SaveSlotTitle[i];
				SavePanelSlotDate[i].text = CurrentState.SaveSlotDate[i];
			} else {
				SavePanelSlotTitle[i].text = "no data";
				SavePanelSlotTitle[i].GetComponent<RectTransform>().anchorMin = new Vector2(0.1f, 0.1f);
			}
        }
    }

    /// <summary>
    /// Holds Running for one second, which also blocks PushStartGame and the panel buttons. It then
    /// sets Close, shows the review panel and sets its first question.
    /// </summary>
    public IEnumerator ViewReviewPanelCoroutine() {
        UiStatus = eUiStatus.Running;

        yield return new WaitForSeconds(1.0f);

        UiStatus = eUiStatus.Close;

        // Review
        ReviewMenu.gameObject.SetActive(true);
        MainUI.GetComponent<Animator>().SetBool("reviewMenu", true);
        RevStatus = eRevStatus.Qinteresting;
        UpdateReviewPanelText();
    }
    public void PushReviewPanelLeftButton() {
        StartCoroutine(PushReviewPanelLeftButtonCoroutine());
    }
    /// <summary>
    /// Left button. At the first question it moves to the rating question. At the rating question
    /// it writes 50 to the COIN entry, refreshes the coin text, hides the panel after the 1 s close
    /// animation, and opens the store URL on iOS or Android only. At the mail question it hides the
    /// panel and opens the mailer. RevStatus keeps its last value after the panel hides.
    /// </summary>
    public IEnumerator PushReviewPanelLeftButtonCoroutine() {
        if (RevStatus == eRevStatus.Qinteresting) {
            RevStatus = eRevStatus.QReview;
            UpdateReviewPanelText();
        } else if (RevStatus == eRevStatus.QReview) {
            DBManager.Instance.WriteGameState((int)ConstUtil.DB.GAME_STATE.COIN, 50);
            CoinText.text = "所持コイン\n" + CurrentState.Coin.ToString() + "coin";
            MainUI.GetComponent<Animator>().SetBool("reviewMenu", false);
            yield return new WaitForSeconds(1.0f);
            ReviewMenu.gameObject.SetActive(false);

            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    Application.OpenURL(ConstUtil.Game.APP_IOS_MARKET_URL);
                    break;

                case RuntimePlatform.Android:
                    Application.OpenURL(ConstUtil.Game.APP_ARD_MARKET_URL);
                    break;
            }

        } else if (RevStatus == eRevStatus.QMail) {
            MainUI.GetComponent<Animator>().SetBool("reviewMenu", false);
            yield return new WaitForSeconds(1.0f);
            ReviewMenu.gameObject.SetActive(false);

            OpenMailer();
        }
    }
    public void PushReviewPanelRightButton() {
        StartCoroutine(PushReviewPanelRightButtonCoroutine());
    }
    /// <summary>
    /// Right button. At the first question it moves to the mail question. At either later question
    /// it only plays the close animation and hides the panel, with no coins and no mail.
    /// </summary>
    public IEnumerator PushReviewPanelRightButtonCoroutine() {
        if (RevStatus == eRevStatus.Qinteresting) {
            RevStatus = eRevStatus.QMail;
            UpdateReviewPanelText();
        } else if (RevStatus == eRevStatus.QReview) {
            MainUI.GetComponent<Animator>().SetBool("reviewMenu", false);
            yield return new WaitForSeconds(1.0f);
            ReviewMenu.gameObject.SetActive(false);
        } else if (RevStatus == eRevStatus.QMail) {
            MainUI.GetComponent<Animator>().SetBool("reviewMenu", false);
            yield return new WaitForSeconds(1.0f);
            ReviewMenu.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Sets the title and both button labels for the current RevStatus. "CH" selects the Chinese
    /// text and any other language the Japanese. The child paths are looked up under ReviewMenu on
    /// each call.
    /// </summary>
    private void UpdateReviewPanelText () {
        if (RevStatus == eRevStatus.Qinteresting) {
            if (CurrentState.Language == "CH"){
                ReviewMenu.Find("ReviewPanel/TitleText").GetComponent<Text>().text = "感谢您游玩《我在7年后等着你》。\n\n这个游戏好玩吗？";
                ReviewMenu.Find("ReviewPanel/LeftButton/ButtonText").GetComponent<Text>().text = "很好玩";
                ReviewMenu.Find("ReviewPanel/RightButton/ButtonText").GetComponent<Text>().text = "不怎么\n好玩";
            } else {
                ReviewMenu.Find("ReviewPanel/TitleText").GetComponent<Text>().text = "「7年後で待ってる」をプレイして頂きありがとうございます。\n\nゲームは面白かったでしょうか？";
                ReviewMenu.Find("ReviewPanel/LeftButton/ButtonText").GetComponent<Text>().text = "面白かった";
                ReviewMenu.Find("ReviewPanel/RightButton/ButtonText").GetComponent<Text>().text = "あまり\n面白くなかった";
            }
        } else if (RevStatus == eRevStatus.QReview) {
            if (CurrentState.Language == "CH"){
                ReviewMenu.Find("ReviewPanel/TitleText").GetComponent<Text>().text = "谢谢您。\n可以的话，请去应用商店为本游戏打分。\n（打分可得到暂时还没有地方使用的硬币）";
                ReviewMenu.Find("ReviewPanel/LeftButton/ButtonText").GetComponent<Text>().text = "打分";
                ReviewMenu.Find("ReviewPanel/RightButton/ButtonText").GetComponent<Text>().text = "不去打分";
            } else {
                ReviewMenu.Find("ReviewPanel/TitleText").GetComponent<Text>().text = "ありがとうございます。\n良ければアプリストアにてレビューしてもらえないでしょうか。\n（レビューすると今のところ使い道のないコインが貰えます）";
                ReviewMenu.Find("ReviewPanel/LeftButton/ButtonText").GetComponent<Text>().text = "レビューする";
                ReviewMenu.Find("ReviewPanel/RightButton/ButtonText").GetComponent<Text>().text = "レビューしない";
            }
        } else if (RevStatus == eRevStatus.QMail) {
            if (CurrentState.Language == "CH"){
                ReviewMenu.Find("ReviewPanel/TitleText").GetComponent<Text>().text = "谢谢您。\n\n不在意的话，请写下对本游戏不满的地方，和建议改善的地方。";
                ReviewMenu.Find("ReviewPanel/LeftButton/ButtonText").GetComponent<Text>().text = "发邮件告知\n不满之处";
                ReviewMenu.Find("ReviewPanel/RightButton/ButtonText").GetComponent<Text>().text = "不发邮件";
            } else {
                ReviewMenu.Find("ReviewPanel/TitleText").GetComponent<Text>().text = "ありがとうございます。\n\nもし良ければ不満点、改善点などを教えて頂けると嬉しいです。";
                ReviewMenu.Find("ReviewPanel/LeftButton/ButtonText").GetComponent<Text>().text = "不満点を\nメールする";
                ReviewMenu.Find("ReviewPanel/RightButton/ButtonText").GetComponent<Text>().text = "メールしない";
            }
        }
    }

    public void PushTwitterShareButton () {
        SoundManager.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);
		StartCoroutine(ShareGame());
    }
    public void PushOtherShareButton () {
        SoundManager.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);
		StartCoroutine(ShareGame(1));
    }

    /// <summary>
    /// Deleting any old capture first keeps the WaitUntil below from being met by a stale file. The
    /// UI is hidden and one frame is yielded so that the change is rendered before the capture.
    /// Given a bare file name, CaptureScreenshot writes under persistentDataPath on a device but in
    /// the project folder in the editor, which is why the wait checks a different path there.
    /// </summary>
    IEnumerator ShareGame (int buttonNo = 0) {
        //screenShot
		string captureDirectory = Application.persistentDataPath;
		string captureFileName = "ScreenShot.png";
		string capturePath = Path.Combine(captureDirectory, captureFileName);
		if (File.Exists(capturePath)) { File.Delete(capturePath); }

        //UI hide
        HideAndViewUibutton(0);

        yield return null;
        ScreenCapture.CaptureScreenshot(captureFileName);

        //loading view
        Handheld.StartActivityIndicator();
        // Polls every frame until the file appears; there is no timeout.
        yield return new WaitUntil(() => File.Exists(Application.isEditor ? captureFileName : capturePath));
        Handheld.StopActivityIndicator();

        //UI View
        HideAndViewUibutton(1);

        //social share
        string body = "7年前、ぼくは記憶を失った…… でも、たった一つ、あの約束だけが忘れられない―― #" + ConstUtil.Game.APP_TITLE + " ";
        // buttonNo 0 posts through SocialWorker, which reports back through OnResultSWorker.
        // buttonNo 1 uses SocialConnector, which reports no result. Other platforms only show a
        // toast.
        if (buttonNo == 0) {
            switch (Application.platform) {
                case RuntimePlatform.IPhonePlayer: 
                    SocialWorker.PostTwitter(body, ConstUtil.Game.APP_IOS_URL, capturePath, OnResultSWorker);
                    break;

                case RuntimePlatform.Android:
                    SocialWorker.PostTwitter(body, ConstUtil.Game.APP_ARD_URL, capturePath, OnResultSWorker);
                    break;

                default:
                    NativeMessenger.ShowToast("シェアしました");
                    break;
            }
        } else if (buttonNo == 1) {
            switch (Application.platform) {
                case RuntimePlatform.IPhonePlayer: 
                    SocialConnector.Share(body, ConstUtil.Game.APP_IOS_URL, capturePath);
                    // yield break skips the toast below, so that toast is reached only on
                    // platforms other than iOS and Android.
                    yield break;

                case RuntimePlatform.Android:
                    SocialConnector.Share(body, ConstUtil.Game.APP_ARD_URL, capturePath);
                    yield break;
            }
			NativeMessenger.ShowToast("シェアしました");
        }
    }

    /// <summary>
    /// 0 sets BackImageCanvas.sortingOrder to 2 and 1 restores it to 0; any other value changes
    /// nothing.
    /// </summary>
    public void HideAndViewUibutton(int i) {
        if (i == 0) {
            BackImageCanvas.sortingOrder = 2;
        } else if (i == 1) {
            BackImageCanvas.sortingOrder = 0;
        }
    }

    /// <summary>
    /// Shows a toast for each of the three listed results; any other value shows nothing.
    /// </summary>
    public void OnResultSWorker(SocialWorkerResult res) {
        switch (res) {
            case SocialWorkerResult.Success: NativeMessenger.ShowToast("シェアしました"); break;
            case SocialWorkerResult.NotAvailable: NativeMessenger.ShowToast("認証に失敗しました"); break;
            case SocialWorkerResult.Error: NativeMessenger.ShowToast("失敗しました"); break;
        }
    }

    /// <summary>
    /// Creates a credits panel under MainUI's parent. Passing false keeps its local layout values.
    /// The first Button found in its children destroys that instance, and each press creates a
    /// fresh one.
    /// </summary>
    public void PushOpneCreditButton() {
        SoundManager.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);
        GameObject CreditPanelIns = Instantiate(CreditPanelPref, MainUI.transform.parent, false);
        CreditPanelIns.GetComponentInChildren<Button>().onClick.AddListener(() => {
            SoundManager.Instance.ButtonSE(AudioEmSeId.SE_SYS_OK);
            Destroy(CreditPanelIns);
            CreditPanelIns = null;
        });

        CreditPanelIns.GetComponent<CreditPanel>().NormalViewing();
    }

    /// <summary>
    /// Builds a feedback mail: a subject, then a body with device model, OS, app version and system
    /// language. Subject and body are each escaped with EscapeDataString, so spaces, newlines and
    /// ampersands survive in the query string appended to PRODUCT_MAIL.
    /// </summary>
    void OpenMailer() {
        //subject
        string subject = ConstUtil.Game.APP_TITLE + "のフィードバック";

        //body
        string body = "";

        //example
        string body0 = "不満点・改善点など\n";

        //debug
        string body1 = "---------以下にOSのVerなどを表示しています---------\n"
                     + "---------必要のない場合削除して下さい---------\n";
        string deviceModel = SystemInfo.deviceModel;

        //combine
        body = body0 + "\n\n" + body1 + "\n";
        body += "Device   : " + deviceModel + "\n";
        body += "OS       : " + SystemInfo.operatingSystem + "\n";
        body += "Ver      : " + ConstUtil.Game.APP_VER + "\n";
        body += "Language : " + Application.systemLanguage.ToString() + "\n";

        //escape
        body = System.Uri.EscapeDataString(body);
        subject = System.Uri.EscapeDataString(subject);

        //mailto
        Application.OpenURL(ConstUtil.Game.PRODUCT_MAIL + "?subject=" + subject + "&body=" + body);
    }
}
