/*
 * Runs the same drive, gearbox, steering, centre-of-mass, gizmo, handbrake, start and sound checks
 * against the controller of each scene in the inline data, each test building a fresh Host for its
 * scene and stepping it with Play. Judging by how the tests use it, a Play line holds a frame
 * count, the throttle and steering axis values, the wheel rpm, and any keys held. Results are read
 * from the stub components (wheel torques and angles, the body, Gizmos.drawn, audio sources) or
 * from the controller through Call, and Near allows 0.01 either way.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Frames;

/// <summary>What the controllers share, each in its own scene of the example.</summary>
public class CarTests
{
    [Theory]
    [InlineData("wild", 175, -150, true)]   // motorForce 50 x first ratio 3.5, reverse ratio 3
    [InlineData("cookie", 175, -150, false)]
    [InlineData("201", 250, -250, true)]    // motorForce 50 x 5
    [InlineData("202", 250, -250, true)]
    [InlineData("301", 175, -150, true)]
    [InlineData("302", 175, -150, true)]
    public void DriveTorqueGoesToTheDrivenWheels(string scene, float forward, float reverse, bool frontDrive)
    {
        var host = new Host(scene);
        // Wheels 0 and 1 are the front pair: with frontDrive false, as in cookie, wheels 2 and 3
        // must carry the torque and 0 and 1 none; with all-wheel drive each of the four gets the
        // full figure, not a share of it.
        void Expect(float torque, bool allWheels)
        {
            for (int i = 0; i < 4; i++)
                Near(allWheels || (i < 2) == frontDrive ? torque : 0, host.wheels[i].motorTorque);
        }
        // At 300 wheel rpm the engine runs 300 × 3.5 × 4 = 4200 in first, under the 5000 shift
        // point the gearbox test uses, so the first-gear figure holds.
        host.Play("1 1 0 300");
        Expect(forward, false);
        host.Play("1 -1 0 -300");
        Expect(reverse, false);
        // All-wheel drive is turned on through the controller's field of that name, with no key
        // press.
        Host.Serialize(host.controller, "enableAllWheelDrive", true);
        host.Play("1 1 0 300");
        Expect(forward, true);
    }

    [Theory]
    [InlineData("wild", 0)]
    [InlineData("cookie", 2)]
    [InlineData("301", 0)]
    [InlineData("302", 0)]
    public void GearboxShiftsUpPastTheShiftPointAndDownOnePerStepAtRest(string scene, int drivenWheel)
    {
        var host = new Host(scene);
        // Each step leaves the gear it ends in, so the calls below must run in this order and each
        // result depends on the ones before.
        float Torque(string line)
        {
            host.Play(line);
            return host.wheels[drivenWheel].motorTorque;
        }
        Near(175, Torque("1 1 0 300"));
        // The rpm check runs only where Call gives back a float: 300 × 3.5 × 4 = 4200.
        if (host.Call("GetRPM") is float rpm) Near(300 * 3.5f * 4, rpm);
        // Wheel rpm is per minute already: the engine passes 5000 at 400 (53 km/h) in first,
        // at 600 in second, not in third.
        Near(110, Torque("1 1 0 400"));
        // Against motorForce 50, torques of 110 and 75 mean gear ratios of 2.2 and 1.5; in second,
        // 400 gives 400 × 2.2 × 4 = 3520, so five more steps at 400 stay in second.
        Near(110, Torque("5 1 0 400"));
        // 600 × 2.2 × 4 = 5280 passes 5000, so second goes up to third; in third, 600 × 1.5 × 4 =
        // 3600 does not shift again.
        Near(75, Torque("1 1 0 600"));
        Near(75, Torque("5 1 0 600"));
        // Falling back to 300 while still rolling (1800 in third) brings no downshift.
        Near(75, Torque("5 1 0 300"));
        // At wheel rpm 0 the gearbox drops one gear per step: third to second, then second to
        // first.
        Near(110, Torque("1 1 0 0"));
        Near(175, Torque("1 1 0 0"));
    }

    [Theory]
    [InlineData("wild", 26.20f, 34.93f, 13.93f, 16.25f)]   // Ackermann: outer and inner of 30°, then of 15°
    [InlineData("cookie", 26.20f, 34.93f, 13.93f, 16.25f)]
    [InlineData("202", 30f, 30f, 15f, 15f)]
    [InlineData("301", 30f, 30f, 15f, 15f)]
    [InlineData("302", 26.20f, 34.93f, 13.93f, 16.25f)]
    public void SteeringEasesTowardTheAngleTheSpeedAllows(string scene, float outer, float inner, float fastOuter, float fastInner)
    {
        var host = new Host(scene);
        // One frame of full right steer only starts the ease, so the angle is small but above
        // zero, not 30°.
        host.Play("1 0 1 0");
        Assert.InRange(host.wheels[0].steerAngle, 0.01f, 0.1f);

        // After 1000 frames the ease has settled. The Ackermann values fit a wheelbase of 2.5 and
        // a track of 1.5: the turn radius is 2.5 / tan 30° = 4.33, the inner wheel gets atan(2.5 /
        // (4.33 − 0.75)) = 34.93° and the outer atan(2.5 / (4.33 + 0.75)) = 26.20°; the same sum
        // at 15° gives 16.25° and 13.93°.
        host.Play("1000 0 1 0");
        Near(outer, host.wheels[0].steerAngle);
        Near(inner, host.wheels[1].steerAngle);
        // Turning left, the left wheel is the inner one.
        host.Play("2000 0 -1 0");
        Near(-inner, host.wheels[0].steerAngle);
        Near(-outer, host.wheels[1].steerAngle);
        // From 100 km/h (800 rpm on a 0.35 m wheel) the angle is halved.
        host.Play("2000 0 1 800");
        // 800 rpm on a 0.35 m wheel is 800 × 2π × 0.35 / 60 ≈ 29.3 m/s, about 105.6 km/h.
        Near(fastOuter, host.wheels[0].steerAngle);
        Near(fastInner, host.wheels[1].steerAngle);
    }

    [Theory]
    [InlineData("wild")]
    [InlineData("cookie")]
    [InlineData("201")]
    [InlineData("202")]
    [InlineData("301")]
    [InlineData("302")]
    public void CentreOfMassFollowsTheMarkerAndWheelMeshesTheColliders(string scene)
    {
        var host = new Host(scene);
        host.Play("300 1 1 300");
        Near(new Vector3(0, 0.4f, 0.2f), host.body.centerOfMass);
        // Moving the marker after Start must still move the centre of mass, so the controller has
        // to copy it in later steps, not only once.
        host.centerOfMass.transform.position = new Vector3(0, 0.2f, -0.3f);
        host.Play("1 1 1 300");
        Near(new Vector3(0, 0.2f, -0.3f), host.body.centerOfMass);

        // (sin a, 0, cos a) is forward (0, 0, 1) turned by a about y, which is how GetWorldPose
        // adds the steer angle; at 30° it is (0.50, 0, 0.87).
        for (int i = 0; i < 4; i++)
        {
            var angle = host.wheels[i].steerAngle * Mathf.Deg2Rad;
            Near(host.wheels[i].transform.position, host.wheelMeshes[i].position);
            Near(new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)), host.wheelMeshes[i].rotation * new Vector3(0, 0, 1));
        }
        // Without a real steer angle the heading check above would also pass for meshes that
        // ignore steering.
        if (scene != "201") Assert.True(host.wheels[0].steerAngle > 1);
    }

    [Theory]
    [InlineData("wild")]
    [InlineData("cookie")]
    [InlineData("202")]
    [InlineData("301")]
    [InlineData("302")]
    public void GizmosDrawTheAxleLineAndARayAlongEachFrontWheel(string scene)
    {
        var host = new Host(scene);
        // Gizmos.drawn is emptied before each frame's OnDrawGizmos pass, so these three entries
        // come from the last of the 300 frames.
        host.Play("300 0 1 0");
        Assert.Equal(3, Gizmos.drawn.Count);
        Assert.Equal(Color.blue, Gizmos.drawn[0].color);
        // The blue axle line comes first and runs along z from −1.25 to 1.25.
        Near(new Vector3(0, 0, -1.25f), Gizmos.drawn[0].from);
        Near(new Vector3(0, 0, 1.25f), Gizmos.drawn[0].to);
        for (int i = 0; i < 2; i++)
        {
            // Each red ray is one unit long, starting at its front wheel and pointing along that
            // wheel's steered forward (sin a, 0, cos a).
            var (color, from, to) = Gizmos.drawn[i + 1];
            var angle = host.wheels[i].steerAngle * Mathf.Deg2Rad;
            Assert.Equal(Color.red, color);
            Near(host.wheels[i].transform.position, from);
            Near(new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)), to - from);
        }
    }

    [Theory]
    [InlineData("201")]
    [InlineData("202")]
    [InlineData("301")]
    [InlineData("302")]
    [InlineData("cookie")]
    public void SpaceHoldsTheHandbrakeOnAllWheels(string scene)
    {
        var host = new Host(scene);
        // Space held for both frames keeps brake torque at 50 on all four wheels; one frame
        // without it sets every wheel back to 0.
        host.Play("2 1 0 300 Space");
        Assert.All(host.wheels, w => Assert.Equal(50, w.brakeTorque));
        if (scene == "cookie") Assert.Equal(true, host.Call("GetBraking"));
        host.Play("1 1 0 300");
        Assert.All(host.wheels, w => Assert.Equal(0, w.brakeTorque));
        if (scene == "cookie") Assert.Equal(false, host.Call("GetBraking"));
    }

    [Theory]
    [InlineData("wild")]
    [InlineData("cookie")]
    public void StartMovingLatchesOnTheFirstForwardRoll(string scene)
    {
        var host = new Host(scene);
        // Five steps of reversing at −300 rpm do not set the latch, so only forward roll counts.
        host.Play("5 -1 0 -300");
        Assert.Equal(false, host.Call("GetStartMoving"));
        host.Play("5 1 0 0.5"); // 0.066 km/h
        Assert.Equal(false, host.Call("GetStartMoving"));
        // The latch therefore trips somewhere between 0.5 and 1 wheel rpm.
        host.Play("1 1 0 1");   // 0.13 km/h
        Assert.Equal(true, host.Call("GetStartMoving"));
        // Stopping does not clear it: once set it stays set.
        host.Play("5 0 0 0");
        Assert.Equal(true, host.Call("GetStartMoving"));
    }

    [Theory]
    [InlineData("wild")]
    [InlineData("cookie")]
    public void EngineSoundStartsOnceThenTheMainLoopAndPitchFollowsRpm(string scene)
    {
        var host = new Host(scene);
        host.Play("5 0 0 0");
        Assert.False(host.engineStart.isPlaying);
        Assert.InRange(host.engineMain.pitch, 0.9f, 0.99f); // eases from 1 toward 0.5
        host.Play("1 1 0 300");
        Assert.True(host.engineStart.isPlaying);
        // Twenty-one steps (0.42 s at 0.02 s a step) after the first throttle the main loop is
        // still off; by thirty-one (0.62 s) it plays.
        host.Play("20 1 0 300");
        Assert.False(host.engineMain.isPlaying);
        host.Play("10 1 0 300");
        Assert.True(host.engineMain.isPlaying);

        // Once the start clip has ended it is not played again.
        host.engineStart.Stop();
        // Stop plays the part of the clip ending, since the stub AudioSource never stops by
        // itself; five more throttled steps must not start it again.
        host.Play("5 1 0 300");
        Assert.False(host.engineStart.isPlaying);

        // minPitch 0.5 .. maxPitch 2 over 0 .. 7000 rpm, clamped.
        host.Play("500 1 0 300");
        // After 500 steps the pitch has settled on 0.5 + 1.5 × rpm / 7000; at 3500 rpm that is
        // 1.25.
        Near(0.5f + 1.5f * (float)host.Call("GetRPM") / 7000, host.engineMain.pitch);
        host.Play("500 1 0 20000");
        // At 20000 wheel rpm the pitch is held at the 2 ceiling.
        Near(2, host.engineMain.pitch);
        host.Play("500 0 0 0");
        // With no throttle and the wheels still, the pitch settles on the 0.5 floor.
        Near(0.5f, host.engineMain.pitch);
    }

    [Fact]
    public void Tutorial302LogsTheAckermannAnglesEachStep()
    {
        var host = new Host("302");
        // Log captures the console Debug.Log writes to; one step gives exactly one line with the
        // two front angles as L and R.
        var log = Log(() => host.Play("1 0 1 0"));
        Assert.Equal($"L{host.wheels[0].steerAngle}, R{host.wheels[1].steerAngle}", log.Trim());
        // Three steps give three lines, one per step.
        Assert.Equal(3, Log(() => host.Play("3 0 1 0")).Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Length);
    }
}
