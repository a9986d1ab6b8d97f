/*
 * Drives the built game end to end through Run and checks what it prints and what it saves. Each
 * test seeds the origin or game database with SQL, plays one script of manager calls, taps and
 * waits, then reads the "show" screens in Output or queries the tables afterwards. Seeding has to
 * come before Play, and reading after it, because each Play starts the program once and replaces
 * Output. The helpers at the end turn event rows into EventFlow inserts, cut Output into screens
 * and values, and turn the printed player positions into walks that are checked one tile at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Playing on the map (Main scene): new game, talk, walk, touch, entrance, elevator, event script, walking characters
public class PlayTests
{
    /// <summary>
    /// Game is the database the play reads and writes (CurrentEvent, CurrentMapObj, save slots),
    /// and Origin is the database a new game copies from.
    /// </summary>
    const string Game = ConstUtil.Game.DB_NAME, Origin = ConstUtil.Game.ORIGIN_DB_NAME;
    /// <summary>
    /// Next is the touch that moves a talk or monologue on, and each use is followed by a wait so
    /// the next line has time to appear.
    /// </summary>
    const string Next = "TalkManager.NextTextForTouchPanel";
    // a new game from the title, its opening monologue (3 lines) read to the end
    const string Opening = "StartManager.PushStartGame; wait 3; " + Next + "; wait 1; " + Next + "; wait 1; " + Next + "; wait 1";
    // the menu's save into slot 0
    const string SaveSlot0 = "UtilManager.PushOpenUI; wait 0.5; UtilManager.PushOpenSavePanelUI; wait 0.5; UtilManager.PushCheckUI 0; wait 0.3; UtilManager.PushOKButton; wait 0.5";
    /// <summary>
    /// These options start straight in the Main scene with debug_mode on, so the tests that use
    /// them call no PushStartGame.
    /// </summary>
    static readonly string[] DebugStart = { "--scene", "Main", "--set", "UtilManager.debug_mode=true" };

    [Fact]
    public void NewGameClearsTheTablesCopiesSectionZeroAndRunsTheOpeningOf109()
    {
        // Origin gets a section 1 event and object 7777, and Game gets stale 5555 rows, so the id
        // checks at the end show that a new game keeps neither.
        var run = new Run();
        run.Sql(Origin, "INSERT INTO EventFlow (eventId, mapId, orderId, eventType, eventCommand, mainText, gameSection) VALUES (7777, 109, 1, 33, 'x', '', 1);"
            + "INSERT INTO MapObjFlow VALUES (7777, 109, 1, 1, 0, 1, 3, 0, 0, 0, 99, 1);");
        run.Sql(Game, "INSERT INTO CurrentEvent VALUES (null, 5555, 109, 1, 33, 'old', ''); INSERT INTO CurrentMapObj VALUES (null, 5555, 109, 1, 1, 0, 1, 3, 0, 0, 0, 99);");
        run.Play("StartManager.PushStartGame; wait 3; show");
        Assert.Equal("map: 旧校舎 保健室", run.Shown("map: ").Single());
        Assert.Contains("text Canvas/CurrentMapText: 旧校舎 保健室", run.Shown("text "));
        Assert.Equal("player: (5, 5) facing 0", run.Player);
        Assert.Contains("text TextWindowCanvas/monologuePanel/Text: ……ここは、どこだろう。", run.Shown("text "));
        Assert.Equal("music: BGM1", run.Shown("music: ").Single());
        Assert.Single(run.Shown("anim chr_girl(Clone)/ImageWrap"));
        // There is one id per CurrentEvent row, so an id that repeats stands for several rows of
        // the same event.
        Assert.Equal("-109 -109 -109 -101 -101 1001 1002", Ids(run, "SELECT eventId AS id FROM CurrentEvent ORDER BY eventId"));
        Assert.Equal("1001 1002", Ids(run, "SELECT objId AS id FROM CurrentMapObj ORDER BY objId"));
    }

    [Fact]
    public void TalkStreamsATouchShowsTheLineThenTheNextThenClosesAndTheBacklogListsIt()
    {
        var run = new Run();
        // The opening of map 109 is replaced by a talk whose "//" splits it into two lines,
        // followed by a type 33 row; the map later shows that row's text as its name.
        run.Sql(Origin, Event(-109, 109, 0, "0 先生:0:1:0:0.2:0|おはよう。//今日は晴れだ。", "33 話のあと"));
        run.Play("StartManager.PushStartGame; wait 3; show; " + Next + "; wait 0.1; show; " + Next + "; wait 0.3; show; " + Next + "; wait 0.1; show; TalkManager.ViewBackLog; show; "
            + "TalkManager.CloseBackLog; TalkManager.ViewBackLog; show; TalkManager.CloseBackLog; " + Next + "; show");
        // s[0] to s[6] are the seven shows in script order: mid-stream, after the first touch, the
        // second line mid-stream, after the second touch, the backlog, the reopened backlog, and
        // after the last touch.
        string[] s = Screens(run);
        string text = "text TextWindowCanvas/normalPanel/Text: ", log = "text BackLogCanvas/Viewport/Content/BackLogElement(Clone)/";
        // Only some prefix of the line can be asserted, because how far the text has streamed
        // after 3 s depends on timing.
        Assert.Matches("^「お(は(よう?)?)?$", Value(s[0], text));
        Assert.Equal("先生", Value(s[0], "text TextWindowCanvas/namePanel/Text: "));
        Assert.Equal("「おはよう。」", Value(s[1], text));
        Assert.Matches("^「今(日(は(晴れ?)?)?)?$", Value(s[2], text));
        // a touch while the second line streams shows it whole
        Assert.Equal("「今日は晴れだ。」", Value(s[3], text));
        // the backlog holds every line shown, once
        Assert.Equal(new[] { "先生", "「おはよう。」", "先生", "「今日は晴れだ。」" }, s[4].Split('\n').Where(l => l.StartsWith(log)).Select(l => l.Substring(l.IndexOf(": ") + 2)));
        // Reopening the backlog still lists two lines, so it adds no entries a second time.
        Assert.Equal(2, Regex.Matches(s[5], "BackLogElement\\(Clone\\)/CharaText").Count);
        Assert.DoesNotContain("TextWindowCanvas", s[6]);
        Assert.DoesNotContain("BackLogCanvas", s[6]);
        Assert.Equal("map: 話のあと", run.Shown("map: ").Single());
    }

    [Fact]
    public void TapWalksTheShortestRouteAroundCharactersAndWallsAndNotDuringEventsMenusOrToNowhere()
    {
        // Each show prints the player's tile, so these 25 and 70 shows sample the two walks while
        // they run.
        string shows = string.Concat(Enumerable.Repeat("; show", 25)), more = string.Concat(Enumerable.Repeat("; show", 70));
        // The first three shows come while the opening monologue runs, with the menu opened, and
        // after taps on the walled-in (2,8) and the off-map (20,20). None of them may move the
        // player.
        var run = new Run().Play("StartManager.PushStartGame; wait 3; tap 4 5; wait 1; show; " + Next + "; wait 1; " + Next + "; wait 1; " + Next + "; wait 1; "
            + "UtilManager.PushOpenUI; wait 0.5; tap 4 5; wait 1; UtilManager.PushOpenUI; tap 4 5; wait 1; show; "
            + "tap 2 8; wait 1; tap 20 20; wait 1; show; tap 4 3; wait 1; show; tap 2 3" + shows + "; show; tap 8 5" + more);
        Assert.Contains("text TextWindowCanvas/monologuePanel/Text: ……ここは、どこだろう。", Screens(run)[0]);
        List<(int x, int y)> shown = Positions(run);
        Assert.All(shown.Take(3), p => Assert.Equal((5, 5), p));
        // (4,3) to (2,3) past the girl at (3,3)
        var walk = Walk(shown.Skip(3).Take(27));
        Assert.Equal((4, 3), walk[0]);
        Assert.Equal((2, 3), walk.Last());
        Assert.Equal(5, walk.Count);
        Assert.DoesNotContain((3, 3), walk);
        // (2,3) to (8,5): the wall x = 7, y 2..7 lies between, the way round the top is 12 tiles
        walk = Walk(shown.Skip(29));
        Assert.Equal((2, 3), walk[0]);
        Assert.Equal((8, 5), walk.Last());
        Assert.Equal(13, walk.Count);
    }

    [Fact]
    public void TouchingACharacterStopsThePlayerInFrontTurnsItTakesItsBalloonAndRunsItsTalk()
    {
        // The tap on (3,3) touches the girl, who stands there.
        var run = new Run().Play(Opening + "; tap 3 3; wait 1.5; show; " + Next + "; wait 1; " + Next + "; wait 1; " + SaveSlot0);
        string s = Screens(run)[0];
        Assert.Equal("少女", Value(s, "text TextWindowCanvas/namePanel/Text: "));
        Assert.Equal("「やっと目が覚めたんだね。」", Value(s, "text TextWindowCanvas/normalPanel/Text: "));
        Assert.Contains("anim chr_girl(Clone)/BalloonAnim: haveEvent=false", s);
        var m = Regex.Match(s, @"player: \((\d+), (\d+)\) facing (\d)");
        int x = int.Parse(m.Groups[1].Value), y = int.Parse(m.Groups[2].Value);
        // The player stops on a tile next to the girl, one step away in x or in y.
        Assert.Equal(1, Math.Abs(x - 3) + Math.Abs(y - 3));
        // The player turns toward the girl. From (4,3), for example, Facing(-1, 0) gives 1, which
        // is left.
        Assert.Equal(Facing(3 - x, 3 - y), int.Parse(m.Groups[3].Value));
        // saved: the girl faces the player, no balloon (+4) any more
        var girl = run.Query(Game, "SELECT * FROM Slot0MapObj WHERE objId = 1001").Rows.Single();
        // The girl's facing is the opposite direction: from (4,3), Facing(1, 0) gives 2, which is
        // right.
        Assert.Equal(Facing(x - 3, y - 3), (int)girl["rotate"]);
    }

    [Fact]
    public void TouchingATileSetToTenTimesAnObjectsIdAndMoreRunsThatObjectsEvent()
    {
        var run = new Run();
        // The opening is replaced by one type 29 row on tile (3,4), which is next to the girl at
        // (3,3). A tap on that tile then shows object 1001's talk.
        run.Sql(Origin, Event(-109, 109, 0, "29 3:4:10011"));
        run.Play("StartManager.PushStartGame; wait 3; tap 3 4; wait 1.5; show");
        Assert.Equal("「やっと目が覚めたんだね。」", Value(Screens(run)[0], "text TextWindowCanvas/normalPanel/Text: "));
    }

    [Fact]
    public void EntranceSavesSlot7FadesAndLoadsTheNextMapAtItsTileWithItsOpening()
    {
        // (10,5) is map 109's entrance tile, which leads to map 101.
        var run = new Run().Play(Opening + "; tap 10 5; wait 4; show");
        Assert.Equal("map: F棟 一階 ホール", run.Shown("map: ").Single());
        Assert.Equal("player: (1, 5) facing 2", run.Player);
        Assert.Contains("text TextWindowCanvas/monologuePanel/Text: 広いホールだ。", run.Shown("text "));
        Assert.Contains("anim Canvas/stagingObj: MapMove=set, MapMove2=set", run.Shown("anim "));
        Assert.Single(run.Shown("anim chr_boy(Clone)/ImageWrap"));
        Assert.Empty(run.Shown("anim chr_girl(Clone)"));
        var slot = run.Query(Game, "SELECT * FROM SaveSlot WHERE id = 7").Rows.Single();
        // Slot 7 records map 109 with the player on (9,5), the tile he stood on before stepping
        // onto the entrance.
        Assert.Equal("1 109 9 5 第1章　旧校舎 保健室", string.Join(" ", slot["useData"], slot["lastMapId"], slot["lastPlayerX"], slot["lastPlayerY"], slot["titleText"]));
    }

    [Fact]
    public void ElevatorOpensTheFloorPanelOfTheStateEventSetAndMovesToTheChosenFloor()
    {
        var run = new Run();
        // The opening of map 101 is replaced by a single "31 2" row, and the tap on (7,0) opens
        // the floor panel that row prepared.
        run.Sql(Origin, Event(-101, 101, 0, "31 2"));
        // Choosing floor 1 leaves map 101 for 旧校舎 保健室 with the player on (9,8), and that map's
        // opening monologue runs.
        run.Play("tap 7 0; wait 2; show; UtilManager.PushSelectFloorPanel 1; wait 2; show", DebugStart);
        Assert.Contains("anim Canvas/SelectFloorPanel: 1_4_B1Open=true", Screens(run)[0]);
        Assert.Contains("anim Canvas/SelectFloorPanel: 1_4_B1Open=false", run.Shown("anim "));
        Assert.Equal("map: 旧校舎 保健室", run.Shown("map: ").Single());
        Assert.Equal("player: (9, 8) facing 0", run.Player);
        Assert.Contains("text TextWindowCanvas/monologuePanel/Text: ……ここは、どこだろう。", run.Shown("text "));
    }

    [Fact]
    public void EventScriptRunsEveryTypeHandsOnWaitsForATouchAndProgressesSections()
    {
        var run = new Run();
        // 1009 is not on the map: its rows hand on; the volume set stays through the cross-fades
        run.Sql(Origin, Event(-109, 109, 0, "2 1009:5:3:0.05", "14 1009:5:3:0.05", "18 1009:5:3:0.05", "19 1009:5:3:0.05", "24 1009:0:1:0.05",
                "25 1009:0:1:0.05", "9 1009:2", "26 1009:1", "10 1009:0:0.5", "27 1009:0", "28 1009:0:0.5:0.2", "15 5:0.5",
                "15 0:2", "15 3:4", "12 0.2", "12 1", "15 0:3", "12 1.1", "15 0:4", "3 12", "21 0", "21 1", "5 1", "9 1000:2", "26 1000:1", "10 1001:0:0.5",
                "27 1000:0", "8", "6 5:5:0.2", "7 0.2", "2 1000:5:3:0.05", "18 1000:5:5:0.05", "14 1000:6:5:0.05", "12 0.5", "19 1001:3:1:0.05",
                "24 1000:0:1:0.05", "12 0.5", "25 1000:3:1:0.05", "12 0.5", "20 5:5", "28 1000:0:0.5:0.2", "29 9:1:150:1", "30 1", "30 10", "31 2",
                "32 0:四月七日", "16 1:はじまり", "13 1005:8:3:chr_boy:2:少年:3:0:0:0", "11 1001", "23 1000/0:0:5:3:1/2:0:3", "22 0",
                "0 ぼく:1:3:0:0:1|タップした。", "17 1")
            + Event(-109, 109, 1, "4 0:101:3:3:2:-1") + Event(-101, 101, 1, "33 終わりの部屋", "1 2")
            + "INSERT INTO MapObjFlow VALUES (1006, 101, 9, 9, 0, 5, 3, 0, 0, 0, 0, 0), (1007, 101, 9, 2, 0, 4, 3, 0, 0, 0, 99, 1);");
        // ObjName gives types 4 and 5 their prefabs and names: the teacher shows on map 101 and
        // the ghost does not.
        run.Sql(Game, "INSERT INTO ObjName VALUES (4, 'chr_teacher', '先生'), (5, 'chr_ghost', '幽霊');");
        // The 10 s let the script reach the talk that waits, and the tap on (1,1) is the touch
        // that releases it.
        run.Play("StartManager.PushStartGame; wait 10; show; tap 1 1; wait 6; show");
        string s = Screens(run)[0];
        Assert.Contains("audio: play BGM2 volume 0.5", run.Output);
        Assert.Contains("audio: play BGM4 volume 0.5", run.Output);
        Assert.Contains("audio: se SE4", run.Output);
        Assert.Equal("四月七日", Value(s, "text Canvas/dateText: "));
        Assert.Equal("はじまり", Value(s, "text Canvas/titleCall/titlecallSubTitle: "));
        Assert.Contains("anim chr_boy(Clone)/ImageWrap", s);
        Assert.DoesNotContain("chr_girl", s);
        Assert.Contains("player: (5, 3) facing 3", s);
        // Before the touch the talk's monologue panel has not appeared, so the script is still
        // held before it.
        Assert.DoesNotContain("monologuePanel", s);
        // after the touch: the talk, section 1's map move with a fade, its map's opening, section 2
        Assert.Contains("text TextWindowCanvas/monologuePanel/Text: タップした。", run.Shown("text "));
        Assert.Equal("map: 終わりの部屋", run.Shown("map: ").Single());
        Assert.Equal("player: (3, 3) facing 2", run.Player);
        Assert.Contains("FadeOut_Black=set, FadeOut_Black2=set", run.Shown("anim Canvas/stagingObj: ").Single());
        Assert.Single(run.Shown("anim chr_teacher(Clone)/ImageWrap"));
        Assert.Empty(run.Shown("anim chr_ghost(Clone)"));
        Assert.Equal("-109 1001 1002", Ids(run, "SELECT eventId AS id FROM CurrentEvent ORDER BY eventId"));
        // The row left for -109 has type 4, the type of that event's section 1 row.
        Assert.Equal(4, (int)run.Query(Game, "SELECT eventType FROM CurrentEvent WHERE eventId = -109").Rows.Single()["eventType"]);
        // Of the two objects added to map 101, only 1007 is in CurrentMapObj.
        Assert.Equal("1001 1002 1007", Ids(run, "SELECT objId AS id FROM CurrentMapObj ORDER BY objId"));
    }

    [Fact]
    public void WalkingCharacterStaysWhileAnEventRunsWalksToItsTurnTileAndWalksOnAfterItsTalk()
    {
        var run = new Run();
        // Map 101's opening is replaced by a 6 s wait and one "16" row, so slot 7 is saved only
        // after the boy has been walking for 6 s.
        run.Sql(Origin, Event(-101, 101, 0, "12 6", "16 8:1"));
        // The debug start puts the player on (5,3) of map 101. After 8.5 s the tap on (5,4) finds
        // the boy there.
        run.Play("wait 8.5; tap 5 4; wait 0.5; show; " + Next + "; wait 1; " + Next + "; wait 3; " + SaveSlot0,
            DebugStart.Concat(new[] { "--set", "UtilManager.debug_map_x=5", "--set", "UtilManager.debug_map_y=3" }).ToArray());
        // slot 7 saved by the opening after 6 s: the boy had not left (5,8); then he reached (5,4), where the tap found him
        Assert.Equal("5 8", Tile(run, "Slot7MapObj", 1002));
        Assert.Equal("男子生徒", Value(Screens(run)[0], "text TextWindowCanvas/namePanel/Text: "));
        // After his talk the boy walks on, so the save no longer has him on (5,4).
        Assert.NotEqual("5 4", Tile(run, "Slot0MapObj", 1002));
    }

    //----- helpers -----

    // EventFlow rows of one event and section, in order: "eventType eventCommand[|mainText]"
    static string Event(int eventId, int mapId, int section, params string[] rows)
    {
        // The DELETE comes first, so the rows replace that event's section instead of adding to
        // it. orderId is the row's place in the list, counted from 1, and both texts go into
        // single-quoted SQL exactly as written.
        return string.Format("DELETE FROM EventFlow WHERE eventId = {0} AND gameSection = {1};", eventId, section) + string.Concat(rows.Select((row, i) =>
        {
            string[] parts = row.Split('|');
            // The added space gives rows without a command a split point. For "8", space is 1, so
            // the type is "8" and Math.Min makes the command empty.
            int space = (parts[0] + " ").IndexOf(' ');
            // Anything after "|" becomes mainText. For example, "0 ぼく:1:3:0:0:1|タップした。" gives type
            // 0, command "ぼく:1:3:0:0:1" and text "タップした。".
            return string.Format("INSERT INTO EventFlow (eventId, mapId, orderId, eventType, eventCommand, mainText, gameSection) VALUES ({0}, {1}, {2}, {3}, '{4}', '{5}', {6});",
                eventId, mapId, i + 1, parts[0].Substring(0, space), parts[0].Substring(Math.Min(space + 1, parts[0].Length)), parts.Length > 1 ? parts[1] : "", section);
        }));
    }

    static string Ids(Run run, string sql)
    {
        // The query has to name its column id, and the ids are joined with spaces in row order.
        return string.Join(" ", run.Query(Game, sql).Rows.Select(r => r["id"]));
    }

    static string Tile(Run run, string table, int objId)
    {
        // The table name and objId are pasted into the SQL, so table must be a real table name.
        var row = run.Query(Game, "SELECT posX, posY FROM " + table + " WHERE objId = " + objId).Rows.Single();
        return row["posX"] + " " + row["posY"];
    }

    // every show, the scene line cut off
    static string[] Screens(Run run)
    {
        // Element 0 is the output before the first show, and it is dropped.
        return run.Output.Split("scene: ").Skip(1).ToArray();
    }

    static string Value(string screen, string prefix)
    {
        // Single() fails the test unless exactly one line of the screen starts with the prefix.
        return screen.Split('\n').Where(l => l.StartsWith(prefix, StringComparison.Ordinal)).Select(l => l.Substring(prefix.Length)).Single();
    }

    static List<(int x, int y)> Positions(Run run)
    {
        // This collects the positions from every show, in order, across the whole run.
        return Regex.Matches(run.Output, @"player: \((\d+), (\d+)\)").Select(m => (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value))).ToList();
    }

    // the tiles walked (repeats dropped); each step one tile up, down, left or right
    static List<(int x, int y)> Walk(IEnumerable<(int x, int y)> shown)
    {
        var walk = new List<(int x, int y)>();
        // Only back-to-back repeats are dropped, because the walker stays on one tile for several
        // shows; a tile he comes back to later is kept.
        foreach (var p in shown.Where(p => walk.Count == 0 || walk.Last() != p)) walk.Add(p);
        // A tile skipped between two samples makes a step longer than 1 and fails here.
        for (int i = 1; i < walk.Count; i++) Assert.Equal(1, Math.Abs(walk[i].x - walk[i - 1].x) + Math.Abs(walk[i].y - walk[i - 1].y));
        return walk;
    }

    // the facing (0 up, 1 left, 2 right, 3 down) toward a neighbour dx, dy away, as MapObject turns
    static int Facing(int dx, int dy)
    {
        // dx is checked before dy, so a diagonal such as Facing(1, 1) gives 2, not 3.
        return dx > 0 ? 2 : dx < 0 ? 1 : dy > 0 ? 3 : 0;
    }
}
