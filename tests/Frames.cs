using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's stand-in is one static world, as Unity's is: tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Frames
{
    public static void Run(int frames)
    {
        for (int i = 0; i < frames; i++) EngineLoop.Frame();
    }

    /// <summary>Grounds the wheel at this share of its suspension travel, or lifts it off with null.</summary>
    public static void SetTravel(WheelCollider wheel, float? travel)
    {
        wheel.isGrounded = travel.HasValue;
        wheel.groundHit.point = wheel.transform.position
            - wheel.transform.up * (wheel.radius + travel.GetValueOrDefault() * wheel.suspensionDistance);
    }

    /// <summary>What Debug.Log printed while the action ran.</summary>
    public static string Log(Action action)
    {
        var original = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(original); }
        return log.ToString();
    }

    public static void Near(float expected, float actual, float tolerance = 0.01f) =>
        Assert.InRange(actual, expected - tolerance, expected + tolerance);

    public static void Near(Vector3 expected, Vector3 actual)
    {
        Near(expected.x, actual.x);
        Near(expected.y, actual.y);
        Near(expected.z, actual.z);
    }
}
