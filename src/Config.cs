/*
 * Declares the shelter reactivity modes and binds every user setting to the BepInEx config file,
 * in numbered sections. The static fields start as null! and are only usable after Init has run;
 * Plugin.Awake calls Init before applying the Harmony patches. The patches and CoverScheduler read
 * each entry's Value on every call instead of caching it, so edits made while the game runs take
 * effect at once.
 */
namespace LiveComfort;
using BepInEx.Configuration;

/// <summary>
/// Chosen by CoverScheduler.GetCoverInterval. Adaptive compares the distance moved since the last
/// shelter check with MoveThreshold. FixedInterval returns FixedCoverInterval. EveryFrame returns
/// 0.
/// </summary>
public enum ReactivityMode
{
    /// <summary>Haute frequence quand le joueur bouge, frequence de base du jeu quand il est immobile.</summary>
    Adaptive,
    /// <summary>Un intervalle constant quoi qu'il arrive.</summary>
    FixedInterval,
    /// <summary>Recalcul a chaque image physique (environ 50 Hz). Le plus reactif, le plus cher.</summary>
    EveryFrame
}

internal static class ModConfig
{
    /// <summary>
    /// When false, GetCoverInterval returns the game's 1 s, the patches return early, and SE_Cozy
    /// gets back its captured base delay.
    /// </summary>
    internal static ConfigEntry<bool> Enabled = null!;

    // --- Abri : frequence de recalcul ---
    internal static ConfigEntry<ReactivityMode> Mode = null!;
    /// <summary>
    /// Only Adaptive mode uses MovingCoverInterval and IdleCoverInterval. The scheduler also floors
    /// the idle value at 0.05.
    /// </summary>
    internal static ConfigEntry<float> MovingCoverInterval = null!;
    internal static ConfigEntry<float> IdleCoverInterval = null!;
    internal static ConfigEntry<float> FixedCoverInterval = null!;
    /// <summary>
    /// Compared as a squared distance, so the default 0.1 m means moving once sqrMagnitude reaches
    /// 0.01.
    /// </summary>
    internal static ConfigEntry<float> MoveThreshold = null!;

    // --- Confort ---
    internal static ConfigEntry<bool> LiveComfortLevel = null!;
    /// <summary>
    /// The comfort interval follows the last shelter decision. FixedInterval and EveryFrame count
    /// as moving, so they always use MovingComfortInterval.
    /// </summary>
    internal static ConfigEntry<float> MovingComfortInterval = null!;
    /// <summary>
    /// At 0, ShouldRecomputeComfort returns false while idle, but its timer keeps adding dt.
    /// </summary>
    internal static ConfigEntry<float> IdleComfortInterval = null!;

    // --- Repose ---
    internal static ConfigEntry<bool> InstantRested = null!;
    /// <summary>
    /// Only applied when InstantRested is on. Otherwise SE_Cozy gets the base delay it read from
    /// the game.
    /// </summary>
    internal static ConfigEntry<float> CozyDelay = null!;
    /// <summary>
    /// The InShelter postfix keeps returning true until this many seconds have passed since it last
    /// saw true.
    /// </summary>
    internal static ConfigEntry<float> ShelterLossGrace = null!;

    // --- Minuteur ---
    internal static ConfigEntry<bool> GradualFill = null!;
    /// <summary>
    /// Fill time is the base delay divided by FillSpeed, floored at 0.05 s. With a 10 s delay and a
    /// speed of 2, a full fill takes 5 s. The range minimum of 0.1 keeps the divisor above zero.
    /// </summary>
    internal static ConfigEntry<float> FillSpeed = null!;
    /// <summary>
    /// When off, a timer already at or above its target is left untouched.
    /// </summary>
    internal static ConfigEntry<bool> CapOnComfortDrop = null!;
    internal static ConfigEntry<bool> HideSeconds = null!;

    // --- Diagnostic ---
    internal static ConfigEntry<bool> DebugLogging = null!;
    /// <summary>
    /// At 0, both the stopwatch around the comfort computation and the periodic summary are
    /// skipped.
    /// </summary>
    internal static ConfigEntry<float> DebugStatsInterval = null!;

    /// <summary>
    /// Must run once, before any patch reads a field.
    /// </summary>
    internal static void Init(ConfigFile cfg)
    {
        // BepInEx stores saved values by section and key. Changing these strings or the keys below
        // drops users' saved settings back to their defaults.
        const string gen = "1 - General";
        const string cov = "2 - Shelter";
        const string cft = "3 - Comfort";
        const string rst = "4 - Rested";
        const string tmr = "5 - Timer";
        const string dbg = "9 - Debug";

        Enabled = cfg.Bind(gen, "Enabled", true,
            "Enables every change made by the mod. Unchecking restores the base game behaviour without restarting.");

        Mode = cfg.Bind(cov, "Mode", ReactivityMode.Adaptive,
            "Adaptive: high frequency only while the player moves, base game rate when standing still. "
            + "FixedInterval: constant interval no matter what. EveryFrame: recomputed every physics frame (~50 Hz), "
            + "the most reactive and the most expensive.");

        // At 0, the shelter check runs on every UpdateCover call while the player is moving.
        MovingCoverInterval = cfg.Bind(cov, "MovingInterval", 0.05f, new ConfigDescription(
            "Minimum seconds between two shelter checks while the player moves. 0 = every physics frame (~50 Hz). "
            + "This check allocates no memory.",
            new AcceptableValueRange<float>(0f, 1f)));

        IdleCoverInterval = cfg.Bind(cov, "IdleInterval", 1.0f, new ConfigDescription(
            "Seconds between two shelter checks while the player stands still. 1.0 = exactly the base game. "
            + "Raising it to 2 or 3 makes the mod cheaper than the base game when standing still, at the cost of "
            + "a slower detection if a roof is built above you.",
            new AcceptableValueRange<float>(0.05f, 10f)));

        FixedCoverInterval = cfg.Bind(cov, "FixedInterval", 0.1f, new ConfigDescription(
            "Used only in FixedInterval mode. 0.1 = 10 Hz.",
            new AcceptableValueRange<float>(0f, 5f)));

        MoveThreshold = cfg.Bind(cov, "MoveThreshold", 0.1f, new ConfigDescription(
            "Distance in metres travelled since the last check beyond which the player is considered moving (Adaptive mode).",
            new AcceptableValueRange<float>(0.01f, 5f)));

        LiveComfortLevel = cfg.Bind(cft, "LiveComfortLevel", true,
            "Recomputes the comfort level outside the base game's 2 second cycle.");

        // Same key as the shelter MovingInterval. Only the section tells the two apart.
        MovingComfortInterval = cfg.Bind(cft, "MovingInterval", 0.1f, new ConfigDescription(
            "Minimum seconds between two comfort recomputations while the player moves. 0.1 = 10 Hz. "
            + "Do not go below 0.05: the game's furniture sort boxes an enum on every comparison, which puts the garbage collector under pressure.",
            new AcceptableValueRange<float>(0f, 2f)));

        IdleComfortInterval = cfg.Bind(cft, "IdleInterval", 0.25f, new ConfigDescription(
            "Seconds between two comfort recomputations while the player stands still. Keeps placing a piece "
            + "of furniture reactive even when not moving. 0 = no recomputation, left entirely to the base game, "
            + "which already does it every 2 seconds: the cheapest setting.",
            new AcceptableValueRange<float>(0f, 30f)));

        InstantRested = cfg.Bind(rst, "InstantRested", true,
            "Removes the 10 second delay of SE_Cozy before the Rested effect is granted.");

        CozyDelay = cfg.Bind(rst, "RestedDelay", 0f, new ConfigDescription(
            "Seconds to spend in comfort before getting the Rested effect. The base game uses 10. 0 = immediate (on the next frame).",
            new AcceptableValueRange<float>(0f, 60f)));

        ShelterLossGrace = cfg.Bind(rst, "ShelterLossGrace", 0.5f, new ConfigDescription(
            "Grace time before the player is considered out of shelter. Prevents the Resting effect from "
            + "flickering while standing on a doorstep, which would repeat its message and instantiate its effect "
            + "every frame. Also affects wind, cloth and indoor audio, which read the same InShelter(). 0 = disables this fix.",
            new AcceptableValueRange<float>(0f, 5f)));

        GradualFill = cfg.Bind(tmr, "GradualFill", true,
            "Fills the Rested timer gradually instead of making it jump to its target value. "
            + "Unchecking restores the base game behaviour.");

        FillSpeed = cfg.Bind(tmr, "FillSpeed", 1.0f, new ConfigDescription(
            "Fill speed multiplier. 1.0 = a full fill, from zero to the target value, takes exactly the base game's "
            + "waiting time (10 s). 2.0 = twice as fast.",
            new AcceptableValueRange<float>(0.1f, 20f)));

        CapOnComfortDrop = cfg.Bind(tmr, "CapOnComfortDrop", true,
            "When comfort drops, the timer runs down naturally to the new target, then stays there. "
            + "Unchecking keeps the best value reached, like the base game.");

        HideSeconds = cfg.Bind(tmr, "HideSeconds", false,
            "Shows the Rested timer in minutes only, rounded up to the next minute (13m instead of 12:34). "
            + "Unchecked, the timer keeps the base game display.");

        // The key is VerboseLogging although the field is DebugLogging. When on, a line is logged
        // only when a live recomputation changes the comfort level.
        DebugLogging = cfg.Bind(dbg, "VerboseLogging", false, "Logs every comfort level change. Used to measure latency.");
        DebugStatsInterval = cfg.Bind(dbg, "StatsInterval", 0f, new ConfigDescription(
            "Seconds between two performance summaries in the log (recomputations per second, "
            + "average cost of the comfort computation). 0 = disabled.",
            new AcceptableValueRange<float>(0f, 60f)));
    }

}
