/*
 * The one HarmonyX member that the served Lib.Harmony lacks: UnpatchSelf, which removes only the
 * patches registered under this instance's own ID.
 */
namespace HarmonyLib;

public static class HarmonyXExtensions
{
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
