/*
 * A pen's target across the game's save and load of its task data, and a destroyed pen forgetting
 * it.
 */
using System.Reflection;
using SmolkrPenGenderTargets.Runtime;
using SSSGame;
using SSSGame.UI;
using UnityEngine;

/// <summary>
/// Checks that a pen's females-to-keep target travels through the game's SerializeTaskData and
/// DeserializeTaskData into a new pen and its row. Checks that a pen with no target writes no key.
/// Checks that destroying a pen drops both its stored target and its chosen victim.
/// </summary>
public class SaveLoadTests : LoadedPluginTest
{
    [Fact]
    public void A_saved_target_is_loaded_into_the_new_pen_and_its_row()
    {
        var pen = Pen(4);
        PenTargetStore.Set(pen, 3);

        // The receiving pen starts with a different limit, and its target comes only from the
        // saved data.
        var loaded = Pen(0);
        loaded.DeserializeTaskData(pen.SerializeTaskData());

        Assert.True(PenTargetStore.TryGet(loaded, out var target) && target == 3);
        var panel = TaskDataPanel.Create();
        panel.SetTaskData(loaded._slaughterTaskData);
        Assert.Equal("3", panel.transform.Find("SPGT_FemalesToKeepRow/QuantityControl/Value").GetComponent<TMPro.TMP_Text>().text);
    }

    [Fact]
    public void A_pen_without_a_target_saves_no_key_and_loads_none()
    {
        var data = Pen(4).SerializeTaskData();
        // With no target set, the saved data holds no spgt_femalesToKeep element, and loading it
        // leaves the new pen without an entry.
        Assert.Null(data.GetElement("spgt_femalesToKeep"));

        var loaded = Pen(4);
        loaded.DeserializeTaskData(data);
        Assert.False(PenTargetStore.TryGet(loaded, out _));
    }

    [Fact]
    public void A_destroyed_pen_forgets_its_target_and_its_selection()
    {
        // A limit of 1, with one adult female and one adult male.
        var pen = Pen(1, (true, true), (false, true));
        PenTargetStore.Set(pen, 1);
        var victim = pen.GetSmolkrToSlaughter();

        UnityEngine.Object.Destroy(pen.gameObject);

        // Reads the private static table, keyed by the pen's native pointer, to show that the
        // entry is gone.
        var targets = (Dictionary<nint, int>)typeof(PenTargetStore)
            .GetField("FemalesToKeepByPen", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        Assert.False(targets.ContainsKey(pen.Pointer));
        // The victim chosen before the pen was destroyed is now logged as an unselected death, so
        // the selection was forgotten too.
        SlaughterLog.Died(pen, victim);
        Assert.Contains("event=smolkr_died_unselected", Log);
    }
}
