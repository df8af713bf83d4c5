namespace LiveComfort.Patches;
using HarmonyLib;
using UnityEngine;

/// <summary>
/// SE_Cozy waits 10 s before making the player rested. This patch shortens that wait,
/// or restores the base game's value when the feature is off.
/// </summary>
[HarmonyPatch(typeof(SE_Cozy), nameof(SE_Cozy.UpdateStatusEffect))]
internal static class SE_Cozy_Patch
{
    /// <summary>
    /// 10 stays in use until the first SE_Cozy update captures the real value. It also sets the
    /// Rested fill duration.
    /// </summary>
    internal static float VanillaDelay = 10f;   // replaced by the base game's value at runtime
    private static bool _captured;

    [HarmonyPrefix]
    [HarmonyPriority(Priority.First)]
    private static void Prefix(SE_Cozy __instance)
    {
        if (!_captured)
        {
            // Only a positive delay is kept, so a zero never becomes the fill duration. The
            // capture happens once, on the first instance seen.
            if (__instance.m_delay > 0f) VanillaDelay = __instance.m_delay;
            _captured = true;
            Plugin.Log?.LogInfo($"SE_Cozy : delai du jeu de base = {VanillaDelay} s (sert aussi de duree de remplissage du minuteur).");
        }

        // When the feature is off, the base delay is written back on every update, which undoes
        // earlier changes without a restart.
        var target = ModConfig.Enabled.Value && ModConfig.InstantRested.Value
            ? Mathf.Max(0f, ModConfig.CozyDelay.Value)
            : VanillaDelay;

        if (__instance.m_delay != target)
            __instance.m_delay = target;
    }
}
