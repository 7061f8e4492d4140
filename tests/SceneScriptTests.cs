/*
 * Drives the smaller scene scripts: the anti-roll bar on a body with two hand-placed wheel
 * colliders, the goods toggling in scene 201 and with no goods at all, and the cursor lock and
 * reload in the wild scene. Two tests build their objects by hand after EngineLoop.Reset, the
 * others use a Host; all of them step frames and then read the stub state (body forces, active
 * flags, Cursor, SceneManager).
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Frames;

public class SceneScriptTests
{
    [Fact]
    public void AntiRollBarPushesGroundedWheelsApartByTravelDifference()
    {
        // Without Reset, objects and input left by an earlier test would still run in this frame
        // loop.
        EngineLoop.Reset();
        var car = new GameObject("Car");
        var body = car.AddComponent<Rigidbody>();
        var bar = car.AddComponent<AntiRollBar>();
        bar.WheelL = new GameObject("L").AddComponent<WheelCollider>();
        bar.WheelR = new GameObject("R").AddComponent<WheelCollider>();
        bar.WheelL.transform.position = new Vector3(-0.75f, 0, 1);
        bar.WheelR.transform.position = new Vector3(0.75f, 0, 1);
        // Turning R by 90° about z makes its up axis (−1, 0, 0), which is why its force below
        // points along −x.
        bar.WheelR.transform.rotation = Quaternion.Euler(0, 0, 90);

        // SetTravel puts the ground hit radius + travel × suspensionDistance below the wheel along
        // its up axis, so 0.8 is the more extended wheel.
        SetTravel(bar.WheelL, 0.8f);
        SetTravel(bar.WheelR, 0.4f);
        // Frame empties each Rigidbody's force list before FixedUpdate, so the forces read here
        // come from this step only.
        Run(1);
        // (0.8 - 0.4) x 5000: the left wheel down, the right along its own (tilted) up axis.
        Assert.Equal(2, body.forces.Count);
        Near(new Vector3(0, -2000, 0), body.forces[0].force);
        Near(bar.WheelL.transform.position, body.forces[0].position);
        Near(new Vector3(-2000, 0, 0), body.forces[1].force);
        Near(bar.WheelR.transform.position, body.forces[1].position);

        // An airborne wheel counts as fully extended and gets no force.
        SetTravel(bar.WheelR, null);
        // R now counts as travel 1: (0.8 − 1) × 5000 = −1000, and the left wheel gets minus that
        // along its up axis, (0, 1000, 0).
        Run(1);
        Assert.Single(body.forces);
        Near(new Vector3(0, 1000, 0), body.forces[0].force);
    }

    [Fact]
    public void LoadingGoodsShowsHidesAndStepsThroughTheListWithWrap()
    {
        var host = new Host("201");
        string Shown() => string.Join(",", host.goods.Where(g => g.activeSelf).Select(g => g.name));

        // A key is down only in the frame it becomes held, so holding H for two frames toggles
        // once, and a frame without keys must come between presses.
        host.Play("1 0 0 0 H");
        Assert.Equal("Box", Shown());
        host.Play("2 0 0 0 H");
        Assert.Equal("Box", Shown()); // held, not pressed again
        host.Play("1 0 0 0");
        // A second press of H on the same item hides it again.
        host.Play("1 0 0 0 H");
        Assert.Equal("", Shown());

        host.Play("1 0 0 0 DownArrow"); // 0 wraps back to the last
        host.Play("1 0 0 0 H");
        Assert.Equal("Crate", Shown());
        host.Play("1 0 0 0 UpArrow"); // the last wraps to 0
        host.Play("1 0 0 0 H");
        Assert.Equal("Box,Crate", Shown());
        host.Play("1 0 0 0 UpArrow");
        // The index is now 1, so H shows Barrel; the shown order is the list order Box, Barrel,
        // Crate, not the order they were turned on.
        host.Play("1 0 0 0 H");
        Assert.Equal("Box,Barrel,Crate", Shown());
    }

    [Fact]
    public void LoadingGoodsWithAnEmptyListDoesNothing()
    {
        EngineLoop.Reset();
        // No goods are added; each key gets a frame to itself, and an exception thrown by the
        // script would surface from Run and fail the test.
        var goods = new GameObject("Goods").AddComponent<LoadingGoods>();
        foreach (var key in new[] { KeyCode.H, KeyCode.UpArrow, KeyCode.DownArrow })
        {
            Input.SetKeys(key);
            Run(1);
        }
        Assert.Empty(goods.objectsToToggle);
    }

    [Fact]
    public void MouseLockLocksFreesWhileLeftAltIsHeldAndReloadsOnR()
    {
        var host = new Host("wild");
        // The lock is already set by the time the Host is built.
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // Holding LeftAlt frees the cursor, and the first frame without it locks it again.
        host.Play("3 0 0 0 LeftAlt");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        host.Play("1 0 0 0");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        var car = host.car;
        // R asks for one reload of the active scene: the load count goes to 1, the name stays
        // wild, and host.car is a different object afterwards.
        host.Play("2 0 0 0 R");
        Assert.Equal(1, SceneManager.loadCount);
        Assert.Equal("wild", SceneManager.GetActiveScene().name);
        Assert.NotSame(car, host.car);
    }
}
