namespace LiveComfort.Patches;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

/// <summary>
/// La frequence du calcul d'abri.
///
/// Le jeu recalcule ce que "le joueur est-il a l'abri" toutes les secondes : le seuil
/// de 1f est cable en dur dans UpdateCover.
///
/// Le transpileur remplace ce 1f par un appel a CoverScheduler.GetCoverInterval(player),
/// qui rend l'intervalle configurable, y compris a chaud.
/// C'est le seul point du mod ou Harmony modifie le code d'une methode du jeu.
///
/// Postfix : apres le calcul, on tranche pour savoir s'il faut recalculer le confort tout de
/// suite ou seulement au prochain cycle du jeu.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.UpdateCover))]
internal static class Player_UpdateCover_Patch
{
    private static readonly MethodInfo IntervalGetter =
        AccessTools.Method(typeof(CoverScheduler), nameof(CoverScheduler.GetCoverInterval));

    /// <summary>
    /// Remplace la premiere occurrence de `ldc.r4 1.0` de UpdateCover par un appel a
    /// CoverScheduler.GetCoverInterval(this).
    /// </summary>
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var list = new List<CodeInstruction>(instructions);
        for (int i = 0; i < list.Count; i++)
        {
            // Only the first ldc.r4 1.0 is replaced. The patch depends on that one being the cover
            // threshold.
            if (list[i].opcode != OpCodes.Ldc_R4) continue;
            if (list[i].operand is not float f || f != 1f) continue;

            // The instruction is rewritten in place, so its labels survive and branches to it
            // still reach the new sequence. Loading this and calling the getter leaves one float
            // on the stack, just as ldc.r4 did.
            list[i].opcode = OpCodes.Ldarg_0;   // L'instance Player de UpdateCover
            list[i].operand = null;
            list.Insert(i + 1, new CodeInstruction(OpCodes.Call, IntervalGetter));
            Plugin.Log?.LogInfo("Player.UpdateCover : seuil d'abri rendu configurable.");
            return list;
        }

        // Returning the list unchanged keeps the game's 1 s threshold.
        Plugin.Log?.LogError("Player.UpdateCover : constante 1f introuvable, le seuil reste a 1 s. Le jeu a probablement ete mis a jour ; le reste du mod continue de fonctionner.");
        return list;
    }

    [HarmonyPostfix]
    private static void Postfix(Player __instance, float dt, float ___m_updateCoverTimer, ref int ___m_comfortLevel)
    {
        if (!ModConfig.Enabled.Value) return;
        if (!Plugin.IsLocalPlayer(__instance)) return;

        if (___m_updateCoverTimer == 0f)
            CoverScheduler.OnCoverRecomputed(__instance);

        // Stats tick every local update, even when comfort is not recomputed.
        CoverScheduler.TickStats(dt);

        if (!CoverScheduler.ShouldRecomputeComfort(dt))
            return;

        CoverScheduler.BeginComfort();
        // Meme calcul que celui du jeu.
        var level = SE_Rested.CalculateComfortLevel(__instance);
        CoverScheduler.EndComfort();

        if (ModConfig.DebugLogging.Value && level != ___m_comfortLevel)
            Plugin.Log?.LogInfo($"confort {___m_comfortLevel} -> {level} | abri={__instance.InShelter()}");

        // Writing through the ref stores the value in the game's field, which the game reads as
        // its current comfort level.
        ___m_comfortLevel = level;
    }
}
