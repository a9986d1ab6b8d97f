/*
 * Finds a shortest path between two tiles of a Layer2D, moving up, down, left or right. Tiles are
 * numbered y × width + x. Each round takes from open the tile with the fewest steps plus Manhattan
 * distance to the end, ties going to the nearer one, and a tile is final once taken. Tiles on the
 * way must hold 0 or selfId, while the end tile may hold anything. With reverse the search runs
 * from goal to start, and BuildRoute returns the path start-first in both cases.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// ゲームマップ上の最短経路を求める(上下左右の4方向、マンハッタン距離のA*)。
/// </summary>
public class AStar
{
    // 上下左右
    private static readonly int[] dirX = { 0, -1, 1, 0 };
    private static readonly int[] dirY = { -1, 0, 0, 1 };

    /// <summary>
    /// 開始地点から目的地までの経路を求める。
    /// </summary>
    /// <returns>開始地点(0番目)から目的地(最後)までの座標。経路が無ければ空。</returns>
    /// <param name="layer">ゲームマップ</param>
    /// <param name="start">開始地点</param>
    /// <param name="goal">目的地(何が置かれていても経路の終点になる)</param>
    /// <param name="selfId">自分のID(このIDのマスは通れる)</param>
    /// <param name="goalObjId">目的地のID(目的地は値を問わないので特別な扱いはない)</param>
    /// <param name="reverse">逆探索(目的地から開始地点へ探す)</param>
    public List<Point2> StartAStar(Layer2D layer, Point2 start, Point2 goal, int selfId, int goalObjId, bool reverse)
    {
        var route = new List<Point2>();
        if (!layer.IsInside(start.x, start.y) || !layer.IsInside(goal.x, goal.y))
        {
            return route;
        }

        // 探索の起点と終点(逆探索なら入れ替える)
        Point2 from = reverse ? goal : start;
        Point2 to = reverse ? start : goal;

        int width = layer.Width;
        int size = width * layer.Height;
        // Example: with width 10, (3, 2) is index 23, and 23 % 10 and 23 / 10 give it back.
        int fromIndex = from.y * width + from.x;
        int toIndex = to.y * width + to.x;

        // 起点からの歩数(-1：未到達)、1つ前のマス、探索済みか
        int[] cost = new int[size];
        int[] parent = new int[size];
        bool[] closed = new bool[size];
        for (int i = 0; i < size; i++)
        {
            cost[i] = -1;
            parent[i] = -1;
        }

        var open = new List<int>();
        cost[fromIndex] = 0;
        open.Add(fromIndex);

        while (open.Count > 0)
        {
            // 推定コスト(歩数 + 終点までの距離)が最小のマスを選ぶ
            int best = 0;
            // A plain scan over open, so each pick costs one pass over the whole list.
            for (int i = 1; i < open.Count; i++)
            {
                int a = Score(open[i], cost, width, to);
                int b = Score(open[best], cost, width, to);
                if (a < b || (a == b && Distance(open[i], width, to) < Distance(open[best], width, to)))
                {
                    best = i;
                }
            }
            int current = open[best];
            open.RemoveAt(best);

            // The end is tested when it is taken from open, not when it is first reached, so its
            // step count can no longer improve.
            if (current == toIndex)
            {
                return BuildRoute(parent, current, fromIndex, width, reverse);
            }
            closed[current] = true;

            int cx = current % width;
            int cy = current / width;
            for (int d = 0; d < 4; d++)
            {
                int nx = cx + dirX[d];
                int ny = cy + dirY[d];
                if (!layer.IsInside(nx, ny))
                {
                    continue;
                }
                int next = ny * width + nx;
                if (closed[next])
                {
                    continue;
                }

                // 途中のマスは空き(0)か自分自身のみ通れる。終点は値を問わない。
                int tile = layer.Get(nx, ny);
                // Neither end tile is tested: the search's first tile is never checked and its
                // last is exempt, so a route may end on a wall or an object.
                if (next != toIndex && tile != 0 && tile != selfId)
                {
                    continue;
                }

                int nextCost = cost[current] + 1;
                // A tile still in open can get a cheaper parent; it is added to open only when
                // first reached, and closed tiles are never updated.
                if (cost[next] == -1 || nextCost < cost[next])
                {
                    if (cost[next] == -1)
                    {
                        open.Add(next);
                    }
                    cost[next] = nextCost;
                    parent[next] = current;
                }
            }
        }

        // 経路なし
        return route;
    }

    // 歩数 + 終点までのマンハッタン距離
    private int Score(int index, int[] cost, int width, Point2 to)
    {
        return cost[index] + Distance(index, width, to);
    }

    // 終点までのマンハッタン距離
    private int Distance(int index, int width, Point2 to)
    {
        return Math.Abs(index % width - to.x) + Math.Abs(index / width - to.y);
    }

    /// <summary>
    /// 終点から起点へ親をたどり、開始地点が先頭の経路にする。
    /// </summary>
    private List<Point2> BuildRoute(int[] parent, int toIndex, int fromIndex, int width, bool reverse)
    {
        var route = new List<Point2>();
        // Follows parents from the end back to the search's first tile, whose parent is -1; when
        // start equals goal the route is that one point.
        for (int i = toIndex; i != -1; i = parent[i])
        {
            route.Add(new Point2(i % width, i / width));
            if (i == fromIndex)
            {
                break;
            }
        }

        // 通常は目的地から並ぶので反転する。逆探索は開始地点から並んでいる。
        if (!reverse)
        {
            route.Reverse();
        }
        return route;
    }
}
