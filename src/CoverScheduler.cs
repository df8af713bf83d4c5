namespace LiveComfort;
using UnityEngine;

/// <summary>
/// Plafond de frequence pour le calcul d'abri et le niveau de confort.
///
/// Le jeu les recalcule toutes les secondes. La question n'est pas de les calculer plus vite :
/// c'est de le faire seulement quand quelque chose a change.
/// </summary>
internal static class CoverScheduler
{
    /// <summary>
    /// The state follows one player at a time. EnsurePlayer resets everything when a different
    /// Player instance shows up.
    /// </summary>
    private static Player? _player;
    private static Vector3 _lastCoverPos;
    private static bool _primed;
    private static bool _lastDecisionWasMoving;
    private static float _comfortTimer;

    // Compteurs de diagnostic, utilises uniquement pour mesurer l'etat avant/apres.
    private static int _coverCount;
    private static int _comfortCount;
    private static long _comfortTicks;
    private static readonly System.Diagnostics.Stopwatch Watch = new();
    private static float _statsTimer;

    /// <summary>
    /// The first position becomes the movement reference. Starting as moving lets comfort use the
    /// moving interval until the first real decision.
    /// </summary>
    private static void EnsurePlayer(Player p)
    {
        if (_primed && ReferenceEquals(_player, p))
            return;
        _player = p;
        _lastCoverPos = p.transform.position;
        _primed = true;
        _lastDecisionWasMoving = true;
        _comfortTimer = 0f;
    }

    /// <summary>
    /// Intervalle (en secondes) entre deux evaluations d'abri. Lu par le patch du transpileur
    /// a chaque frame : la configuration passe donc en direct.
    ///
    /// La detection d'un mouvement compare la position actuelle du joueur a celle du dernier
    /// calcul d'abri.
    /// </summary>
    internal static float GetCoverInterval(Player player)
    {
        // When disabled, this returns the base game's 1 s and marks the player idle, so comfort
        // falls back to the idle interval.
        if (player == null || ModConfig.Enabled == null || !ModConfig.Enabled.Value)
        {
            _lastDecisionWasMoving = false;
            return 1f; // base du jeu
        }

        EnsurePlayer(player);

        var mode = ModConfig.Mode.Value;
        if (mode == ReactivityMode.FixedInterval)
        {
            _lastDecisionWasMoving = true;
            return Mathf.Max(0f, ModConfig.FixedCoverInterval.Value);
        }
        if (mode == ReactivityMode.EveryFrame)
        {
            _lastDecisionWasMoving = true;
            return 0f;
        }

        // This measures from the position at the last recomputation, not the last frame. Slow
        // drift accumulates until it crosses the threshold.
        var d = player.transform.position - _lastCoverPos;
        var th = ModConfig.MoveThreshold.Value;
        _lastDecisionWasMoving = d.sqrMagnitude >= th * th;
        return _lastDecisionWasMoving
            ? Mathf.Max(0f, ModConfig.MovingCoverInterval.Value)
            : Mathf.Max(0.05f, ModConfig.IdleCoverInterval.Value);
    }

    /// <summary>Appele par le patch a chaque calcul d'abri effectue par le jeu.</summary>
    internal static void OnCoverRecomputed(Player player)
    {
        EnsurePlayer(player);
        _lastCoverPos = player.transform.position;
        _coverCount++;
    }

    /// <summary>True si le niveau de confort doit etre recalcule, hors du cycle du jeu.</summary>
    internal static bool ShouldRecomputeComfort(float dt)
    {
        if (!ModConfig.LiveComfortLevel.Value)
            return false;

        _comfortTimer += dt;
        var iv = _lastDecisionWasMoving
            ? Mathf.Max(0f, ModConfig.MovingComfortInterval.Value)
            : ModConfig.IdleComfortInterval.Value;

        // An idle interval of 0 means never. A moving interval of 0 means every call.
        if (!_lastDecisionWasMoving && iv <= 0f)
            return false;
        if (_comfortTimer < iv)
            return false;

        // The timer is reset rather than reduced by the interval, so a long frame triggers no
        // catch-up burst.
        _comfortTimer = 0f;
        return true;
    }

    internal static void BeginComfort()
    {
        if (ModConfig.DebugStatsInterval.Value > 0f) Watch.Restart();
    }
    internal static void EndComfort()
    {
        if (ModConfig.DebugStatsInterval.Value <= 0f) return;
        Watch.Stop();
        _comfortTicks += Watch.ElapsedTicks;
        _comfortCount++;
    }

    /// <summary>Journalise un resume periodique. Ne fait rien si la configuration vaut 0.</summary>
    internal static void TickStats(float dt)
    {
        var iv = ModConfig.DebugStatsInterval.Value;
        if (iv <= 0f) return;
        _statsTimer += dt;
        if (_statsTimer < iv) return;

        // This converts ticks to microseconds per call. For example, 30000 ticks at 10 MHz over 10
        // calls gives 300 us.
        var avg = _comfortCount > 0
            ? _comfortTicks * 1_000_000.0 / System.Diagnostics.Stopwatch.Frequency / _comfortCount
            : 0;
        // _statsTimer is at least iv here, which is above 0, so the rates never divide by zero.
        Plugin.Log?.LogInfo($"[stats] abri {_coverCount / _statsTimer:0.0}/s, confort {_comfortCount / _statsTimer:0.0}/s, cout confort moyen {avg:0.0} us");
        _statsTimer = 0f; _coverCount = 0; _comfortCount = 0; _comfortTicks = 0;
    }
}
