using System;
using System.Linq;
using Xunit;

// The title screen (Start scene): one test a job of StartManager
public class TitleTests
{
    const string Db = ConstUtil.Game.DB_NAME;
    /// <summary>
    /// Sets GameState row 0 to 1, which the tests use as the cleared-game state that unlocks the
    /// side story, coins and the review prompt.
    /// </summary>
    const string Clear = "UPDATE GameState SET value1 = 1 WHERE id = 0;";
    const string Coin = "text Canvas/MainUI/CoinText: ";
    const string Review = "text Canvas/MainUI/ReviewMenu/ReviewPanel/";

    // slot 2: chapter 2, section 3 on map 101 at (8, 3) facing 2, shape 2, BGM4; the boy with his talk
    const string Slot2 = "UPDATE SaveSlot SET useData = 1, titleText = '第2章　F棟 一階 ホール', dateText = '2024/5/6 7:08', lastGameSection = 3, lastGameChapter = 2,"
        + " lastPlayerX = 8, lastPlayerY = 3, lastMapId = 101, lastRotate = 2, lastShape = 2, lastMusic = 4, isInterlude = 0, lastElevatorState = 0 WHERE id = 2;"
        + " CREATE TABLE Slot2Event AS SELECT * FROM CurrentEvent; CREATE TABLE Slot2MapObj AS SELECT * FROM CurrentMapObj;"
        + " INSERT INTO Slot2Event VALUES (null, 1002, 101, 1, 0, '男子生徒:0:1:0:0.03:0', 'やあ。');"
        + " INSERT INTO Slot2MapObj VALUES (null, 1002, 101, 2, 2, 0, 2, 7, 0, 0, 0, 99);";

    /// <summary>
    /// Counts whole-line exact matches only, so a line that merely starts with the given text is
    /// not counted.
    /// </summary>
    private static int Count(string output, string line)
    {
        return output.Split('\n').Count(l => l == line);
    }

    /// <summary>
    /// Reads value1 of the first matching row and casts it to int; with no matching row, Rows[0]
    /// throws.
    /// </summary>
    private static int GameState(Run run, ConstUtil.DB.GAME_STATE id)
    {
        return (int)run.Query(Db, "SELECT value1 FROM GameState WHERE id = " + (int)id + ";").Rows[0]["value1"];
    }

    [Fact]
    public void TitleShowsSlotsAndMusicAndAfterAClearTheSideStoryAndCoins()
    {
        var run = new Run().Play("show; click SideStoryButton");
        // A fresh database shows eight slots, all with "no data".
        Assert.Equal(8, run.Shown("text ").Count(l => l.EndsWith(": no data")));
        Assert.Equal("music: BGM0", run.Shown("music: ").Single());
        Assert.Equal(Coin, run.Shown(Coin).Single());
        Assert.Contains("? click SideStoryButton", run.Output);

        run.Sql(Db, Slot2 + Clear + "UPDATE GameState SET value1 = 30 WHERE id = 1;");
        run.Play("show; click SideStoryButton");
        // Slot 2 now has data, so one fewer slot reads "no data": 8 becomes 7.
        Assert.Equal(7, run.Shown("text ").Count(l => l.EndsWith(": no data")));
        Assert.Contains("text Canvas/MainUI/LoadPanel/Slot2/TitleText: 第2章　F棟 一階 ホール", run.Shown("text "));
        Assert.Contains("text Canvas/MainUI/LoadPanel/Slot2/DateText: 2024/5/6 7:08", run.Shown("text "));
        Assert.DoesNotContain("? click SideStoryButton", run.Output);
        // The coin text carries an escaped \n between the label and the amount.
        Assert.Equal(Coin + "所持コイン\\n30coin", run.Shown(Coin).Single());
        Assert.Equal("music: BGM0", run.Shown("music: ").Single());
    }

    [Fact]
    public void PanelsOpenAndCloseAndPressesWhileOneRunsAreIgnored()
    {
        // Six pushes in all, most of them made while a panel animation is still running.
        var run = new Run().Play("StartManager.PushOpenLoadPanel; StartManager.PushClosePanel; StartManager.PushOpenMenuPanel; show; "
            + "wait 0.5; StartManager.PushOpenMenuPanel; StartManager.PushClosePanel; StartManager.PushOpenMenuPanel; wait 0.5; show");
        Assert.Contains("anim Canvas/MainUI: openLoadPanel=true", run.Output);
        Assert.Equal("anim Canvas/MainUI: openLoadPanel=false", run.Shown("anim Canvas/MainUI:").Single());
        // Only two of the six pushes produce MenuSE2, so presses made during a transition are
        // dropped without a sound.
        Assert.Equal(2, Count(run.Output, "audio: se MenuSE2"));

        run.Play("StartManager.PushOpenMenuPanel; wait 0.5; StartManager.PushOpenSideStoryPanel; StartManager.PushClosePanel; wait 0.5; show; "
            + "StartManager.PushOpenSideStoryPanel; wait 1; StartManager.PushClosePanel; wait 2; show; StartManager.PushClosePanel; wait 2; show");
        // Opening the side story from the menu sets both animator flags in one step.
        Assert.Contains("anim Canvas/MainUI: openMenuPanel=false, OpenSideStoryPanel=true", run.Output);
        Assert.Equal("anim Canvas/MainUI: openMenuPanel=false, OpenSideStoryPanel=false", run.Shown("anim Canvas/MainUI:").Single());
        // one panel sound for each press taken: open and close, twice
        Assert.Equal(4, Count(run.Output, "audio: se MenuSE2"));
    }

    [Fact]
    public void NewGameFadesToMainOnMap109AndRunsTheOpening()
    {
        // The second PushStartGame comes while the fade runs and is ignored, so MenuSE3 plays
        // once. Wait 5 covers the fade and the scene load.
        var run = new Run().Play("StartManager.PushStartGame; StartManager.PushStartGame; show; wait 5; show");
        Assert.Equal(1, Count(run.Output, "audio: se MenuSE3"));
        Assert.Contains("anim Canvas/stagingObj: FadeOut_Black2=set, FadeOut_Black=set", run.Output);
        Assert.Equal("scene: Main", run.Output.Split('\n').Last(l => l.StartsWith("scene: ")));
        // A new game starts at (5, 5) facing 0 with BGM1, and the opening monologue already on
        // screen.
        Assert.Equal("player: (5, 5) facing 0", run.Player);
        Assert.Equal("map: 旧校舎 保健室", run.Shown("map: ").Single());
        Assert.Equal("music: BGM1", run.Shown("music: ").Single());
        Assert.Contains("text TextWindowCanvas/monologuePanel/Text: ……ここは、どこだろう。", run.Shown("text "));
    }

    [Fact]
    public void LoadGameOpensMainAtTheSlotsPlaceAndIgnoresAnEmptySlot()
    {
        var run = new Run();
        run.Sql(Db, Slot2);
        // Slot 1 has no data, so the press stays on Start and plays no sound.
        run.Play("StartManager.PushLoadGame 1; wait 3; show");
        Assert.Equal("scene: Start", run.Shown("scene: ").Single());
        Assert.DoesNotContain("audio: se", run.Output);

        // load slot 2, then save it again in slot 3 to read what the game holds
        run.Play("StartManager.PushLoadGame 2; wait 3; show; UtilManager.PushOpenUI; wait 0.5; UtilManager.PushOpenSavePanelUI; wait 0.5; "
            + "UtilManager.PushCheckUI 3; wait 0.5; UtilManager.PushOKButton; wait 1");
        Assert.Equal("scene: Main", run.Shown("scene: ").Single());
        Assert.Equal("player: (8, 3) facing 2", run.Player);
        Assert.Equal("map: F棟 一階 ホール", run.Shown("map: ").Single());
        Assert.Equal("music: BGM4", run.Shown("music: ").Single());
        // The loaded event row gives the boy's balloon its haveEvent flag.
        Assert.Contains("anim chr_boy(Clone)/BalloonAnim: haveEvent=true", run.Shown("anim "));
        Assert.Equal("やあ。", run.Query(Db, "SELECT mainText FROM CurrentEvent;").Rows.Single()["mainText"]);
        DataRow saved = run.Query(Db, "SELECT * FROM SaveSlot WHERE id = 3;").Rows[0];
        Assert.Equal("第2章　F棟 一階 ホール", saved["titleText"]);
        // Compares, in the listed order, the values seeded into slot 2 (section 3, chapter 2, x 8,
        // y 3, map 101, rotate 2, shape 2, music 4).
        Assert.Equal(new object[] { 3, 2, 8, 3, 101, 2, 2, 4 }, new[] { "lastGameSection", "lastGameChapter", "lastPlayerX", "lastPlayerY",
            "lastMapId", "lastRotate", "lastShape", "lastMusic" }.Select(c => saved[c]).ToArray());
    }

    [Fact]
    public void ReviewAfterAClearGivesCoinsOpensTheStoreAndIsAskedOnce()
    {
        var run = new Run();
        run.Sql(Db, Clear);
        // On Android, a cleared game shows the review panel after about a second. The first left
        // press changes the button to ask for a review, and the second opens the store and grants
        // 50 coins.
        run.Play("wait 1.1; show; StartManager.PushReviewPanelLeftButton; show; StartManager.PushReviewPanelLeftButton; wait 1.1; show", "--platform", "Android");
        Assert.Contains(Review + "LeftButton/ButtonText: 面白かった", run.Output);
        Assert.Contains(Review + "LeftButton/ButtonText: レビューする", run.Output);
        // The panel is closed in the final snapshot.
        Assert.Empty(run.Shown(Review));
        Assert.Equal(Coin + "所持コイン\\n50coin", run.Shown(Coin).Single());
        Assert.Contains("open url: " + ConstUtil.Game.APP_ARD_MARKET_URL, run.Output);
        Assert.Equal(50, GameState(run, ConstUtil.DB.GAME_STATE.COIN));
        Assert.Equal(1, GameState(run, ConstUtil.DB.GAME_STATE.REVIEW));

        run.Play("wait 2; show", "--platform", "Android");
        Assert.DoesNotContain("ReviewMenu", run.Output);
        Assert.Equal(Coin + "所持コイン\\n50coin", run.Shown(Coin).Single());
    }

    [Fact]
    public void ReviewMailAnswerOpensTheMailerAndAReviewOffTheStoresOpensNoUrl()
    {
        var run = new Run();
        run.Sql(Db, Clear);
        // Answering right then left turns the left button into the mail choice, which opens the
        // mailer and gives no coins.
        run.Play("wait 1.1; StartManager.PushReviewPanelRightButton; show; StartManager.PushReviewPanelLeftButton; wait 1.1; show");
        Assert.Contains(Review + "LeftButton/ButtonText: 不満点を\\nメールする", run.Output);
        Assert.Empty(run.Shown(Review));
        string mail = run.Output.Split('\n').Single(l => l.StartsWith("open url: "));
        // The subject and body are URL-escaped, and the body starts with the feedback prompt.
        Assert.StartsWith("open url: " + ConstUtil.Game.PRODUCT_MAIL + "?subject=" + Uri.EscapeDataString(ConstUtil.Game.APP_TITLE + "のフィードバック")
            + "&body=" + Uri.EscapeDataString("不満点・改善点など\n"), mail);
        Assert.Contains(Uri.EscapeDataString("Ver      : " + ConstUtil.Game.APP_VER + "\n"), mail);
        Assert.Equal(0, GameState(run, ConstUtil.DB.GAME_STATE.COIN));

        // Setting GameState row 2 back to 0 brings the review panel back for the next run.
        run.Sql(Db, "UPDATE GameState SET value1 = 0 WHERE id = 2;");
        // On LinuxPlayer the same two left presses still grant 50 coins but open no URL.
        run.Play("wait 1.1; StartManager.PushReviewPanelLeftButton; StartManager.PushReviewPanelLeftButton; wait 1.1; show", "--platform", "LinuxPlayer");
        Assert.Equal(Coin + "所持コイン\\n50coin", run.Shown(Coin).Single());
        Assert.DoesNotContain("open url: ", run.Output);
    }

    [Fact]
    public void ShareTakesAScreenshotThenPostsOrShowsAToast()
    {
        var run = new Run().Play("StartManager.PushTwitterShareButton; wait 0.5; StartManager.PushOtherShareButton; wait 0.5", "--platform", "Android");
        string shot = System.IO.Path.Combine(run.Data, "ScreenShot.png");
        Assert.True(System.IO.File.Exists(shot));
        // Audio lines are dropped, and twitter and share lines are cut to their prefix, so only
        // the order of the steps is compared.
        string[] lines = run.Output.Split('\n').Where(l => !l.StartsWith("audio: ")).ToArray();
        // On Android, each share first writes a screenshot. The twitter post is followed by a
        // failed-authentication toast, and the other share passes the screenshot on.
        Assert.Equal(new[] { "screenshot: " + shot, "twitter: ", "toast: 認証に失敗しました", "screenshot: " + shot, "share: " },
            lines.Where(l => l.Length > 0).Select(l => l.StartsWith("twitter: ") || l.StartsWith("share: ") ? l.Substring(0, l.IndexOf(' ') + 1) : l).ToArray());
        // lines[1] is the full twitter line, which ends with the hashtag title, two spaces, the
        // store URL and the screenshot path.
        Assert.EndsWith("#" + ConstUtil.Game.APP_TITLE + "  " + ConstUtil.Game.APP_ARD_URL + " " + shot, lines[1]);

        run.Play("StartManager.PushTwitterShareButton; wait 0.5; StartManager.PushOtherShareButton; wait 0.5", "--platform", "LinuxPlayer");
        // On LinuxPlayer both buttons still take the screenshot, then only show the shared toast.
        Assert.Equal(new[] { "screenshot: " + shot, "toast: シェアしました", "screenshot: " + shot, "toast: シェアしました" },
            run.Output.Split('\n').Where(l => l.StartsWith("screenshot: ") || l.StartsWith("toast: ") || l.StartsWith("twitter: ") || l.StartsWith("share: ")).ToArray());
    }

    [Fact]
    public void CreditsOpenStandingAndCloseWithTheirButton()
    {
        // After 30 seconds the credits stay on screen until CloseButton closes them, and that
        // click is taken with no "?" line.
        var run = new Run().Play("StartManager.PushOpneCreditButton; wait 30; show; click CloseButton; show");
        Assert.Contains("text Canvas/CreditPanel(Clone)/Credits/CreditsText: " + ConstUtil.Game.APP_TITLE + "\\n\\nThank you for playing!", run.Output);
        Assert.DoesNotContain("? click CloseButton", run.Output);
        Assert.DoesNotContain(run.Shown("text "), l => l.Contains("CreditPanel"));
    }
}
