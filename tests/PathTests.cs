using System;
using System.Collections.Generic;
using ObnoVo;
using Xunit;

public class PathTests
{
    // A 7x7 map made walkable as Map._Init does, with a wall at x = 3 from y = 0 to 5 (an obstacle as
    // Map.AddNodeWalkCost raises it): the path from (0,0) to (6,0) goes round the wall's end step by step,
    // without cutting a corner; a search with a stop (as exploring stops at the first dark grid) ends at the first
    // grid that stops it; with the gap closed there is no path.
    [Fact]
    public void APathGoesRoundAWallAndNoneWhenClosed()
    {
        // The grid keys run 0 to 48; key 6 is the goal (6,0), so keys count along x first, as key
        // = x + 7 * y.
        AStarUtils astar = new AStarUtils(7, 7);
        for (int k = 0; k < 49; k++)
        {
            AStarUnit a = new AStarUnit();
            a.SetCost(1);
            astar.GetNode(k).AddUnit(a);
        }
        // The wall stops at y = 5, so (3,6) is the only way past it, and the path must go through
        // it.
        for (int y = 0; y < 6; y++)
            Block(astar.GetNode(3, y));
        List<int> path = astar.FindGridPathEx(astar.GetNode(0, 0), astar.GetNode(6, 0));
        Assert.NotNull(path);
        Assert.Equal(6, path[path.Count - 1]);
        Assert.Contains(astar.GetNode(3, 6).key, path);
        AStarNode from = astar.GetNode(0, 0);
        foreach (int k in path)
        {
            AStarNode n = astar.GetNode(k);
            Assert.True(n.walkable);
            Assert.True(Math.Abs(n.x - from.x) <= 1 && Math.Abs(n.y - from.y) <= 1);
            // On a diagonal step both grids beside the corner must be walkable, so the path never
            // cuts past a wall's end.
            Assert.True(astar.GetNode(n.x, from.y).walkable && astar.GetNode(from.x, n.y).walkable);
            from = n;
        }
        List<int> stopped = astar.FindGridPath(astar.GetNode(0, 0), astar.GetNode(6, 0), false, (x, y) => y == 6);
        Assert.Equal(6, astar.GetNode(stopped[stopped.Count - 1]).y);
        // The search stops on the first grid with y = 6, before it reaches the goal, so its path
        // is the shorter one.
        Assert.True(stopped.Count < path.Count);
        Block(astar.GetNode(3, 6));
        Assert.Null(astar.FindGridPathEx(astar.GetNode(0, 0), astar.GetNode(6, 0)));
    }

    static void Block(AStarNode node)
    {
        AStarUnit unit = node.GetUnit(0);
        // A cost raised by 1000 is what makes the grid an obstacle. Adding the unit again applies
        // the new cost to the node.
        unit.SetCost(unit.Cost + 1000);
        node.AddUnit(unit);
    }
}
