using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// The in-game menu (UtilManager), title calls, ads, Chinese, the save data and the debug start: one test a job
public class MenuTests
{
    const string DB = ConstUtil.Game.DB_NAME, Origin = ConstUtil.Game.ORIGIN_DB_NAME;
    const string NewGame = "StartManager.PushStartGame; wait 3", Next = "TalkManager.NextTextForTouchPanel; wait 1.5";
    const string Skip = Next + "; " + Next + "; " + Next;   // the opening's 3 lines
    const string OpenSave = "UtilManager.PushOpenUI; wait 0.5; UtilManager.PushOpenSavePanelUI; wait 0.5";
    const string Save = "UtilManager.PushCheckUI {0}; wait 0.5; UtilManager.PushOKButton; wait 1";
    const string Check = "text Canvas/CheckPanel/Text", CheckAnim = "anim Canvas/CheckPanel", Panel = "anim Canvas/UIOpenPanel";
    const string Talk = "text TextWindowCanvas/monologuePanel/Text", Chapter = "text Canvas/startChapter/Text", Monologue = "ぼく:1:3:0:0.03:0";
    const string Logo = "anim Canvas/LogoImage_mini", Share = "anim Canvas/ShareButtonMini", Review = "text Canvas/MainUI/ReviewMenu/ReviewPanel/TitleText";
    static readonly string[] DebugStart = { "--scene", "Main", "--set", "UtilManager.debug_mode=true" };

    // the debug start with more options; "name=value" is a --set of UtilManager's field
    static string[] With(params string[] options)
    {
        return DebugStart.Concat(options.SelectMany(o => o.Contains('=') && !o.Contains('.') ? new[] { "--set", "UtilManager." + o } : new[] { o })).ToArray();
    }

    // map 101's opening (-101, section 0) made of the test's rows (eventType, eventCommand, mainText)
    static Run Opening(params (int type, string command, string text)[] rows)
    {
        var run = new Run();
        run.Sql(Origin, "DELETE FROM EventFlow WHERE eventId = -101;" + string.Concat(rows.Select((r, i) =>
            $"INSERT INTO EventFlow VALUES (-101, 101, {i + 1}, {r.type}, '{r.command}', '{r.text}', '{r.command}', '{r.text}', 0);")));
        return run;
    }

    // slot id in use: chapter 2 on 101 at (8, 8) facing 1, BGM3, elevator 2, with its own event and object
    static void SeedSlot(Run run, int id)
    {
        run.Sql(DB, $"UPDATE SaveSlot SET useData = 1, titleText = '第2章　F棟 一階 ホール', dateText = '2020/1/2 3:4', lastGameSection = 1, lastGameChapter = 2, "
            + $"lastPlayerX = 8, lastPlayerY = 8, lastMapId = 101, lastRotate = 1, lastMusic = 3, lastElevatorState = 2 WHERE id = {id};"
            + $"CREATE TABLE Slot{id}Event AS SELECT * FROM CurrentEvent WHERE 0; INSERT INTO Slot{id}Event VALUES (1, 1002, 101, 1, 0, '男子生徒:0:1:0:0.03:0', '別の話。');"
            + $"CREATE TABLE Slot{id}MapObj AS SELECT * FROM CurrentMapObj WHERE 0; INSERT INTO Slot{id}MapObj VALUES (1, 1002, 101, 3, 8, 0, 2, 7, 0, 0, 0, 99);");
    }

    // what the n-th "show" of the last run printed after "<what>: " ("scene", "text <path>", "anim <path>", "player"...); null: nothing
    static string At(Run run, int n, string what)
    {
        string screen = run.Output.Split("scene: ").Skip(1).ElementAt(n);
        return ("scene: " + screen).Split('\n').Where(l => l.StartsWith(what + ": ", StringComparison.Ordinal)).Select(l => l.Substring(what.Length + 2)).FirstOrDefault();
    }

    static string[] All(Run run, int n, params string[] whats) { return whats.Select(w => At(run, n, w)).ToArray(); }

    static object[] Slot(Run run, int id, params string[] columns)
    {
        DataRow row = run.Query(DB, "SELECT * FROM SaveSlot WHERE id = " + id + ";").Rows[0];
        return columns.Select(c => row[c]).ToArray();
    }

    static object Count(Run run, string db, string from) { return run.Query(db, "SELECT COUNT(*) FROM " + from + ";").Rows[0]["COUNT(*)"]; }

    // a table's rows without their id, one a line
    static string Rows(Run run, string table)
    {
        DataTable t = run.Query(DB, "SELECT * FROM " + table + " ORDER BY id;");
        return string.Join("\n", t.Rows.Select(r => string.Join(",", t.Columns.Skip(1).Select(c => r[c]))));
    }

    [Fact]
    public void MenuOpensClosesAndSwitchesPanelsButNotDuringAnEvent()
    {
        var run = new Run().Play(NewGame + "; " + OpenSave + "; show; " + Skip + "; " + OpenSave + "; show; UtilManager.PushOpenLoadPanelUI; wait 0.5; show; "
            + "UtilManager.PushOpenSavePanelUI; wait 0.5; show; UtilManager.PushOpenUI; wait 0.5; show");
        Assert.Null(At(run, 0, Panel));
        Assert.Equal("openMenu=true, openSavePanel=true", At(run, 1, Panel));
        Assert.Equal("openMenu=true, openSavePanel=false, saveToload=set, openLoadPanel=true", At(run, 2, Panel));
        Assert.Equal("openMenu=true, openSavePanel=true, saveToload=set, openLoadPanel=false, loadTosave=set", At(run, 3, Panel));
        Assert.DoesNotContain("=true", At(run, 4, Panel));
    }

    [Fact]
    public void SaveWritesTheSlotWithItsTablesAndShowsItOnPanelAndTitle()
    {
        var run = Opening((15, "0:3", ""), (31, "2", ""), (1, "1", ""));
        run.Play("wait 2; tap 4 3; wait 3; " + OpenSave + "; UtilManager.PushCheckUI 7; wait 0.5; show; UtilManager.PushCheckUI 2; wait 0.5; show; "
            + "UtilManager.PushOKButton; wait 1; show", DebugStart);
        Assert.Null(At(run, 0, CheckAnim));   // slot 7 is refused
        Assert.Equal("セーブします", At(run, 1, Check));
        Assert.Equal("openCheckPanel=false", At(run, 2, CheckAnim));
        Assert.Equal("第1章　F棟 一階 ホール", At(run, 2, "text Canvas/UIOpenPanel/SlotPanel/Slot2/TitleText"));
        string date = (string)Slot(run, 2, "dateText")[0];
        Assert.Matches("^" + DateTime.Now.ToString("yyyy/M/d") + @" \d{1,2}:\d{1,2}$", date);
        Assert.Equal(new object[] { 1, "第1章　F棟 一階 ホール", 1, 1, 4, 3, 101, 3, 0, 2 }, Slot(run, 2, "useData", "titleText", "lastGameSection",
            "lastGameChapter", "lastPlayerX", "lastPlayerY", "lastMapId", "lastMusic", "isInterlude", "lastElevatorState"));
        Assert.Contains("男子生徒", Rows(run, "Slot2Event"));
        Assert.Equal(Rows(run, "CurrentEvent"), Rows(run, "Slot2Event"));
        Assert.Equal(Rows(run, "CurrentMapObj"), Rows(run, "Slot2MapObj"));

        run.Play("show");
        Assert.Equal("第1章　F棟 一階 ホール", At(run, 0, "text Canvas/MainUI/LoadPanel/Slot2/TitleText"));
        Assert.Equal(date, At(run, 0, "text Canvas/MainUI/LoadPanel/Slot2/DateText"));
    }

    [Fact]
    public void LoadReloadsMainAtTheSlotAndAnEmptySlotOnlyClosesTheDialog()
    {
        var run = new Run();
        SeedSlot(run, 4);
        run.Play(NewGame + "; " + Skip + "; UtilManager.PushOpenUI; wait 0.5; UtilManager.PushOpenLoadPanelUI; wait 0.5; UtilManager.PushCheckUI 3; wait 0.5; show; "
            + "UtilManager.PushOKButton; wait 1; show; " + string.Format(Save, 4) + "; wait 2; show");
        Assert.Equal("ロードします", At(run, 0, Check));
        Assert.Equal("openCheckPanel=false", At(run, 1, CheckAnim));
        Assert.Equal("(5, 5) facing 0", At(run, 1, "player"));
        Assert.Equal("第2章　F棟 一階 ホール", At(run, 1, "text Canvas/UIOpenPanel/SlotPanel/Slot4/TitleText"));
        Assert.Null(At(run, 2, Panel));   // a new scene
        Assert.Equal(new[] { "(8, 8) facing 1", "F棟 一階 ホール", "BGM3" }, All(run, 2, "player", "map", "music"));
        Assert.Equal(Rows(run, "Slot4Event"), Rows(run, "CurrentEvent"));
        Assert.Equal(Rows(run, "Slot4MapObj"), Rows(run, "CurrentMapObj"));
    }

    [Fact]
    public void QuitGoesBackToTheTitle()
    {
        var run = new Run().Play(NewGame + "; " + Skip + "; UtilManager.PushOpenUI; wait 0.5; UtilManager.PushCheckUI -1; wait 0.5; show; UtilManager.PushOKButton; wait 3; show");
        Assert.Equal("終了します", At(run, 0, Check));
        Assert.Equal(new[] { "Start", "BGM0" }, All(run, 1, "scene", "music"));
    }

    [Fact]
    public void TitleCallAsksToSaveAndGoesOnSavedOrNot()
    {
        var rows = new[] { (16, "0", ""), (0, Monologue, "つづき。") };
        var run = Opening(rows).Play("wait 1; show; UtilManager.PushOKButton; wait 1; show; " + string.Format(Save, 3) + "; UtilManager.FinishTitleCallSaveMethod; wait 1; show", DebugStart);
        Assert.Equal("ここまでをセーブします", At(run, 0, Check));
        Assert.Equal("view=true", At(run, 0, Logo));
        Assert.Contains("titleCall=true", At(run, 1, Panel));
        Assert.Null(At(run, 1, Talk));
        Assert.Equal(new[] { "titleCall=false", "view=false", "つづき。" }, All(run, 2, Panel, Logo, Talk));
        Assert.Equal(new object[] { 1, 1 }, Slot(run, 3, "useData", "isInterlude"));

        run = Opening(rows).Play("wait 1; UtilManager.PushCheckUI 0; wait 1; show", DebugStart);
        Assert.Equal(new[] { "view=false", "つづき。" }, All(run, 0, Logo, Talk));
        Assert.Equal(0, Count(run, DB, "SaveSlot WHERE useData = 1"));
    }

    [Fact]
    public void TitleCallsShowAndHideTheChapterTitleAndStart()
    {
        var run = Opening((16, "1:一", ""), (12, "2", ""), (16, "3", ""), (12, "2", ""), (16, "2:二", ""), (16, "4", ""));
        run.Play("wait 1; show; wait 4; show; wait 2; show; wait 3; show; wait 6; show", DebugStart);
        string[] title = { "text Canvas/titleCall/titlecallChapter", "text Canvas/titleCall/titlecallSubTitle", "text Canvas/titleCall/titlecallEnd", Chapter };
        Assert.Equal(new[] { "Chapter1", "一", "", null }, All(run, 0, title));
        Assert.Equal(new string[] { null, null, null, null }, All(run, 1, title));
        Assert.Contains("FadeinLetter2=set", At(run, 1, "anim Canvas/titleCall"));
        Assert.Equal(new[] { "Chapter1", "二", null, null }, All(run, 2, title));
        Assert.Contains("FadeinLetter=set", At(run, 2, "anim Canvas/titleCall"));
        Assert.Equal(new[] { "Chapter1", "二", "", "Chapter1" }, All(run, 3, title));
        Assert.Contains("ViewChapter=set", At(run, 3, "anim Canvas/titleCall"));
        Assert.Null(At(run, 4, Chapter));
    }

    [Fact]
    public void SlotSavedAtTitleCallReplaysTheOpeningAsInterludeUntilTitleCall3()
    {
        var run = Opening((16, "8:3", ""), (12, "30", ""), (0, Monologue, "つづき。"), (16, "3", ""), (12, "30", ""), (0, Monologue, "おわり。"));
        run.Play("wait 1", DebugStart);
        Assert.Equal(new object[] { 1, "第3章　F棟 一階 ホール", 3, 1 }, Slot(run, 7, "useData", "titleText", "lastGameChapter", "isInterlude"));

        run.Play("StartManager.PushOpenLoadPanel; wait 0.5; StartManager.PushLoadGame 7; wait 3; show; " + Next + "; wait 5; show");
        Assert.Equal("つづき。", At(run, 0, Talk));   // its wait skipped
        Assert.Null(At(run, 1, Talk));   // the wait after title call 3 kept
        Assert.DoesNotContain("おわり。", run.Output);
    }

    [Fact]
    public void GameClearFlowsTheCreditsWaitsForATapAndReturnsToTheTitle()
    {
        var run = Opening((16, "6", ""), (16, "7", ""));
        run.Play("wait 5; show; tap 3 3; wait 3; show; wait 20; tap 3 3; wait 3; click SideStoryButton; show", DebugStart);
        Assert.Equal(ConstUtil.Game.APP_TITLE + "\\n\\nThank you for playing!", At(run, 0, "text Canvas/CreditPanel(Clone)/Credits/CreditsText"));
        Assert.Equal(new[] { "Main", "Start" }, new[] { At(run, 1, "scene"), At(run, 2, "scene") });
        Assert.DoesNotContain("? click", run.Output);
        Assert.EndsWith("ゲームは面白かったでしょうか？", At(run, 2, Review));
        Assert.Equal(2, Count(run, DB, "GameState WHERE id IN (0, 2) AND value1 = 1"));   // cleared, review asked
    }

    [Fact]
    public void ShareButtonShowsItselfAndSharesAScreenshot()
    {
        var run = new Run();
        SeedSlot(run, 4);
        run.Play("StartManager.PushOpenLoadPanel; wait 0.5; StartManager.PushLoadGame 4; wait 4.5; show; wait 1.5; show; UtilManager.PushShareGameButton; wait 1");
        Assert.Equal(new[] { "TapEffect=set", "TapEffect=set, ViewShareButton=set" }, new[] { At(run, 0, Share), At(run, 1, Share) });
        Assert.True(File.Exists(Path.Combine(run.Data, "ScreenShot.png")));
        Assert.Contains("toast: シェアしました", run.Output);

        run = new Run().Play(NewGame + "; wait 3; show; UtilManager.PushTransparentButton; show; UtilManager.PushShareGameButton; wait 1", "--platform", "Android");
        Assert.Equal(new[] { null, "ViewShareButton=set" }, new[] { At(run, 0, Share), At(run, 1, Share) });
        Assert.Contains("share: 7年前、ぼくは記憶を失った…… でも、たった一つ、あの約束だけが忘れられない―― #7年後で待ってる  " + ConstUtil.Game.APP_ARD_URL + " " + Path.Combine(run.Data, "ScreenShot.png"), run.Output);
        Assert.DoesNotContain("toast:", run.Output);

        run = new Run().Play(NewGame + "; UtilManager.PushShareGameButton; wait 1", "--platform", "IPhonePlayer");
        Assert.Contains(" " + ConstUtil.Game.APP_IOS_URL + " ", run.Output);
    }

    // title call 5, then a save: each waits for the ad that does not open, then the game goes on
    [Fact]
    public void AdsWaitThenTheGameGoesOn()
    {
        const string play = "wait 1; show; wait 3; show; " + OpenSave + "; UtilManager.PushCheckUI 1; wait 0.5; UtilManager.PushOKButton; wait 1; show; wait 3; show";
        var run = Opening((16, "5", ""), (16, "4", "")).Play(play, With("--platform", "IPhonePlayer"));
        Assert.Equal(new[] { null, "Chapter1", "openCheckPanel=true", "openCheckPanel=false" }, new[] { At(run, 0, Chapter), At(run, 1, Chapter), At(run, 2, CheckAnim), At(run, 3, CheckAnim) });
        Assert.Equal(2, run.Output.Split("ad: ShowAppLovinInterstitial").Length - 1);
        Assert.Equal(1, Slot(run, 1, "useData")[0]);

        // the Adview branch, random inside: what holds on every draw
        run = Opening((16, "5", ""), (16, "4", "")).Play(play, With("--platform", "Android", "--language", "Chinese", "--set", "GoogleAdsScript.Adview=true"));
        Assert.Equal(new[] { "Chapter1", "openCheckPanel=true", "openCheckPanel=false" }, new[] { At(run, 1, Chapter), At(run, 2, CheckAnim), At(run, 3, CheckAnim) });
        Assert.DoesNotContain("ad: ShowAppLovinInterstitial", run.Output);
        Assert.Equal(1, Slot(run, 1, "useData")[0]);
    }

    [Fact]
    public void ChineseTakesTheChEventsDialogAndTitleTexts()
    {
        var run = new Run().Play(NewGame + "; show; " + Skip + "; " + OpenSave + "; UtilManager.PushCheckUI 1; wait 0.5; show", "--language", "Chinese");
        Assert.Equal(new[] { "……这里是哪里？", "正在存储" }, new[] { At(run, 0, Talk), At(run, 1, Check) });

        run = new Run();
        run.Sql(DB, "UPDATE GameState SET value1 = 1 WHERE id = 0; UPDATE GameState SET value1 = 50 WHERE id = 1;");
        run.Play("wait 2; show", "--set", "DataManager.Chinese=true");
        Assert.Equal("感谢您游玩《我在7年后等着你》。\\n\\n这个游戏好玩吗？", At(run, 0, Review));
        Assert.Equal("", At(run, 0, "text Canvas/MainUI/CoinText"));
    }

    [Fact]
    public void SaveDataInPlayerPrefsCarriesOverIsUpdatedOrStartsAfresh()
    {
        var run = new Run().Play(Skip, With("debug_map_x=8", "debug_map_y=8"));
        run.Play("show", "--scene", "Main");
        Assert.Equal(new[] { "(8, 8) facing 0", "F棟 一階 ホール" }, All(run, 0, "player", "map"));

        string prefs = Path.Combine(run.Data, "PlayerPrefs.json");
        Func<JsonNode> saveData = () => JsonNode.Parse((string)JsonNode.Parse(File.ReadAllText(prefs))["SaveData"]);
        JsonNode data = saveData();
        data["SaveDataVersion"] = 6;
        File.WriteAllText(prefs, new JsonObject { ["SaveData"] = data.ToJsonString() }.ToJsonString());
        run.Sql(Origin, "DELETE FROM EventFlow;");
        run.Play("show");
        Assert.Equal(7, (int)saveData()["SaveDataVersion"]);
        Assert.Equal(7, Count(run, Origin, "EventFlow"));

        run.Play("show", "--scene", "Main", "--set", "DataManager.InitializeGameData=true");
        Assert.Equal(new[] { "(5, 5) facing 0", "旧校舎 保健室" }, All(run, 0, "player", "map"));
    }

    [Fact]
    public void DebugStartBeginsWhereTheInspectorSays()
    {
        var run = new Run();
        run.Sql(DB, "INSERT INTO CurrentEvent VALUES (null, -109, 109, 1, 0, 'ぼく:1:3:0:0.03:0', '古い。'); INSERT INTO CurrentMapObj VALUES (null, 1001, 109, 3, 3, 0, 1, 7, 0, 0, 0, 99);");
        run.Play("wait 1; show; " + OpenSave + "; " + string.Format(Save, 0), With("debug_map_id=109", "debug_map_x=8",
            "debug_map_y=8", "debug_game_section=1", "debug_player_image=1", "debug_music=2",
            "refresh_DB=true", "show_grid=true", "hide_map_image=true"));
        Assert.Equal(new[] { "(8, 8) facing 0", "旧校舎 保健室", "BGM2", null }, All(run, 0, "player", "map", "music", Talk));
        Assert.DoesNotContain("chr_girl", run.Output);   // refresh_DB emptied the current tables
        Assert.DoesNotContain("entranceHex", run.Output);   // show_grid: debug tiles in place of the entrance tiles
        Assert.Equal(0, Count(run, DB, "CurrentEvent"));
        Assert.Equal(new object[] { 1, 109, 8, 8, 1, 2 }, Slot(run, 0, "lastGameSection", "lastMapId", "lastPlayerX", "lastPlayerY", "lastShape", "lastMusic"));

        run = new Run().Play(Skip + "; " + Next + "; EventManager.DebugRotateButton 2; " + OpenSave + "; " + string.Format(Save, 0) + "; UtilManager.PushOpenUI; wait 0.5; "
            + "MapManager.RestartMap 101; show", With("debug_map_id=109"));
        Assert.Equal(6, run.Query(DB, "SELECT rotate FROM CurrentMapObj WHERE objId = 1001;").Rows[0]["rotate"]);   // facing 2, +4 with an event
        Assert.Equal("F棟 一階 ホール", At(run, 0, "map"));
        Assert.Contains("anim chr_boy(Clone)/", run.Output);
    }
}
