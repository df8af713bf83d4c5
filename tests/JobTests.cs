namespace LiveComfort.Tests;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using HarmonyLib;
using LiveComfort.Patches;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a job, through Plugin.Awake and the stand-in game, frame by frame at 50 Hz. The patches
/// and the plug-in's state are process-wide: one class is one xunit collection, run one test at a time.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Every measured time is a whole number of these 0.02 s frames, so each range allows a frame
    /// or two either side of the exact value.
    /// </summary>
    private const float Dt = 0.02f;
    private const float Run = 7f;   // metres a second
    /// <summary>
    /// One instance serves every test; its patches are applied once by the static constructor
    /// below.
    /// </summary>
    private static readonly Plugin LoadedPlugin = new();
    private Player _player = null!;

    static JobTests() => Unity("Awake");

    public JobTests()
    {
        // A new ConfigFile starts empty, so each Bind on it makes a new entry with its default
        // value, and a setting changed by an earlier test does not carry over.
        ModConfig.Init(new ConfigFile());   // the default settings
        NewPlayer();
    }

    [Fact]
    public void OnDestroyRemovesThePatchesAndAwakeAppliesThem()
    {
        Unity("OnDestroy");
        float unpatched;
        string log;
        try
        {
            _player.m_roofOverhead = true;
            // With the patches removed, the game's own cover timer must pass 1 s, which takes
            // about 50 frames, about 1.00 s.
            unpatched = SecondsUntil(_player.InShelter, Run);
        }
        finally
        {
            // Awake runs in finally so that the patches are back for later tests even if the loop
            // throws.
            log = Capture(() => Unity("Awake"));
        }
        Assert.InRange(unpatched, 0.98f, 1.04f);
        Assert.Contains("[Info   :Live Comfort] Player.UpdateCover : seuil d'abri rendu configurable.", log);

        NewPlayer();
        _player.m_roofOverhead = true;
        Assert.InRange(SecondsUntil(_player.InShelter, Run), 0f, 0.07f);
    }

    [Fact]
    public void TranspilerWithoutTheConstantLogsItsErrorAndTheMethodStillRuns()
    {
        var harmony = new Harmony("LiveComfort.Tests");
        // Half has no 1f constant for this transpiler to find, so it logs an error and Half still
        // returns 1.5.
        var transpiler = new HarmonyMethod(AccessTools.Method(typeof(Player_UpdateCover_Patch), "Transpiler"));
        var log = Capture(() => harmony.Patch(AccessTools.Method(typeof(JobTests), nameof(Half)), transpiler: transpiler));
        try
        {
            Assert.Equal(1.5f, Half(3f));
        }
        finally
        {
            // Removes only this test's own patch and leaves the plug-in's patches in place.
            harmony.UnpatchAll(harmony.Id);
        }
        Assert.Contains("[Error  :Live Comfort] Player.UpdateCover : constante 1f introuvable", log);
    }

    [Theory]
    [InlineData(ReactivityMode.Adaptive, true, Run, 0f, 0.07f)]   // Shelter MovingInterval 0.05 s
    [InlineData(ReactivityMode.Adaptive, true, 0f, 0.98f, 1.04f)]   // Shelter IdleInterval 1 s
    [InlineData(ReactivityMode.FixedInterval, true, 0f, 0.1f, 0.13f)]   // FixedInterval 0.1 s
    [InlineData(ReactivityMode.EveryFrame, true, 0f, 0.01f, 0.03f)]
    [InlineData(ReactivityMode.Adaptive, false, Run, 0.98f, 1.04f)]   // off: the game's 1 s
    public void ShelterIsFoundAsOftenAsTheModeSays(ReactivityMode mode, bool enabled, float speed, float min, float max)
    {
        ModConfig.Mode.Value = mode;
        ModConfig.Enabled.Value = enabled;
        _player.m_roofOverhead = true;
        Assert.InRange(SecondsUntil(_player.InShelter, speed), min, max);
    }

    [Theory]
    [InlineData(true, 0.25f, Run, 0f, 0.13f, true)]   // Comfort MovingInterval 0.1 s
    [InlineData(true, 0.25f, 0f, 0.2f, 0.28f, true)]   // Comfort IdleInterval 0.25 s
    [InlineData(true, 0f, 0f, 0.3f, 2.04f, false)]   // left to the game's 2 s cycle
    [InlineData(false, 0.25f, Run, 0.3f, 2.04f, false)]
    public void ComfortLevelFollowsThePiecesAround(bool live, float idleInterval, float speed, float min, float max, bool logged)
    {
        ModConfig.LiveComfortLevel.Value = live;
        ModConfig.IdleComfortInterval.Value = idleInterval;
        ModConfig.DebugLogging.Value = true;
        _player.m_roofOverhead = true;
        _player.m_nearbyComfort = 2;
        // The comfort level is 1, plus the nearby pieces, plus 1 in shelter: 1 + 2 + 1 = 4 here,
        // and 1 + 5 + 1 = 7 below. This first wait also covers the time it takes to find the
        // shelter.
        SecondsUntil(() => _player.GetComfortLevel() == 4);   // 1, the pieces, 1 in shelter

        _player.m_nearbyComfort = 5;
        var seconds = 0f;
        var log = Capture(() => seconds = SecondsUntil(() => _player.GetComfortLevel() == 7, speed));
        Assert.InRange(seconds, min, max);
        Assert.Equal(logged, log.Contains("confort 4 -> 7"));
    }

    [Theory]
    [InlineData(0.5f, true, 0.48f, 0.54f)]
    [InlineData(0f, true, 0.01f, 0.03f)]
    [InlineData(0.5f, false, 0.01f, 0.03f)]   // another player than the local one
    public void ShelterLossWaitsForTheGrace(float grace, bool local, float min, float max)
    {
        ModConfig.Mode.Value = ReactivityMode.EveryFrame;
        ModConfig.ShelterLossGrace.Value = grace;
        // Making another player the local one checks that the grace applies only to the local
        // player.
        if (!local) Player.m_localPlayer = new Player();
        _player.m_roofOverhead = true;
        SecondsUntil(_player.InShelter);

        _player.m_roofOverhead = false;
        Assert.InRange(SecondsUntil(() => !_player.InShelter()), min, max);
    }

    [Theory]
    [InlineData(true, 0f, 0f, 0.02f)]
    [InlineData(true, 3f, 2.94f, 3.04f)]
    [InlineData(false, 0f, 9.94f, 10.04f)]   // the game's delay, read from SE_Cozy
    public void RestedFollowsRestingAfterTheDelay(bool instant, float delay, float min, float max)
    {
        ModConfig.InstantRested.Value = instant;
        ModConfig.CozyDelay.Value = delay;
        _player.m_roofOverhead = true;
        // Waiting for Resting first means the time measured next is the delay alone.
        SecondsUntil(() => _player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectResting));
        Assert.InRange(SecondsUntil(() => Rested() != null), min, max);
    }

    [Fact]
    public void RestedTimerFillsToItsTargetThenFollowsAComfortDrop()
    {
        ModConfig.FillSpeed.Value = 2f;
        _player.m_roofOverhead = true;
        // The level is 1 + 3 + 1 = 5, so the Rested target is 480 + 4 * 60 = 720 s.
        _player.m_nearbyComfort = 3;   // target 480 + (5 - 1) * 60 s
        SecondsUntil(() => Rested() != null);
        // With gradual fill, Rested starts at about 1 s instead of at its target.
        Assert.InRange(Rested()!.GetRemaningTime(), 0.9f, 1.1f);
        Assert.InRange(SecondsUntil(() => Rested()!.GetRemaningTime() >= 720f), 4.8f, 5.2f);   // 10 s / FillSpeed

        _player.m_nearbyComfort = 0;   // target 480 + (2 - 1) * 60 s
        // The level drops to 2, so the target is 540 s; after 60 s the timer has run down from 720
        // to 660.
        SecondsUntil(() => false, limit: 60f);
        Assert.InRange(Rested()!.GetRemaningTime(), 659f, 661f);   // runs down from the best value
        // After 150 s more it would reach 510, below 540, so it is held at the new target.
        SecondsUntil(() => false, limit: 150f);
        Assert.InRange(Rested()!.GetRemaningTime(), 539.9f, 540f);   // then stays at the new target

        ModConfig.GradualFill.Value = false;
        NewPlayer();
        _player.m_roofOverhead = true;
        _player.m_nearbyComfort = 3;
        SecondsUntil(() => Rested() != null);
        Assert.True(Rested()!.GetRemaningTime() >= 660f);   // the game's jump to the target
    }

    [Fact]
    public void HideSecondsShowsTheRestedTimerInMinutes()
    {
        // 754 s is 12 min 34 s: 754 / 60 = 12 and 754 % 60 = 34. Hiding the seconds gives 13m,
        // rounded up, and leaves the Resting text unchanged.
        var rested = new SE_Rested { m_ttl = 754f };
        var resting = new SE_Cozy { m_ttl = 754f };
        rested.Setup(_player);
        resting.Setup(_player);
        Assert.Equal("12:34", rested.GetIconText());

        ModConfig.HideSeconds.Value = true;
        Assert.Equal("13m", rested.GetIconText());
        Assert.Equal("12:34", resting.GetIconText());
    }

    [Theory]
    [InlineData(1f, 2)]
    [InlineData(0f, 0)]
    public void StatsAreLoggedEachInterval(float interval, int lines)
    {
        ModConfig.DebugStatsInterval.Value = interval;
        // With a 1 s interval, 2.5 s of frames give lines at 1 s and 2 s; an interval of 0 gives
        // none.
        var log = Capture(() => SecondsUntil(() => false, limit: 2.5f));
        var line = new Regex(@"\[stats\] abri [\d.,]+/s, confort [\d.,]+/s, cout confort moyen [\d.,]+ us");
        Assert.Equal(lines, line.Matches(log).Count);
    }

    /// <summary>
    /// Sets the game's local player too, so the plug-in treats _player as local.
    /// </summary>
    private void NewPlayer() => Player.m_localPlayer = _player = new Player();

    private StatusEffect? Rested() => _player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);

    /// <summary>Plays frames, the player moving at speed m/s, until done; returns the seconds played.</summary>
    private float SecondsUntil(Func<bool> done, float speed = 0f, float limit = 30f)
    {
        var frames = 0;
        // The limit ends a condition that never holds; callers pass () => false to play a set
        // number of seconds.
        while (!done() && frames * Dt < limit)
        {
            frames++;
            Time.time += Dt;
            // Moves the player along x by speed * Dt each frame; a speed of 0 keeps the player
            // still.
            _player.transform.position = new Vector3(_player.transform.position.x + speed * Dt, 0f, 0f);
            _player.FixedUpdate(Dt);
        }
        return frames * Dt;
    }

    private static void Unity(string message)
        => typeof(Plugin).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(LoadedPlugin, null);

    private static string Capture(Action action)
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            // Console output is restored in finally, even if the action throws.
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /// <summary>
    /// Kept from inlining so that calls reach the patched method.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static float Half(float x) => x / 2f;
}
