/*
 * Runs a typewriter-style dialogue window. StartTalk picks a panel, font and speed, loads an array
 * of lines and starts a coroutine that reveals the current line one character at a time. Taps go
 * through NextTextForTouchPanel: while a line is still revealing, a tap jumps it to the end; once
 * the line is Done, a tap runs the one-shot callback the coroutine left behind, which either
 * advances to the next line or closes the window and resumes the event through EventManager. The
 * state field, currentLine and BalloonCallBackMethod are shared by these paths. Each line that
 * starts is also appended to a backlog capped at 100 entries, which ViewBackLog turns into rows
 * and CloseBackLog destroys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Text.RegularExpressions;

public class TalkManager : SingletonMonoBehaviour<TalkManager>
{
    #region = public =
    public Canvas textWindowCanvas; // テキストウインドウ表示Canvas　対策：デバッグメニュー表示のためCanvas階層を分けた
    private Text subtitleText; //　表示テキスト
    public Font font0;	//　フォント　Minchou
    public Font font1;	//　フォント　Marugoshic
    public Font font2;	//　フォント　Kaisyocard
    public Font font3;	//　フォント　Numbermarugothic
    public Font fontCH;  // フォント　mincyo
    //　パネル
    public GameObject monologuePanel;
    public GameObject bigPanel;
    public GameObject normalPanel;
    public GameObject smallPanel;
    public GameObject subPanel;
    public GameObject namePanel;
    public GameObject subNamePanel;
    public GameObject ViewBackLogButton; // バックログボタン
    /// <summary>
    /// When true, the coroutine resumes the event as soon as the first line finishes, without
    /// waiting for a tap, and leaves the panels visible. It is cleared there, so it applies to one
    /// StartTalk call only.
    /// </summary>
    private bool notRemovePanel;    // パネルを消さない
    private GameObject currentPanel;   // 表示中の
    private GameObject currentNamePanel;   // 表示中の
    #endregion
    #region = private =
    /// <summary>
    /// -1 means no line is shown. SetNextLine pre-increments, so the first line read is index 0.
    /// </summary>
    private int currentLine = -1; // 現在行
    public string[] scenarios; // 取得したシナリオ
    private string currentText = string.Empty; // 現在の一行
    private float timeUntilDisplay = 0; //　表示にかかる時間
    private float timeElapsed = 1; // 測定開始時間
    /// <summary>
    /// Starting at -1 lets a count of 0 still pass the "greater than" test, so the opening bracket
    /// is written on the first frame.
    /// </summary>
    private int lastUpdateCharacter = -1; // 表示中の文字番号
    private string bracket1; // ( の変数
    private string bracket2; // ) の変数
    /// <summary>
    /// Set only for panel type 3. The unrevealed rest of the line is padded with blanks so the text
    /// keeps its final layout while it reveals.
    /// </summary>
    private bool fillText; // Voiceのテキスト表示を埋める変数
    #endregion
    #region = serializeField =
    [SerializeField, Range(0.001f, 0.3f)]
    float intervalForCharacterDisplay = 0.03f; //表示にかかる時間の秒数
    #endregion

    public eStatus state = eStatus.Idle;    // メソッド処理ステート
    /// <summary>
    /// The button SE plays on the first Done tap that has a callback; after that it stays off until
    /// the next StartTalk.
    /// </summary>
    private bool callSEonNextTouch = true;  // 次のボタン入力を受け入れるかどうか

    #region = BackLog =
    public GameObject BackLogCanvas; // バックログを表示する　バックログの外の画面を暗くするため別Canvasに。
    public GameObject BackLogElementPref; // バックログのPrefab
    /// <summary>
    /// Keys only grow, so removing the oldest entry never reorders the rest.
    /// </summary>
    public SortedDictionary<int, string[]> BackLogDic = new SortedDictionary<int, string[]>(); // バックログの内容を保存しておく [0] 名前、[1] 文章
    public eBackLogStatus BackLogStatus = eBackLogStatus.Idle; // バックログのトークスキップステータス
    public enum eBackLogStatus
    {
        Idle,
        Close,
    }
    #endregion

    public void StartTalk(
        string[] originScenarios = null,  //  配置するシナリオ配列
        string _nameText = "*", //  話者表示テキスト
        string _bracket1 = "「",     //  ( に当たる表記
        string _bracket2 = "」",     //  ) に当たる表記
        int panelType = 1,// パネルの表示方向と解像度
        int fontType = 0, // フォントのタイプ、今回は0~3のフォント。
        float talkSpeed = 0.03f, // 文字表示速度
        bool notRemove = false,  // 最終行までいたら消すかどうか
        bool _callSEonNextTouch = true   // 最終行になったらSEを呼ぶかどうか
    )
    {
        // A null array returns before any state or panel is touched.
        if (originScenarios == null) return;
        bracket1 = _bracket1;
        bracket2 = _bracket2;
        state = eStatus.Stream;
        // A speed of 0 or less starts in PreDone, so the coroutine's first pass shows the whole
        // line at once. The previous interval is kept in that case.
        if (talkSpeed <= 0)
        {
            state = eStatus.PreDone;
        }
        else
        {
            intervalForCharacterDisplay = talkSpeed;
        }

        notRemovePanel = notRemove;
        fillText = false;

        #region PanelType
        // Values other than 0–4 leave currentPanel and currentNamePanel as they were. Type 3
        // (monologue) does not assign a name panel.
        if (panelType == 0)
        {
            currentPanel = bigPanel;
            currentNamePanel = namePanel;
        }
        else if (panelType == 1)
        {
            currentPanel = normalPanel;
            currentNamePanel = namePanel;
        }
        else if (panelType == 2)
        {
            currentPanel = smallPanel;
            currentNamePanel = namePanel;
        }
        else if (panelType == 3)
        {
            currentPanel = monologuePanel;
            fillText = true;
        }
        else if (panelType == 4)
        {
            currentPanel = subPanel;
            currentNamePanel = subNamePanel;
        }
        #endregion
        textWindowCanvas.gameObject.SetActive(true);
        currentPanel.SetActive(true);
        if (panelType != 3)
        {
            currentNamePanel.SetActive(true);
            ViewBackLogButton.SetActive(true); // ひとり会話は名前なし。また文章が長いのでバックログはスキップできるように(バックオーバーフロー対策)
        }
        subtitleText = currentPanel.transform.Find("Text").GetComponent<Text>();
        #region FontType
        if (fontType == 0)
        {
            subtitleText.font = font0;
        }
        else if (fontType == 1)
        {
            subtitleText.font = font1;
        }
        else if (fontType == 2)
        {
            subtitleText.font = font2;
        }
        else if (fontType == 3)
        {
            subtitleText.font = font3;
        }
        #endregion
        #region Language
        // The CH language overrides any fontType choice.
        if (CurrentState.Language == "CH")
        {
            subtitleText.font = fontCH;
        }
        #endregion
        callSEonNextTouch = _callSEonNextTouch;
        if (panelType != 3)
        {
            currentNamePanel.transform.Find("Text").GetComponent<Text>().text = _nameText;
            #region Language
            if (CurrentState.Language == "CH")
            {
                currentNamePanel.transform.Find("Text").GetComponent<Text>().font = fontCH;
            }
            #endregion
        }
        scenarios = originScenarios;
        SetNextLine();
        StartCoroutine(ProgressiveViewSentence());
        InsertTextToBackLog(panelType != 3 ? _nameText : string.Empty, _bracket1 + currentText + _bracket2); // パネルタイプが泡では名前は表示しない
    }

    /// <summary>
    /// Stream becomes PreDone, which completes the reveal. Done runs the pending callback once.
    /// Idle and PreDone taps are ignored.
    /// </summary>
    public void NextTextForTouchPanel()
    {
        if (state == eStatus.Stream)
        {
            state = eStatus.PreDone;
        }
        else if (state == eStatus.Done)
        {
            if (BalloonCallBackMethod != null)
            {
                if (callSEonNextTouch)
                {
                    SoundManager.Instance.ButtonSE(0);
                    callSEonNextTouch = false;
                }

                BalloonCallBackMethod(); // イベント条件の実行
                // The callback's new coroutine always yields before it can finish, so its
                // replacement callback is set later and is not wiped by this line. A second tap
                // before then does nothing.
                BalloonCallBackMethod = null;
            }
        }
    }

    #region ProgressiveViewSentence
    private void SetNextLine()
    {
        currentLine++;
        // Throws if currentLine passes the end of the array. The callback only calls this while
        // currentLine < scenarios.Length - 1.
        currentText = scenarios[currentLine];
        lastUpdateCharacter = -1;
    }
    /// <summary>
    ///  進行形でメッセージを表示
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProgressiveViewSentence()
    {
        // 1文字あたりの表示にかかる時間 ×  文字の数 ＝   全体の文章の表示にかかる時間
        timeUntilDisplay = currentText.Length * intervalForCharacterDisplay;

        // 文字を表示し始めた時間 ＝ テキスト開始時間
        timeElapsed = Time.time;

        // 文章が全部表示されるまでループ
        while (currentText.Length > lastUpdateCharacter)
        {
            // 次のタップを押したら最終行へ
            if (state == eStatus.PreDone)
            {
                // Waits one frame, then leaves the loop so the full line is written below.
                yield return null;
                break;
            }

            //	発言開始からの経過時間 ÷ 表示完了にかかる時間 =（進行中の文タイムを）0～1の割合で出したもの。（プログレスバー的な）
            //     確定した％ * フォントの文字数 = （実際）表示させる文字数
            int displayCharacterCount = (int)(Mathf.Clamp01((Time.time - timeElapsed) / timeUntilDisplay) * currentText.Length);

            //	表示文字数が文字数を超えないように
            if (displayCharacterCount > currentText.Length)
            {
                displayCharacterCount = currentText.Length;
            }

            //	表示文字数が前回の表示文字数を上回っていたら表示を更新する
            if (displayCharacterCount > lastUpdateCharacter)
            {
                if (!fillText)
                {
                    subtitleText.text = bracket1 + currentText.Substring(0, displayCharacterCount); //　"表示文字数分の括弧付きの文"を前回から今回表示する分増やした文字列に設定する
                }
                else
                {
                    // Revealed text plus the rest converted to blanks keeps line breaks and widths
                    // fixed as characters appear.
                    subtitleText.text = bracket1 + currentText.Substring(0, displayCharacterCount) + FillCurrentTextForSpace(currentText.Substring(displayCharacterCount));
                }
                lastUpdateCharacter = displayCharacterCount;//　前回の文字数を置き換える
            }

            yield return null;
        }

        // Only the finished line gets the closing bracket.
        subtitleText.text = bracket1 + currentText + bracket2;

        state = eStatus.Done;

        // The one-shot no-remove path ends the talk right away. It does not reset the panels, so
        // they stay on screen.
        if (notRemovePanel)
        {
            state = eStatus.Idle;
            notRemovePanel = false;
            currentLine = -1;
            EventManager.Instance.AdditionalRunEventNode();
        }
        else
        {
            // More lines left: the callback streams the next one. On the last line, the callback
            // hides everything and resumes the event.
            if (currentLine < scenarios.Length - 1)
            {
                BalloonCallBackMethod = () =>
                {
                    state = eStatus.Stream;
                    SetNextLine();
                    StartCoroutine(ProgressiveViewSentence());
                    // The speaker name is read back from the name panel's Text, since it is not
                    // stored elsewhere. The monologue panel logs an empty name.
                    InsertTextToBackLog(fillText ? string.Empty : currentNamePanel.transform.Find("Text").GetComponent<Text>().text, bracket1 + currentText + bracket2); // 次の行もバックログへ
                };
            }
            else
            {
                BalloonCallBackMethod = () =>
                {
                    ResetTalkPanel();
                    EventManager.Instance.AdditionalRunEventNode();
                };
            }
        }
    }
    #endregion

    #region = tools =
    /// <summary>
    /// Assigned with "=" rather than "+=", so at most one pending continuation exists.
    /// NextTextForTouchPanel invokes it and then nulls it.
    /// </summary>
    event Action BalloonCallBackMethod;                    // 継続処理に入るまで実行されないイベントメソッド作成。
                                                           // 正直callbackメソッドをボタンにアサインで処理してもよかったと後に考えたが、汎用性を考え既存の方法を継続。
                                                           // ボタンにアサインすると、ボタン以外からのイベント挿入は不可。今は行内でない出力の可能性もあるし...と今は考えている。
    /// <summary>
    /// パネルリセット
    /// </summary>
    public void ResetTalkPanel()
    {
        // Hides every panel whichever one was used, and rewinds currentLine so the next StartTalk
        // begins at index 0.
        state = eStatus.Idle;
        textWindowCanvas.gameObject.SetActive(false);
        bigPanel.SetActive(false);
        normalPanel.SetActive(false);
        smallPanel.SetActive(false);
        monologuePanel.SetActive(false);
        subPanel.SetActive(false);
        namePanel.SetActive(false);
        subNamePanel.SetActive(false);
        ViewBackLogButton.SetActive(false);
        currentLine = -1;
    }

    // マッチした半角(ローマ字) or 数字コードを空白に変換し、それ以外のマッチした文字を全角スペースに変換します
    string FillCurrentTextForSpace(string val)
    {
        var result = Regex.Replace(val, @"[0-9a-zA-Z]", " ");
        return Regex.Replace(result, @"[^ \r\n]", "　");
    }
    #endregion

    #region = State = 
    public enum eStatus
    {
        Idle,
        Stream,
        PreDone,//押されたまだ処理が途中
        Done//処理終了
    }
    #endregion

    #region = BackLog =
    void InsertTextToBackLog(string chara, string text)
    {
        // On an empty dictionary the default key is 0, so the first entry gets key 1.
        // SortedDictionary's last entry is the largest key.
        var Lastkey = BackLogDic.LastOrDefault().Key;
        BackLogDic.Add(Lastkey + 1, new string[] { chara, text });
        // Adding the 101st entry removes the smallest key, which is the oldest line.
        if (BackLogDic.Count > 100) // バックログは 100行まで
        {
            BackLogDic.Remove(BackLogDic.First().Key);
        }
    }

    public void ViewBackLog()
    {
        // A Close status blocks opening the backlog.
        if (BackLogStatus == eBackLogStatus.Close)
        {
            return;
        }
        BackLogCanvas.SetActive(true);
        // Rows are created on every open and only destroyed by CloseBackLog, so opening twice
        // without closing duplicates them.
        var ContentTransform = BackLogCanvas.transform.Find(@"Viewport/Content");
        foreach (var item in BackLogDic.Values)
        {
            var obj = Instantiate(BackLogElementPref, ContentTransform, false);
            obj.transform.Find("CharaText").GetComponent<Text>().text = item[0];
            obj.transform.Find("MainText").GetComponent<Text>().text = item[1];
            if (CurrentState.Language == "CH")
            {
                obj.transform.Find("CharaText").GetComponent<Text>().font = SingletonMonoBehaviour<TalkManager>.Instance.fontCH;
                obj.transform.Find("MainText").GetComponent<Text>().font = SingletonMonoBehaviour<TalkManager>.Instance.fontCH;
            }

            // 今回はレイアウト体に弄った。 UI　の自動レイアウトは、自動レイアウト体が子要素のコンポーネント(Image,Text,Button etc…)を**Canvasにアタッチが完了するまでアタッチ状態で待つ**という奇妙挙動が多い
            // なので、今回のようにコードで処理したい時は、、**生成したObjから見て一つ上の親**に操作する属性を変更(Padding Rightなど)し、さらに名他子要素にはレイアウト属性は切る。この2点。
            // 今回は、RectTransformのサイズとかだと画面逆転したときにおかしくなる可能性があり、縦横を参照して数値変換している。
            // 文字長に関係なくレイアウト体が伸びないよう、minWidthを設定する。
            var HorizontalLayout = obj.GetComponent<HorizontalLayoutGroup>();
            // Sizes scale with the screen. For a width of 1920: right padding is 96, spacing is
            // 57, and the minimum widths are 268 and 1497.
            HorizontalLayout.padding.top = (int)(Screen.height * 0.02f);
            HorizontalLayout.padding.right = (int)(Screen.width * 0.05f);
            HorizontalLayout.spacing = (int)(Screen.width * 0.03f);

            obj.transform.Find("CharaText").GetComponent<LayoutElement>().minWidth = (int)(Screen.width * 0.14f);
            obj.transform.Find("MainText").GetComponent<LayoutElement>().minWidth = (int)(Screen.width * 0.78f);
        }
    }

    public void CloseBackLog()
    {
        BackLogCanvas.SetActive(false);
        // Destroying the rows keeps the next ViewBackLog from stacking on top of the old ones.
        foreach (Transform child in BackLogCanvas.transform.Find(@"Viewport/Content"))
        {
            Destroy(child.gameObject);
        }
    }
    #endregion
}
