using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene, time and gravity are shared, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the example's scene anew and runs its frames as the example does.
public class GameTests
{
    private readonly ExampleScene scene = new ExampleScene();
    private readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        Console.SetOut(output);
    }

    [Fact]
    public void FirstFrameBuildsTheGrid()
    {
        scene.Frame();
        GameObject[] blocks = scene.Blocks();
        Assert.Equal(27, blocks.Length);
        for (int i = 0; i < 27; i++)
        {
            Near(new Vector3(i / 9, i / 3 % 3, i % 3) * 10, blocks[i].transform.position);
            // Euler(180, 0, 0) turns the block upside down.
            Near(new Vector3(1, -2, -3), blocks[i].transform.rotation * new Vector3(1, 2, 3));
        }
    }

    [Fact]
    public void GravityIsOffNearAGridLineInXAndZ()
    {
        scene.player.position = new Vector3(10.5f, 10, 19);
        scene.Frame();
        scene.Frame();
        Assert.Equal(1, Plays("GravityLost"));
        Near(Vector3.zero, Physics.gravity);
        Assert.True(scene.controller.externalUngroundingFlag);

        scene.player.position = new Vector3(12, 10, 19);
        scene.Frame();
        Assert.Equal(1, Plays("GravityOn"));
        Near(new Vector3(0, -9.81f, 0), Physics.gravity);
        Assert.False(scene.controller.externalUngroundingFlag);
    }

    [Fact]
    public void KTurnsTheLayersBeyondThePlayersByAFullQuarter()
    {
        // At 0.6 degrees a frame, the last step below a full turn ends at 89.4 degrees.
        scene.world.turningTime = 2.5f;
        scene.player.position = new Vector3(3, 8, 2);
        Pose[] before = Poses();
        scene.Frame(KeyCode.K);
        scene.Wait(1);
        scene.Frame(KeyCode.K);
        scene.Wait(3);
        Assert.Equal(1, Plays("Swoosh"));
        AssertTurned(before, 0, layer => layer > 0);
        Near(new Vector3(10, 20, 0), scene.Blocks()[9].transform.position);
        Near(new Vector3(1, 3, -2), scene.Blocks()[9].transform.rotation * new Vector3(1, 2, 3));

        // A turn about another axis finds its blocks only in a list rebuilt in grid order.
        scene.player.position = new Vector3(2, 14, 3);
        before = Poses();
        scene.Frame(KeyCode.K);
        scene.Wait(4);
        AssertTurned(before, 1, layer => layer > 1);
    }

    [Theory]
    [InlineData(17, 8, 2, 0, 2)]
    [InlineData(3, 10, 3, 2, 0)]
    public void TheLargestOffsetPicksTheAxisAndItsSignTheSide(float x, float y, float z, int axis, int stillLayer)
    {
        // At (17, 8, 2) x's -0.3 turns the layers below index 2; at (3, 10, 3) x and z tie, so z turns.
        scene.player.position = new Vector3(x, y, z);
        scene.Frame();
        Pose[] before = Poses();
        scene.Frame(KeyCode.K);
        scene.Wait(4);
        AssertTurned(before, axis, layer => layer != stillLayer);
    }

    [Fact]
    public void FInTheTriggerOpensBothDoorsAndClosesThemAgain()
    {
        Vector3[] closed = scene.leaves.Select(l => l.position).ToArray();
        scene.Frame(KeyCode.F);
        scene.Wait(6);
        Assert.Equal(closed, scene.leaves.Select(l => l.position));

        scene.player.position = new Vector3(45, 0, -24);
        scene.Frame();
        scene.Frame(KeyCode.F);
        scene.Wait(5.5f);
        Vector3[] open = { new Vector3(48, 0, -25), new Vector3(42, 0, -25), new Vector3(42, 0, -19), new Vector3(48, 0, -19) };
        for (int i = 0; i < 4; i++)
        {
            Near(open[i], scene.leaves[i].position, 0.02f);
        }
        scene.Wait(4);
        Near(open[0], scene.leaves[0].position, 0.02f);
        scene.Wait(6);
        Assert.Equal(closed, scene.leaves.Select(l => l.position));
    }

    private record Pose(Vector3 position, Vector3 turned);

    private int Plays(string clip) => output.ToString().Split('\n').Count(l => l.Trim() == "plays " + clip);

    private Pose[] Poses() => scene.Blocks().Select(b => new Pose(b.transform.position, b.transform.rotation * new Vector3(1, 2, 3))).ToArray();

    // Blocks in the turning layers are turned and the others keep their pose; every block stays
    // in its layer, on the grid, with whole-degree angles.
    private void AssertTurned(Pose[] before, int axis, Func<int, bool> turns)
    {
        Pose[] after = Poses();
        GameObject[] blocks = scene.Blocks();
        for (int i = 0; i < before.Length; i++)
        {
            Vector3 was = before[i].position, now = after[i].position, angles = blocks[i].transform.rotation.eulerAngles;
            bool turned = !Same(before[i].turned, after[i].turned);
            Assert.Equal(turns((int)Math.Round(was[axis] / 10)), turned);
            Assert.True(turned || Same(was, now));
            Assert.Equal(Math.Round(was[axis]), Math.Round(now[axis]));
            Near(Whole(now / 10) * 10, now);
            Near(Whole(angles), angles);
        }
    }

    private static Vector3 Whole(Vector3 v) => new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z));

    private static bool Same(Vector3 a, Vector3 b, float tolerance = 0.001f) =>
        Math.Abs(a.x - b.x) < tolerance && Math.Abs(a.y - b.y) < tolerance && Math.Abs(a.z - b.z) < tolerance;

    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.001f) =>
        Assert.True(Same(expected, actual, tolerance), $"expected {expected}, got {actual}");
}
