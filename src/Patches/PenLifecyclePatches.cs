/*
 * Three Harmony hooks that tie the mod's per-pen state to the pen's lifecycle. The prefix on
 * Kennel.OnDestroy clears both pointer-keyed tables before the native object goes away. The
 * postfix on AnimalPen.SerializeTaskData appends the pen's stored target to the data object the
 * game has just built, and the postfix on AnimalPen.DeserializeTaskData puts it back when the
 * game loads. Errors in the save and load hooks are logged and never propagate into the game.
 */
using HarmonyLib;
using SandSailorStudio.Storage;
using SSSGame;
using SSSGame.AI;
using SmolkrPenGenderTargets.Runtime;

namespace SmolkrPenGenderTargets.Patches;

/// <summary>
/// Drops a destroyed pen's stored target.
/// </summary>
/// <remarks>
/// Native pointers are reused after a pen is destroyed, so leaving a stale entry would apply one pen's
/// target to an unrelated pen built in its place.
/// </remarks>
[HarmonyPatch(typeof(Kennel), nameof(Kennel.OnDestroy))]
internal static class KennelDestroyPatch
{
    private static void Prefix(Kennel __instance)
    {
        if (__instance == null)
        {
            return;
        }
        // Runs as a prefix, while the object is still alive, and clears both tables with the same
        // pointer value so neither keeps an entry for this pen.
        PenTargetStore.Forget(__instance.Pointer);
        SlaughterLog.Forget(__instance.Pointer);
    }
}

/// <summary>
/// Persists a smolkr pen's target whenever the game saves that pen.
/// </summary>
/// <remarks>
/// The target is written under the key spgt_femalesToKeep in the pen's task data.
/// <para>
/// A pen with no target is the common case and writes nothing, so pens that never use this mod gain
/// no extra data at all.
/// </para>
/// </remarks>
[HarmonyPatch(typeof(AnimalPen), nameof(AnimalPen.SerializeTaskData))]
internal static class PenSerializePatch
{
    internal const string TargetKey = "spgt_femalesToKeep";

    private static void Postfix(AnimalPen __instance, DataObject __result)
    {
        try
        {
            if (__result == null)
            {
                return;
            }
            if (!PenTargetStore.TryGet(__instance, out var femalesToKeep))
            {
                return;
            }
            // Only pens with a stored entry reach this line, so a pen whose row was set back to
            // Off writes no key.
            __result.AddElement(TargetKey, new DataElementInt(femalesToKeep));
        }
        catch (Exception exception)
        {
            Plugin.Log.LogError(
                $"SPGT event=save_failed - this pen's gender target was not saved. Details: {exception}");
        }
    }
}

/// <summary>
/// Restores a smolkr pen's target when the game loads that pen's task data.
/// </summary>
/// <remarks>
/// Data without the key, as every pen without a target saves, leaves the pen without a target.
/// </remarks>
[HarmonyPatch(typeof(AnimalPen), nameof(AnimalPen.DeserializeTaskData))]
internal static class PenDeserializePatch
{
    private static void Postfix(AnimalPen __instance, DataObject data)
    {
        try
        {
            var saved = data?.GetElement(PenSerializePatch.TargetKey)?.TryCast<DataElementInt>();
            if (saved == null)
            {
                return;
            }
            PenTargetStore.Set(__instance, saved.value);
        }
        catch (Exception exception)
        {
            Plugin.Log.LogError(
                $"SPGT event=load_failed - this pen's gender target was not loaded. Details: {exception}");
        }
    }
}
