/*
 * Two Harmony hooks that put the planner and the evidence log on the pen's slaughter path. The
 * postfix on AnimalPen.GetSmolkrToSlaughter replaces the game's choice with the planned victim, or
 * with none when the plan declines, for a pen that has a target while the mod is enabled; an
 * unreadable pen or a failure keeps the game's choice. The prefix on AnimalPen.OnPetDied logs each
 * smolkr's death against the pen's last selection.
 */
using HarmonyLib;
using SSSGame;
using SSSGame.AI;
using SmolkrPenGenderTargets.Runtime;

namespace SmolkrPenGenderTargets.Patches;

/// <summary>
/// Chooses the smolkr to slaughter by the pen's female target.
/// </summary>
/// <remarks>
/// With the mod disabled, or for a pen without a target, the game's own choice stands untouched.
/// </remarks>
[HarmonyPatch(typeof(AnimalPen), nameof(AnimalPen.GetSmolkrToSlaughter))]
internal static class SmolkrToSlaughterPatch
{
    private static void Postfix(AnimalPen __instance, ref DomesticSmolkr? __result)
    {
        try
        {
            if (!Plugin.Enabled.Value || !PenTargetStore.TryGet(__instance, out var femalesToKeep))
            {
                return;
            }
            var decision = PenReader.Plan(__instance, femalesToKeep, out var victim);
            if (decision == null)
            {
                return;
            }
            SlaughterLog.Selected(__instance, decision, victim);
            __result = victim;
        }
        catch (Exception exception)
        {
            SlaughterLog.Failed(exception);
        }
    }
}

/// <summary>Logs a smolkr's death in its pen as confirmed or unselected.</summary>
[HarmonyPatch(typeof(AnimalPen), nameof(AnimalPen.OnPetDied))]
internal static class PetDiedPatch
{
    private static void Prefix(AnimalPen __instance, Pet pet)
    {
        var smolkr = pet != null ? pet.GetComponent<DomesticSmolkr>() : null;
        if (smolkr != null)
        {
            SlaughterLog.Died(__instance, smolkr);
        }
    }
}
