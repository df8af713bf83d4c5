namespace LiveComfort.Patches;
using HarmonyLib;
using UnityEngine;

/// <summary>
/// The game makes the Rested timer jump to its target value
/// m_baseTTL + (comfortLevel - 1) * m_TTLPerComfortLevel.
///
/// Live Comfort fills the timer gradually instead, reaching that same target value over the
/// base game's waiting time. On a drop of comfort, it then lets the timer run down to the new
/// target instead of keeping the best value reached. That second part is kept behind a
/// configuration value because visibly taking comfort away is a choice, not a consequence.
/// </summary>
internal static class RestedTimer
{
    /// <summary>
    /// Outside Resting, or for other players, the base game's TTL logic runs untouched.
    /// </summary>
    internal static bool ShouldManage(StatusEffect se)
    {
        if (!ModConfig.Enabled.Value || !ModConfig.GradualFill.Value) return false;
        if (se.m_character is not Player p) return false;
        if (!Plugin.IsLocalPlayer(p)) return false;
        return p.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectResting);
    }
}

/// <summary>Skips the base game's assignment of the fill target.</summary>
[HarmonyPatch(typeof(SE_Rested), "UpdateTTL")]
internal static class SE_Rested_UpdateTTL_Patch
{
    /// <summary>
    /// Returning false skips the original UpdateTTL.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(SE_Rested __instance)
        => !RestedTimer.ShouldManage(__instance);
}

/// <summary>Prevents applying the target value at the very first frame, which would skip the fill.</summary>
[HarmonyPatch(typeof(SE_Rested), nameof(SE_Rested.Setup))]
internal static class SE_Rested_Setup_Patch
{
    [HarmonyPostfix]
    private static void Postfix(SE_Rested __instance, ref float ___m_time)
    {
        if (!RestedTimer.ShouldManage(__instance)) return;
        // This starts the fill from 1 s remaining rather than from the full target.
        __instance.m_ttl = 1f;
        ___m_time = 0f;
    }
}

/// <summary>Fills the timer gradually instead of making it jump to its target value.</summary>
[HarmonyPatch(typeof(SE_Rested), nameof(SE_Rested.UpdateStatusEffect))]
internal static class SE_Rested_UpdateStatusEffect_Patch
{
    [HarmonyPostfix]
    private static void Postfix(SE_Rested __instance, float dt, ref float ___m_time)
    {
        if (!RestedTimer.ShouldManage(__instance)) return;
        if (__instance.m_character is not Player p) return;

        // The level is clamped to 1, so the target never falls below m_baseTTL.
        var level = Mathf.Max(1, p.GetComfortLevel());
        // For example, with a base of 480, 60 per level and level 5, the target is 480 + 4 * 60 =
        // 720.
        var target = __instance.m_baseTTL + (level - 1) * __instance.m_TTLPerComfortLevel;
        // Remaining time, as the base game shows it.
        var ttl = __instance.m_ttl - ___m_time;

        if (ttl < target)
        {
            // fill rate = target / (base game delay / FillSpeed). With the defaults, a full fill
            // takes the same 10 s as the base game's waiting time.
            var fillTime = Mathf.Max(0.05f, SE_Cozy_Patch.VanillaDelay / ModConfig.FillSpeed.Value);
            // With a 720 target and a 10 s fill time, this fills 72 s of timer per second.
            var rate = target / fillTime;
            // Min stops at the target. Once the timer is below a lower target, this branch also
            // holds it there.
            ttl = Mathf.Min(target, ttl + (rate + 1f) * dt);   // +1 makes up for the remaining time counting down meanwhile
        }
        else if (!ModConfig.CapOnComfortDrop.Value)
        {
            // Returning leaves m_ttl and m_time alone, so the base game's countdown continues from
            // the higher value.
            return;  // Keep the best value reached, as the base game.
        }
        // Otherwise the timer runs down naturally to the new target.
        __instance.m_ttl = ttl;
        // The remaining time is folded into m_ttl with m_time zeroed, so m_ttl - m_time equals
        // ttl.
        ___m_time = 0f;
    }
}

/// <summary>
/// Shown in the buff list : displays the remaining time rounded up to the next minute instead of
/// mm:ss.
/// </summary>
[HarmonyPatch(typeof(StatusEffect), nameof(StatusEffect.GetIconText))]
internal static class StatusEffect_GetIconText_Patch
{
    [HarmonyPostfix]
    private static void Postfix(StatusEffect __instance, ref string __result)
    {
        if (__instance is not SE_Rested) return;   // Only the Rested timer
        if (!ModConfig.Enabled.Value || !ModConfig.HideSeconds.Value) return;
        // An empty result means the game shows no text, so that stays as it is.
        if (string.IsNullOrEmpty(__result)) return;
        if (!Plugin.IsLocalPlayer(__instance.m_character as Player)) return;

        // For example, 754 s is 12.57 minutes, which rounds up to "13m".
        __result = Mathf.CeilToInt(__instance.GetRemaningTime() / 60f) + "m";
    }
}
