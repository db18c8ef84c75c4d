using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine is one static world: tests run one at a time, each from a reset world in a working folder of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class World : IDisposable
{
    protected const float kFrame = 1f / 30f;

    readonly string mDir;

    protected World()
    {
        mDir = Path.Combine(Path.GetTempPath(), "nogame-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(mDir);
        // Relative paths written by the engine land in this test's own folder.
        Environment.CurrentDirectory = mDir;
        Engine.Reset();
    }

    // Frames of the player loop for the given game time.
    protected static void Run(float inSeconds, float inFrame = kFrame)
    {
        // The 1e-4 slack stops float rounding from adding a frame. Thirty steps of kFrame can sum
        // to just under one second, and without the slack Run(1f) would step a thirty-first time.
        float end = Time.time + inSeconds;
        while (Time.time < end - 1e-4f) Engine.Step(inFrame);
    }

    // Frames until the condition holds; false when it did not within the time.
    protected static bool RunUntil(Func<bool> inCondition, float inSeconds, float inFrame = kFrame)
    {
        float end = Time.time + inSeconds;
        // The condition is checked before the deadline, so a condition that holds at the deadline
        // still counts. With zero seconds only the current state is tested and no frame runs.
        while (!inCondition())
        {
            if (Time.time >= end) return false;
            Engine.Step(inFrame);
        }
        return true;
    }

    public void Dispose()
    {
        Engine.Reset();
        // Leave the folder before deleting it.
        Environment.CurrentDirectory = Path.GetTempPath();
        // A file still held open must not fail the test.
        try { Directory.Delete(mDir, true); } catch (IOException) { }
    }
}
