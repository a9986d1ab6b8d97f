/*
 * Calls TMXLoader, AStar and SqliteDatabase directly, without starting the program. The route
 * tests load map 109's first layer and mark walkers on it with Set. Route runs StartAStar, and
 * AssertWalk checks a route's length, its ends, its single-tile steps and the tiles between the
 * ends. The constructor gives every test its own empty data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the game's classes rest on, called in-process: AStar, SqliteDatabase, TMXLoader
public class RulesTests
{
    public RulesTests()
    {
        // xUnit makes a new instance for each test, so each test gets a fresh folder for the
        // databases.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    }

    // map 109: a wall at x = 7 from y = 2 to 7, open at (7, 1), (7, 8) and (7, 9); (2, 8) walled in; entrance 101 at (10, 5)
    private static Layer2D Map109()
    {
        var loader = new TMXLoader();
        loader.Load("Levels/109");
        return loader.GetLayer(0);
    }

    /// <summary>
    /// selfId is the value of the walker's own tiles, which are passable to him. reverse searches
    /// the other way and gives a route of the same length.
    /// </summary>
    private static List<Point2> Route(Layer2D layer, int sx, int sy, int gx, int gy, int selfId = 1000, bool reverse = false)
    {
        return new AStar().StartAStar(layer, new Point2(sx, sy), new Point2(gx, gy), selfId, 0, reverse);
    }

    // start first, goal last, one step of x or y each, the tiles between free (0) or the walker's own
    private static void AssertWalk(Layer2D layer, List<Point2> route, int sx, int sy, int gx, int gy, int selfId, int steps)
    {
        // The route includes the start, so a route of n steps has n + 1 points.
        Assert.Equal(steps + 1, route.Count);
        Assert.Equal((sx, sy), (route[0].x, route[0].y));
        Assert.Equal((gx, gy), (route[steps].x, route[steps].y));
        for (int i = 1; i <= steps; i++)
        {
            Assert.Equal(1, Math.Abs(route[i].x - route[i - 1].x) + Math.Abs(route[i].y - route[i - 1].y));
            // Only the tiles between the ends are checked, because the goal may hold a wall, an
            // entrance or another walker.
            if (i < steps) Assert.Contains(layer.Get(route[i].x, route[i].y), new[] { 0, selfId });
        }
    }

    [Fact]
    public void TmxLoaderReadsMap109()
    {
        Layer2D layer = Map109();
        Assert.Equal((11, 11), (layer.Width, layer.Height));
        Assert.Equal("旧校舎 保健室", layer.MapTitle);
        Assert.Equal(new[] { 1, 0, 1, 0, 101, 1, 0 }, new[] { layer.Get(0, 0), layer.Get(5, 5), layer.Get(7, 2), layer.Get(2, 8), layer.Get(10, 5), layer.Get(10, 10), layer.Get(9, 9) });
        // Any tile outside the 11 by 11 map reads as -1.
        Assert.Equal(new[] { -1, -1, -1 }, new[] { layer.Get(-1, 0), layer.Get(11, 5), layer.Get(3, 11) });
    }

    [Fact]
    public void AStarTakesTheShortestRouteAroundWallsEitherWay()
    {
        Layer2D layer = Map109();
        layer.Set(5, 5, 1000);
        // The way through the gap at (7,8) is 4 steps across plus 3 down and 3 back up, so 10
        // steps.
        AssertWalk(layer, Route(layer, 5, 5, 9, 5), 5, 5, 9, 5, 1000, 10);
        AssertWalk(layer, Route(layer, 5, 5, 9, 5, reverse: true), 5, 5, 9, 5, 1000, 10);

        // another's tile blocks the near gap, the walker's own does not
        layer.Set(7, 8, 1001);
        // With the gap at (7,8) held by 1001, the route goes round through (7,1) or (7,9), which
        // is 4 + 4 + 4 = 12 steps.
        AssertWalk(layer, Route(layer, 5, 5, 9, 5), 5, 5, 9, 5, 1000, 12);
        layer.Set(7, 8, 1002);
        AssertWalk(layer, Route(layer, 5, 5, 9, 5, 1002), 5, 5, 9, 5, 1002, 10);
    }

    [Fact]
    public void AStarEndsOnTheGoalWhateverItHoldsAndFindsNoneThroughAClosedWall()
    {
        Layer2D layer = Map109();
        layer.Set(3, 3, 1001);
        // The goal tiles in these checks hold another walker, entrance 101 and a wall tile, and
        // each is reached in 2 steps.
        AssertWalk(layer, Route(layer, 5, 3, 3, 3), 5, 3, 3, 3, 1000, 2);
        AssertWalk(layer, Route(layer, 8, 5, 10, 5), 8, 5, 10, 5, 1000, 2);
        AssertWalk(layer, Route(layer, 5, 4, 7, 4, reverse: true), 5, 4, 7, 4, 1000, 2);

        // (2,8) is walled in, so the route comes back empty either way.
        Assert.Empty(Route(layer, 5, 5, 2, 8));
        Assert.Empty(Route(layer, 5, 5, 2, 8, reverse: true));
        layer.Set(7, 1, 1);
        layer.Set(7, 8, 1);
        layer.Set(7, 9, 1);
        // With all three openings walled, no route crosses x = 7.
        Assert.Empty(Route(layer, 5, 5, 9, 5));
    }

    [Fact]
    public void SqliteQueryGivesColumnsAndTypedValuesAndErrorsThrow()
    {
        var db = new SqliteDatabase(ConstUtil.Game.DB_NAME);
        // Columns are named by the SQL text of each select item.
        DataTable count = db.ExecuteQuery("SELECT COUNT(*) FROM SaveSlot;");
        Assert.Equal(new List<string> { "COUNT(*)" }, count.Columns);
        Assert.Equal(ConstUtil.SaveSlot.MAX_SLOT, count.Rows[0]["COUNT(*)"]);

        DataRow row = db.ExecuteQuery("SELECT 2 AS i, 1.5 AS r, 'あ' AS t, NULL AS n;").Rows.Single();
        // The values come back as int, double, string and null.
        Assert.Equal(new object[] { 2, 1.5, "あ", null }, new[] { row["i"], row["r"], row["t"], row["n"] });

        Assert.Throws<SqliteException>(() => db.ExecuteQuery("SELECT * FROM NoTable;"));
        Assert.Throws<SqliteException>(() => db.ExecuteNonQuery("UPDATE SaveSlot SET noColumn = 1;"));
    }

    [Fact]
    public void SqliteTransactionKeepsItsRowsAndOverwriteRemakesTheFile()
    {
        // the game writes its text in double quotes, doubled inside
        var db = new SqliteDatabase(ConstUtil.Game.DB_NAME);
        db.transactionStart();
        // A double-quoted string with "" inside is read as text holding one ".
        db.ExecuteNonQueryEx("INSERT INTO CurrentEvent VALUES (null, 1001, 109, 1, 0, \"少女:0:1:0:0.03:0\", \"「やあ」と\"\"彼女\"\"\");");
        db.ExecuteNonQueryEx("INSERT INTO CurrentEvent VALUES (null, 1001, 109, 2, 1, \"1\", \"\");");
        db.transactionCommit();
        // A new SqliteDatabase sees the committed rows.
        DataTable rows = new SqliteDatabase(ConstUtil.Game.DB_NAME).ExecuteQuery("SELECT orderId, mainText FROM CurrentEvent ORDER BY orderId;");
        Assert.Equal(new object[] { 1, "「やあ」と\"彼女\"", 2, "" }, rows.Rows.SelectMany(r => new[] { r["orderId"], r["mainText"] }).ToArray());

        var origin = new SqliteDatabase(ConstUtil.Game.ORIGIN_DB_NAME);
        int events = (int)origin.ExecuteQuery("SELECT COUNT(*) FROM EventFlow;").Rows[0]["COUNT(*)"];
        origin.ExecuteNonQuery("DELETE FROM EventFlow; CREATE TABLE Extra (a INTEGER);");
        // Passing true remakes the origin file: its EventFlow rows come back and the Extra table
        // is gone, while the game database keeps its rows.
        origin = new SqliteDatabase(ConstUtil.Game.ORIGIN_DB_NAME, true);
        Assert.Equal(events, origin.ExecuteQuery("SELECT COUNT(*) FROM EventFlow;").Rows[0]["COUNT(*)"]);
        Assert.Throws<SqliteException>(() => origin.ExecuteQuery("SELECT * FROM Extra;"));
        Assert.Equal(1, new SqliteDatabase(ConstUtil.Game.DB_NAME).ExecuteQuery("SELECT COUNT(*) FROM CurrentEvent WHERE orderId = 2;").Rows[0]["COUNT(*)"]);
    }
}
