/*
 * The "Females to keep" row in a smolkr pen's slaughter task, driven through the panel's and the
 * control's own calls as the player makes them.
 */
using SandSailorStudio.UI;
using SmolkrPenGenderTargets;
using SmolkrPenGenderTargets.Runtime;
using SSSGame;
using SSSGame.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the "Females to keep" row the mod adds to a TaskDataPanel by calling the panel's and the
/// row control's own methods. Each SetTaskData call with a pen's slaughter task data shows, hides
/// or rebuilds the row. The row's buttons then write the pen's entry in PenTargetStore, log a
/// targets_changed event and update the title. The row and its children are looked up by name on
/// every access, so a hidden or rebuilt row is still found. The limit control on the panel itself
/// sets the row's maximum.
/// </summary>
public class FemalesToKeepRowTests : LoadedPluginTest
{
    private readonly TaskDataPanel _panel = TaskDataPanel.Create();

    /// <summary>
    /// Null until a smolkr pen's task has been shown on this panel, because the row is only built
    /// then.
    /// </summary>
    private Transform? Row => _panel.transform.Find("SPGT_FemalesToKeepRow");
    private IncreaseDecreasePanel Control => Row!.Find("QuantityControl").GetComponent<IncreaseDecreasePanel>();
    private TMP_Text Title => Row!.Find("Title").GetComponent<TMP_Text>();

    [Fact]
    public void A_smolkr_pens_task_shows_the_row_and_its_buttons_set_the_pens_target()
    {
        // A pen with a limit of 4 and no smolkr.
        var pen = Pen(4);
        _panel.SetTaskData(pen._slaughterTaskData);

        // The row sits second among the panel's children.
        Assert.Equal(1, Row!.GetSiblingIndex());
        Assert.Equal(("Off", "Off"), (Control.ValueText.text, Control.InputField.text));
        Assert.Equal("Females to keep  (off - vanilla 50/50)", Title.text);
        // No component whose type name contains "Locali" sits on the title, which leaves the
        // literal title text in place.
        Assert.DoesNotContain(Title.GetComponents<Component>(), c => c.GetIl2CppType().Name.Contains("Locali"));
        Assert.False(Row.Find("MaterialsDiv").gameObject.activeSelf);

        // The first Increase moves Off to a stored target of 0. The second moves it to 1, and the
        // title then shows the males left: 4 − 1 = 3.
        Control.Increase();
        Assert.True(PenTargetStore.TryGet(pen, out var none) && none == 0);
        Control.Increase();
        Assert.True(PenTargetStore.TryGet(pen, out var one) && one == 1);
        Assert.Equal(("1", "Females to keep  (males: 3)"), (Control.ValueText.text, Title.text));
        // Each step logs one targets_changed event, so two steps log two.
        Assert.Equal(2, Count("event=targets_changed"));
        // Changing the row leaves the panel's own limit control and the pen's quantity at 4.
        Assert.Equal(4, _panel._quantityControlPanel.Value);
        Assert.Equal(4, pen._slaughterTaskData.itemInfoQuantity.quantity);

        // Two Decreases go from 1 to 0 and then to Off, which removes the pen's entry from the
        // store.
        Control.Decrease();
        Control.Decrease();
        Assert.False(PenTargetStore.TryGet(pen, out _));
        Assert.Contains("keep_f=off limit=4", Log);
    }

    [Fact]
    public void The_row_hides_for_another_task_and_when_ShowRow_is_off()
    {
        // A different task on a fresh panel never builds the row.
        _panel.SetTaskData(new WorkstationTaskData());
        Assert.Null(Row);

        var pen = Pen(4);
        _panel.SetTaskData(pen._slaughterTaskData);
        // Once the row is built, another task hides it rather than removing it. Its buttons then
        // leave the pen's target unset.
        _panel.SetTaskData(new WorkstationTaskData());
        Assert.False(Row!.gameObject.activeSelf);
        Control.Increase();
        Assert.False(PenTargetStore.TryGet(pen, out _));

        _panel.SetTaskData(pen._slaughterTaskData);
        Assert.True(Row.gameObject.activeSelf);
        // ShowRow is checked on every SetTaskData call, so turning it off hides a row that was
        // already shown.
        Plugin.ShowRow.Value = false;
        _panel.SetTaskData(pen._slaughterTaskData);
        Assert.False(Row.gameObject.activeSelf);
    }

    [Fact]
    public void The_row_sits_under_the_limit_row_by_the_offsets_unless_a_layout_group_places_it()
    {
        Plugin.RowOffsetX.Value = 5;
        Plugin.RowOffsetY.Value = 10;
        _panel.SetTaskData(Pen(4)._slaughterTaskData);
        var rect = (RectTransform)Row!;
        // X equals the configured offset of 5. With offset 10, Y comes out at -136.
        Assert.Equal((5f, -136f), (rect.anchoredPosition.x, rect.anchoredPosition.y));

        // With a LayoutGroup on the panel, the mod no longer positions the row, so the reset
        // position survives SetTaskData.
        _panel.gameObject.AddComponent<LayoutGroup>();
        rect.anchoredPosition = new Vector2(0, 0);
        _panel.SetTaskData(Pen(4)._slaughterTaskData);
        Assert.Equal((0f, 0f), (rect.anchoredPosition.x, rect.anchoredPosition.y));
    }

    [Fact]
    public void Lowering_the_limit_clamps_the_row_to_the_new_maximum()
    {
        var pen = Pen(4);
        _panel.SetTaskData(pen._slaughterTaskData);
        // Four Increases go from Off to 0, 1, 2 and then 3.
        for (var i = 0; i < 4; i++)
        {
            Control.Increase();
        }

        // The limit drops from 4 to 2. The row's value of 3 is clamped to the new maximum of 2,
        // which leaves 0 males.
        _panel._quantityControlPanel.Decrease();
        _panel._quantityControlPanel.Decrease();

        Assert.Equal(2, pen._slaughterTaskData.itemInfoQuantity.quantity);
        Assert.Equal((2, 2), (Control.Value, Control.MaxValue));
        Assert.Equal("Females to keep  (males: 0)", Title.text);
    }

    [Fact]
    public void A_destroyed_row_is_built_again()
    {
        var pen = Pen(4);
        _panel.SetTaskData(pen._slaughterTaskData);
        var first = Row!.gameObject;
        UnityEngine.Object.Destroy(first);

        // The next SetTaskData builds a new row in place of the destroyed one, and its buttons
        // still write the pen's target.
        _panel.SetTaskData(pen._slaughterTaskData);

        Assert.NotSame(first, Row!.gameObject);
        Control.Increase();
        Assert.True(PenTargetStore.TryGet(pen, out var target) && target == 0);
    }
}
