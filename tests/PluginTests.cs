/*
 * Loading and unloading the plug-in as the loader does: its config, its patches, and that Unload
 * leaves other mods' patches in place.
 */
using HarmonyLib;
using SmolkrPenGenderTargets;
using SSSGame;
using SSSGame.UI;

/// <summary>
/// Checks the plug-in's load line and patch effect on a TaskDataPanel. It checks that Unload
/// removes only this mod's Harmony patches while another owner's patch stays. It also checks that a
/// fresh Load reads a written config file into the shared entries.
/// </summary>
public class PluginTests : LoadedPluginTest
{
    /// <summary>
    /// An empty prefix, used only to give the method a second Harmony owner.
    /// </summary>
    private static void OtherModPrefix()
    {
    }

    [Fact]
    public void Load_installs_the_patches_and_Unload_removes_this_mods_only()
    {
        Assert.Contains("Smolkr Pen Gender Targets 1.0.0 loaded (enabled=True).", Log);
        var panel = TaskDataPanel.Create();
        panel.SetTaskData(Pen(4)._slaughterTaskData);
        // The unpatched panel has one child, so the second child here is the added row.
        Assert.Equal(2, panel.transform.childCount);

        var otherMod = new Harmony("another.mod");
        otherMod.Patch(AccessTools.Method(typeof(AnimalPen), nameof(AnimalPen.OnPetDied)), new HarmonyMethod(typeof(PluginTests), nameof(OtherModPrefix)));
        Plugin.Unload();
        // Owners are collected before the other mod unpatches itself, so "another.mod" still
        // appears and shows that this mod's Unload left its patch alone.
        var owners = Harmony.GetAllPatchedMethods().SelectMany(method => Harmony.GetPatchInfo(method).Owners).ToList();
        otherMod.UnpatchSelf();
        Assert.DoesNotContain(Plugin.PluginGuid, owners);
        Assert.Contains("another.mod", owners);
        var unpatched = TaskDataPanel.Create();
        unpatched.SetTaskData(Pen(4)._slaughterTaskData);
        // After Unload, SetTaskData no longer adds the row.
        Assert.Equal(1, unpatched.transform.childCount);
    }

    [Fact]
    public void Load_binds_the_config_files_values()
    {
        // The base class's plug-in is unloaded first, so only the configured instance is loaded
        // while the file is read.
        Plugin.Unload();
        var path = Path.Combine("BepInEx", "config", Plugin.PluginGuid + ".cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The file is written under BepInEx/config/<guid>.cfg, relative to the working directory,
        // and sets every entry away from its default.
        File.WriteAllText(path, "[General]\nEnabled = false\n\n[Interface]\nShowRow = false\nRowOffsetX = 2.5\nRowOffsetY = -4\n");
        var configured = new Plugin();
        try
        {
            configured.Load();
        }
        finally
        {
            // Unloading and deleting the file in finally keeps a failed Load from leaving patches
            // or the file behind.
            configured.Unload();
            File.Delete(path);
        }
        Assert.Contains("loaded (enabled=False)", Log);
        // The entries, read after Load, hold the file's values.
        Assert.Equal((false, 2.5f, -4f), (Plugin.ShowRow.Value, Plugin.RowOffsetX.Value, Plugin.RowOffsetY.Value));
    }
}
