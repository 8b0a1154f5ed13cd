/*
 * Tests the engine's coroutine scheduler, co-tasks, game clock and timers. Each test gets a fresh
 * engine and main scene from the constructor, because xUnit creates a new class instance for every
 * test. The iterator helpers log or count each step, so the tests can check the order and number
 * of steps the scheduler runs. EngineLoop.Frame advances one frame by a given delta; Run.Frames
 * advances several frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using IXBERO.Scheduling;
using IXBERO.Storage;
using LanvoRix;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs tests in one collection one after another, never in parallel, so they do not share
/// engine singletons at the same time.
/// </summary>
[Collection("Engine")]
public class SchedulingTests {
    public SchedulingTests() {
        Engine.Reset();
        Scenes.BuildMain();
    }

    private static IEnumerator Steps(string name, int count, List<string> log) {
        for (int i = 0; i < count; i++) {
            log.Add(name + i);
            yield return null;
        }
    }

    private static IEnumerator Parent(List<string> log) {
        log.Add("p0");
        // Yielding an IEnumerator makes the parent wait until that child has finished.
        yield return Steps("c", 1, log);
        log.Add("p1");
    }

    private static IEnumerator WakeAt(double time, string name, List<string> log) {
        // Yielding a double suspends the routine until Timing.time reaches that value.
        yield return time;
        log.Add(name);
    }

    private static IEnumerator Wrap(IEnumerator child, List<string> log = null) {
        yield return child;
        // The null check lets Wrap serve both as a plain parent and as a waiter that logs when it
        // resumes.
        if (log != null) log.Add("resumed");
    }

    private static IEnumerator Stop(IEnumerator other) {
        yield return null;
        Scheduler.Instance.StopRoutine(other);
    }

    private static IEnumerator Forever(int[] count) {
        while (true) {
            count[0]++;
            yield return null;
        }
    }

    private static IEnumerator Download(string url, List<string> log) {
        WWW www = new WWW(url);
        yield return www;
        log.Add(www.text);
    }

    private static IEnumerator<IYieldStatement> Count(int[] steps, int count, IYieldStatement end) {
        for (int i = 0; i < count; i++) {
            steps[0]++;
            yield return CoYield.NextFrame();
        }
        yield return end;
    }

    private static IEnumerator<IYieldStatement> WaitThen(float seconds, IYieldStatement end) {
        yield return CoYield.On(seconds);
        yield return end;
    }

    [Fact]
    public void SchedulerRunsRoutinesInTurnWithTimersChildrenStopAndDownloads() {
        Scheduler s = Scheduler.Instance;
        var log = new List<string>();
        s.StartRoutine(Steps("a", 2, log));
        s.StartRoutine(Steps("b", 2, log));
        s.StartRoutine(Parent(log));
        EngineLoop.Frame(0.1f);
        // One frame gives two steps per routine. The child's c0 comes right after p0, inside the
        // parent's turn, and p1 follows only once c is done.
        Assert.Equal(new[] { "a0", "b0", "p0", "c0", "a1", "b1", "p1" }, log);

        log.Clear();
        // "late" is started first but wakes second, because routines wake in order of their target
        // time, not start order.
        s.StartRoutine(WakeAt(Timing.time + 20, "late", log));
        s.StartRoutine(WakeAt(Timing.time + 10, "early", log));
        EngineLoop.Frame(0.1f);
        Assert.Empty(log);
        Timing.Instance.MakeTimeJump(TimeSpan.FromSeconds(30));
        EngineLoop.Frame(0.1f);
        Assert.Equal(new[] { "early", "late" }, log);

        int[] count = { 0 };
        IEnumerator loop = Forever(count);
        s.StartRoutine(loop);
        s.StopRoutine(loop);
        EngineLoop.Frame(0.1f);
        Assert.False(s.IsRunning(loop));
        // Stopping right after starting leaves exactly one step, so the routine ran once before
        // the stop and never again.
        Assert.Equal(1, count[0]);

        using (var server = new Loopback()) {
            log.Clear();
            s.StartRoutine(Download(server.Url + "hello", log));
            Run.Until(() => log.Count > 0);
            Assert.Equal(new[] { "hello" }, log);
        }
    }

    [Fact]
    public void CoTasksEndWithResultOrErrorOnBothSchedulersAndPause() {
        var ixbero = new IXBEROScheduler(() => Scheduler.Instance);
        int[] steps = { 0 };
        // Count takes one step as soon as the task starts. Pausing then freezes it at 1 over three
        // frames, and three more frames after Unpause finish it at 3 with result 42.
        var task = CoTask<int, string>.CreateAndStart(Count(steps, 3, CoReturn.Result(42)), ixbero);
        task.Pause();
        Run.Frames(3);
        Assert.Equal(1, steps[0]);
        Assert.True(task.Running);
        task.Unpause();
        Run.Frames(3);
        Assert.True(task.IsDone);
        Assert.Equal(3, steps[0]);
        Assert.Equal(42, task.Result);
        Assert.Null(task.Error);

        Assert.Equal("lost", CoTask<string>.CreateAndStart(Count(steps, 0, CoReturn.Error("lost")), ixbero).Error);
        var mismatched = CoTask<int, string>.CreateAndStart(Count(steps, 0, CoReturn.Result("text")), ixbero);
        // The task expects an int result but gets text, and reading Result throws.
        Assert.Throws<Exception>(() => mismatched.Result);

        var unity = CoTask<int, string>.CreateAndStart(WaitThen(0.5f, CoReturn.Result(7)), new UnityScheduler());
        // Each frame advances 0.25 s, so the 0.5 s wait ends on the second frame.
        EngineLoop.Frame(0.25f);
        Assert.True(unity.Running);
        EngineLoop.Frame(0.25f);
        Assert.True(unity.IsDone);
        Assert.Equal(7, unity.Result);
    }

    [Fact]
    public void TimingKeepsItsClockAcrossRestartsAndFoldsAStoredScaleBackIn() {
        bool jumped = false;
        Timing.Instance.TimeJump += () => jumped = true;
        double start = Timing.time;
        Timing.Instance.MakeTimeJump(TimeSpan.FromHours(1));
        Assert.True(jumped);
        Assert.InRange(Timing.time - start, 3600, 3601);
        Run.Restart();
        Assert.InRange(Timing.time - start, 3600, 3601);

        Timing.scale = 10;
        // Time.timeScale reads 5 while the game clock runs ten times faster than real time.
        Assert.Equal(5f, Time.timeScale);
        double real = Timing.UtcNow, game = Timing.time;
        Thread.Sleep(100);
        Assert.InRange((Timing.time - game) / (Timing.UtcNow - real), 9.5, 10.5);

        // The scale of 3 is kept for an hour of real time and then restored.
        TimingScaleRestore.Instance.SetScaleUntil(3, DateTime.UtcNow.AddHours(1));
        Assert.Equal(3.0, Timing.scale);
        Thread.Sleep(300);
        double atQuit = Timing.time;
        Run.Restart();
        // Without the fold the 0.9 s played at scale 3 would count as 0.3 s.
        Assert.Equal(1.0, Timing.scale);
        Assert.InRange(Timing.time - atQuit, 0, 1.5);
    }

    [Fact]
    public void TimerManagerFiresGameAndClockTimersAndSkipsMissedRepeats() {
        TimerManager timers = TimerManager.Instance;
        int once = 0, repeating = 0, utc = 0, local = 0, cancelled = 0;
        timers.CreateOnceGameTimer(1f, () => once++);
        timers.CreateGameTimer(0.5f, () => repeating++);
        timers.CreateClockTimer(DateTime.UtcNow.AddSeconds(-1), () => utc++);
        timers.CreateClockTimer(DateTime.Now.AddSeconds(-1), TimeSpan.FromHours(1), () => local++);
        timers.CreateOnceGameTimer(0.25f, () => cancelled++).Cancel();
        Run.Frames(4);
        Assert.Equal(new[] { 1, 2, 1, 1, 0 }, new[] { once, repeating, utc, local, cancelled });

        // Two seconds late: one call, not four; the next is due at once, then one interval on from there.
        EngineLoop.Frame(2f);
        Assert.Equal(3, repeating);
        // The second 0.125 s frame meets a call due at once, making 4. A 0.25 s frame reaches only
        // 0.25 of the 0.5 s interval. The next 0.125 s frame reaches 0.375, which is still short.
        EngineLoop.Frame(0.125f);
        Assert.Equal(4, repeating);
        EngineLoop.Frame(0.25f);
        Assert.Equal(4, repeating);
        EngineLoop.Frame(0.125f);
        Assert.Equal(new[] { 1, 5, 1, 1, 0 }, new[] { once, repeating, utc, local, cancelled });
    }

    [Fact]
    public void SchedulerRefusesRestartsAndStopsChildrenAndRoutinesOfDestroyedObjects() {
        Scheduler s = Scheduler.Instance;
        int[] count = { 0 };
        IEnumerator running = Forever(count);
        s.StartRoutine(running);
        // Starting a routine that is already running throws instead of running it twice.
        Assert.Throws<SchedulerException>(() => s.StartRoutine(running));

        IEnumerator child = Forever(count);
        IEnumerator parent = Wrap(child);
        s.StartRoutine(parent);
        s.StopRoutine(parent);
        Assert.False(s.IsRunning(child));

        var log = new List<string>();
        IEnumerator waitedOn = Wrap(Forever(count));
        s.StartRoutine(Wrap(waitedOn, log));
        // Stopping the routine being waited on resumes its waiter on the next frame.
        s.StopRoutine(waitedOn);
        Run.Frames(1);
        Assert.Equal(new[] { "resumed" }, log);

        int[] later = { 0 };
        IEnumerator stoppedLater = Forever(later);
        s.StartRoutine(Stop(stoppedLater));
        // Stop is started first, so in the frame it stops stoppedLater after that routine's first
        // step, leaving a count of 1.
        s.StartRoutine(stoppedLater);
        Run.Frames(1);
        Assert.False(s.IsRunning(stoppedLater));
        Assert.Equal(1, later[0]);

        int[] owned = { 0 };
        GameObject owner = new GameObject("Owner");
        IEnumerator ownedRoutine = Forever(owned);
        s.StartRoutine(ownedRoutine, owner);
        // Unity destroys objects only at the end of a frame, so the routine still steps before its
        // owner is gone. The count stops at 2 even though frames keep running.
        UnityEngine.Object.Destroy(owner);
        Run.Frames(2);
        Assert.False(s.IsRunning(ownedRoutine));
        Assert.Equal(2, owned[0]);
    }

    [Fact]
    public void TimersDueInTheSameFrameAllFireInThatFrame() {
        TimerManager timers = TimerManager.Instance;
        var fired = new List<string>();
        timers.CreateOnceGameTimer(0.1f, () => fired.Add("game1"));
        timers.CreateOnceGameTimer(0.1f, () => fired.Add("game2"));
        // Both clock timers are already overdue. With the two game timers due inside one 0.25 s
        // frame, all four fire in that frame.
        timers.CreateClockTimer(DateTime.UtcNow.AddSeconds(-2), () => fired.Add("utc1"));
        timers.CreateClockTimer(DateTime.UtcNow.AddSeconds(-1), () => fired.Add("utc2"));
        EngineLoop.Frame(0.25f);
        Assert.Equal(4, fired.Count);
    }
}
