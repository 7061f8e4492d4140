/*
 * Tests that drive the "wild" scene's car through a Host, which plays lines of four numbers and
 * exposes its wheels, body forces, dust and exhaust particle systems and brake lights. xunit
 * builds a new WildTests instance for each test, so every test starts from a fresh host. Each test
 * plays frames, changes wheel state between plays, and checks what the car's scripts did in
 * response.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Frames;

/// <summary>The Wild car in the example's wild scene.</summary>
public class WildTests
{
    readonly Host host = new Host("wild");

    [Fact]
    public void NoThrottleBrakesEveryWheelAndThrottleFreesThem()
    {
        host.Play("1 0 0 300");
        Assert.All(host.wheels, w => Assert.Equal(500, w.brakeTorque));
        Assert.Equal(true, host.Call("GetBraking"));
        host.Play("1 1 0 300");
        Assert.All(host.wheels, w => Assert.Equal(0, w.brakeTorque));
        Assert.Equal(false, host.Call("GetBraking"));

        // The cut-off is 0.05 of throttle torque: an axis of 0.001 with motorForce 50.
        host.Play("1 0.0009 0 300");
        Assert.Equal(true, host.Call("GetBraking"));
        host.Play("1 -0.002 0 300");
        Assert.Equal(false, host.Call("GetBraking"));
    }

    [Fact]
    public void AntiRollPushesEachAxlesWheelsApartAndSparesAnAirborneOne()
    {
        // The rear axle: the scene's AntiRollBar works on the front wheels only.
        Vector3[] RearForces() => host.body.forces
            .Where(f => f.position.z < 0).Select(f => f.force).ToArray();

        host.Play("1 1 0 300");
        Assert.All(RearForces(), f => Near(new Vector3(), f));
        // A travel gap of 0.4 between the rear wheels should give 2000 on each, down on the more
        // extended wheel and up on the other.
        SetTravel(host.wheels[2], 0.8f);
        SetTravel(host.wheels[3], 0.4f);
        host.Play("1 1 0 300");
        Assert.Collection(RearForces(), f => Near(new Vector3(0, -2000, 0), f), f => Near(new Vector3(0, 2000, 0), f));

        // A null travel marks the wheel as airborne, which leaves only wheel 2's force.
        SetTravel(host.wheels[3], null);
        host.Play("1 1 0 300");
        Near(new Vector3(0, 1000, 0), Assert.Single(RearForces()));
    }

    [Fact]
    public void EachWheelKicksItsOwnDustWhileItSlipsDriftsOrLocks()
    {
        string Dust() => string.Join(",", Enumerable.Range(0, 4).Where(i => host.dust[i].isPlaying));

        host.Play("5 1 0 300");
        Assert.Equal("", Dust());
        host.wheels[1].groundHit.sidewaysSlip = 0.3f;
        host.Play("1 1 0 300");
        Assert.Equal("1", Dust());
        host.wheels[1].groundHit.sidewaysSlip = 0;
        // Negative forward slip counts as much as positive slip.
        host.wheels[2].groundHit.forwardSlip = -0.3f;
        host.Play("1 1 0 300");
        Assert.Equal("2", Dust());
        host.wheels[2].groundHit.forwardSlip = 0;
        host.Play("1 1 0 300");
        Assert.Equal("", Dust());

        // A locked wheel, braked at rest on a car still moving.
        host.Play("1 0 0 300");
        // Zeroing rpm after the braking frame makes the wheel read as locked; Run(1) then steps
        // one more frame so the dust can react.
        host.wheels[3].rpm = 0;
        Run(1);
        Assert.Equal("3", Dust());
    }

    [Fact]
    public void BrakeLightsShowTheBrakeColourWhileBrakingOnceMoving()
    {
        void Expect(Color color) => Assert.All(host.brakeLights, l => Assert.Equal(color, Host.BrakeLight(l)));

        host.Play("5 0 0 0");
        Assert.Equal(true, host.Call("GetBraking"));
        // The car is braking at rest, but the lights stay dark until it has moved.
        Expect(Color.black);
        host.Play("1 1 0 300");
        Expect(Color.black);
        host.Play("1 0 0 300");
        Expect(Color.red);
        host.Play("1 1 0 300");
        Expect(Color.black);
    }

    [Fact]
    public void ExhaustIsOffUntilMovingThenFollowsRpmFromIdleToMax()
    {
        float Exhaust(string line)
        {
            host.Play(line);
            return host.exhaust.emission.rateOverTimeMultiplier;
        }
        Assert.Equal(0, Exhaust("5 0 0 0"));
        // emissionMultiplierIdle 1 .. emissionMultiplierMax 5 over idleRPM 800 .. 4000 rpm, clamped.
        Near(1 + 4 * (200 * 3.5f * 4 - 800) / 3200, Exhaust("1 1 0 200"));
        // Far above max rpm the rate clamps to 5, and at 0 rpm it clamps to 1.
        Near(5, Exhaust("1 1 0 20000"));
        Near(1, Exhaust("1 0 0 0"));
    }
}
