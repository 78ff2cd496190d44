/*
 * Boots the mod under BepInEx. Load first publishes the logger, then binds four config entries,
 * then applies every Harmony patch in the assembly. That order matters because patches read Log
 * and the config values from their very first call. The static properties are the shared state
 * that every other class reads. If patching fails, the error is logged and swallowed and the game
 * runs unmodified; Unload removes whatever patches this instance applied.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace SmolkrPenGenderTargets;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public sealed partial class Plugin : BasePlugin
{
    /// <summary>
    /// Assigned once in Load before any patch can run; the null! initialisers rely on that order.
    /// </summary>
    internal static ManualLogSource Log { get; private set; } = null!;
    internal static ConfigEntry<bool> Enabled { get; private set; } = null!;
    internal static ConfigEntry<bool> ShowRow { get; private set; } = null!;
    internal static ConfigEntry<float> RowOffsetX { get; private set; } = null!;
    internal static ConfigEntry<float> RowOffsetY { get; private set; } = null!;

    /// <summary>
    /// Null until InstallPatches constructs it, and still null if that constructor throws, which is
    /// why Unload uses a null-conditional call.
    /// </summary>
    private Harmony? _harmony;

    public override void Load()
    {
        Log = base.Log;
        // Config has to be bound before PatchAll, because patched methods may read Enabled or
        // ShowRow as soon as the game calls them.
        BindConfig();
        InstallPatches();
        Log.LogInfo($"{PluginName} {PluginVersion} loaded (enabled={Enabled.Value}).");
    }

    public override bool Unload()
    {
        // UnpatchSelf removes only the patches registered under this instance's Harmony ID,
        // leaving other mods' patches in place.
        _harmony?.UnpatchSelf();
        return true;
    }

    private void BindConfig()
    {
        Enabled = Config.Bind(
            "General",
            "Enabled",
            defaultValue: true,
            "Master switch. When false, every smolkr pen slaughters exactly as in vanilla, whatever each " +
            "pen's gender targets are set to. The targets themselves are kept.");

        ShowRow = Config.Bind(
            "Interface",
            "ShowRow",
            defaultValue: true,
            "Add a 'Females to keep' row under the slaughter limit in a smolkr pen's slaughter task. " +
            "Turning this off hides the row only; pens keep using the targets they already have.");

        RowOffsetX = Config.Bind(
            "Interface",
            "RowOffsetX",
            defaultValue: 0f,
            "Moves the 'Females to keep' row sideways, in UI units. Only needed if the row overlaps " +
            "something after a game update; the default places it directly under the slaughter limit.");

        RowOffsetY = Config.Bind(
            "Interface",
            "RowOffsetY",
            defaultValue: 0f,
            "Moves the 'Females to keep' row up (positive) or down (negative), in UI units. " +
            "Only needed if the row overlaps something after a game update.");
    }

    private void InstallPatches()
    {
        try
        {
            _harmony = new Harmony(PluginGuid);
            // PatchAll scans this assembly for every HarmonyPatch class, including
            // KennelDestroyPatch and PenSerializePatch, and applies them all at once.
            _harmony.PatchAll();
            Log.LogInfo("Harmony patches installed.");
        }
        catch (System.Exception e)
        {
            // A patch failure must never destabilise the game: the mod simply behaves as vanilla.
            Log.LogError(
                "Failed to install Harmony patches - smolkr pens will behave as vanilla. " +
                "This usually means ASKA updated and the interop assemblies need regenerating. " +
                $"Details: {e}");
        }
    }
}
