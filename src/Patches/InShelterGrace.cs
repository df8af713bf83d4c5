namespace LiveComfort.Patches;
using HarmonyLib;
using UnityEngine;

/// <summary>
/// Adds a grace time before InShelter() returns false.
///
/// Without it, standing on a doorstep makes the shelter state flicker, and with it the Resting
/// effect, which repeats its message and instantiates its effect every frame. The flicker also
/// reaches wind, cloth and indoor audio, which read the same InShelter().
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.InShelter))]
internal static class Player_InShelter_Patch
{
    private static Player? _player;
    /// <summary>
    /// -999 keeps the grace from applying until InShelter has returned true once for this player.
    /// </summary>
    private static float _lastTrueAt = -999f;

    [HarmonyPostfix]
    private static void Postfix(Player __instance, ref bool __result)
    {
        if (!ModConfig.Enabled.Value) return;
        var grace = ModConfig.ShelterLossGrace.Value;
        if (grace <= 0f) return;
        if (!Plugin.IsLocalPlayer(__instance)) return;

        // A new Player instance drops the old timestamp, so the previous character cannot extend
        // the shelter.
        if (!ReferenceEquals(_player, __instance)) { _player = __instance; _lastTrueAt = -999f; }

        if (__result) { _lastTrueAt = Time.time; return; }
        // With a grace of 0.5 and the last true at t=10, a false result is still reported as true
        // at 10.3 and passes through at 10.5.
        if (Time.time - _lastTrueAt < grace) __result = true;
    }
}
