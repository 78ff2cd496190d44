/*
 * Adds a second increase/decrease row to the game's task panel by cloning the panel's own
 * slaughter-limit row, rewiring the copy and placing it just after the original. OnQuantitySet
 * either builds or reuses the row and calls Show for a smolkr pen's slaughter task, or hides it.
 * Edits flow through OnValueChanged into PenTargetStore and the log. OnLimitChanged re-runs Show,
 * and OnControlTextRefreshed replaces -1 with Off. Two dictionaries map panel and control pointers
 * to one RowState.
 */
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using SandSailorStudio.UI;
using SmolkrPenGenderTargets.Core;
using SmolkrPenGenderTargets.Runtime;
using SSSGame;
using SSSGame.AI;
using SSSGame.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SmolkrPenGenderTargets.UI;

/// <summary>
/// The "Females to keep" row inside Slaughter Task Data, built by cloning the neighbouring quantity
/// row rather than by constructing UI from scratch.
/// </summary>
/// <remarks>
/// The clone's persistent listeners are set <c>Off</c> and our own <c>AddListener</c> drives everything.
/// The row is hidden whenever it is not the slaughter task, and when the row is switched off in the
/// config.
/// </remarks>
internal static class FemalesToKeepRow
{
    /// <summary>Display value meaning "no licence to cull", i.e. vanilla 50/50.</summary>
    private const int OffValue = -1;

    /// <summary>Vertical gap between the limit row and this row when positioned by hand.</summary>
    private const float RowSpacing = 6f;

    /// <summary>Rows belong to exactly one panel, keyed by the panel's native pointer.</summary>
    private static readonly Dictionary<nint, RowState> RowsByPanel = new();

    /// <summary>Back-lookup for value-changed events, which are keyed by the cloned control.</summary>
    private static readonly Dictionary<nint, RowState> RowsByControl = new();

    /// <summary>Per-panel state. Stored outside the panel: the panel is a game object, not ours.</summary>
    private sealed class RowState
    {
        internal GameObject Row = null!;
        internal IncreaseDecreasePanel Control = null!;
        internal TMP_Text? Title;
        internal TaskDataPanel Panel = null!;

        /// <summary>Pen whose target is currently loaded into the control; may be null between pens.</summary>
        internal AnimalPen? Pen;
    }

    /// <summary>Set after the first successful build, so the layout is logged once per session.</summary>
    private static bool _layoutLogged;

    /// <summary>
    /// Entry point once the task data has been assigned to the panel and the limit shown.
    /// </summary>
    internal static void OnQuantitySet(TaskDataPanel panel, WorkstationTaskData task)
    {
        // TryCast yields null for any other task type, so every non-slaughter task, and a
        // slaughter task with no smolkr pen, takes the hide path.
        var pen = task?.TryCast<AnimalSlaughterTaskData>()?.SmolkrPen;
        if (pen == null || !Plugin.ShowRow.Value)
        {
            // A panel that never showed a smolkr pen has no entry; the row is never built just to
            // be hidden.
            if (RowsByPanel.TryGetValue(panel.Pointer, out var hidden))
            {
                Hide(hidden);
            }
            return;
        }

        var state = GetOrBuild(panel);
        if (state == null)
        {
            return;
        }
        Show(state, pen);
    }

    /// <summary>
    /// Refreshes the row after the slaughter limit changes, so the title's maths follows the limit.
    /// </summary>
    internal static void OnLimitChanged(TaskDataPanel panel)
    {
        if (!RowsByPanel.TryGetValue(panel.Pointer, out var state))
        {
            return;
        }
        if (state.Pen == null || state.Row == null)
        {
            return;
        }
        Show(state, state.Pen);
    }

    /// <summary>
    /// Shows "Off" instead of the off value on the cloned control's text.
    /// </summary>
    internal static void OnControlTextRefreshed(IncreaseDecreasePanel control)
    {
        if (!RowsByControl.TryGetValue(control.Pointer, out var state))
        {
            return;
        }
        // Any value at or below -1 reads Off; 0 is shown as 0, meaning keep no females.
        var text = control.Value <= OffValue ? "Off" : control.Value.ToString();
        if (control.ValueText != null)
        {
            control.ValueText.text = text;
        }
        if (control.InputField != null)
        {
            // SetTextWithoutNotify rewrites the field without raising its change events, so
            // showing Off cannot feed back into the control's value.
            control.InputField.SetTextWithoutNotify(text);
        }
    }

    /// <summary>Loads the pen's saved target into the control and shows the row.</summary>
    private static void Show(RowState state, AnimalPen pen)
    {
        state.Pen = pen;

        var limit = CurrentLimit(state);
        // Clamping covers a limit lowered after the target was set; for example, a stored 5 under
        // a limit of 3 loads as 3. A pen with no entry loads as -1, which is Off.
        var saved = PenTargetStore.TryGet(pen, out var femalesToKeep)
            ? Math.Min(femalesToKeep, limit)
            : OffValue;

        state.Row.SetActive(true);
        // Place runs on every Show, so a changed RowOffsetX or RowOffsetY takes effect the next
        // time the panel shows a pen.
        Place(state);

        // Order matters: SetValue validates against the current min/max.
        state.Control.MinValue = OffValue;
        state.Control.MaxValue = limit;
        // MinValue -1 lets Off be accepted. With a limit of 0 the range is -1 to 0, so only Off
        // and zero can be chosen.
        state.Control.SetValue(saved, true);

        // The title is written after SetValue so it describes the value just loaded rather than
        // the previous pen's.
        RefreshTitle(state);
    }

    private static void Hide(RowState state)
    {
        // Clearing Pen makes OnValueChanged ignore events that arrive while the row is hidden, so
        // no target is written to a pen that is no longer shown.
        state.Pen = null;
        if (state.Row != null)
        {
            state.Row.SetActive(false);
        }
    }

    /// <summary>The limit shown by the panel's own quantity control; never the clone.</summary>
    private static int CurrentLimit(RowState state)
    {
        var control = state.Panel._quantityControlPanel;
        // A missing control or a negative value both give 0, so the row's maximum is never below
        // zero.
        return control != null ? Math.Max(0, control.Value) : 0;
    }

    /// <summary>
    /// Writes the row's title from the current value and limit.
    /// </summary>
    private static void RefreshTitle(RowState state)
    {
        if (state.Title == null)
        {
            return;
        }
        if (state.Control.Value <= OffValue)
        {
            state.Title.text = "Females to keep  (off - vanilla 50/50)";
            return;
        }
        // Uses the same HerdTargets.Create(limit, females) call that PenReader.Plan makes, so the
        // male count shown is derived the same way the planner derives it.
        var targets = HerdTargets.Create(CurrentLimit(state), state.Control.Value);
        state.Title.text = $"Females to keep  (males: {targets.MalesToKeep})";
    }

    /// <summary>Value-changed handling: save, refresh, evidence.</summary>
    private static void OnValueChanged(RowState state, int value)
    {
        try
        {
            var pen = state.Pen;
            if (pen == null)
            {
                return;
            }

            // Off removes the entry rather than storing -1, so TryGet then reports no target and
            // the save patch writes nothing for this pen.
            if (value <= OffValue)
            {
                PenTargetStore.Clear(pen);
            }
            else
            {
                PenTargetStore.Set(pen, value);
            }

            RefreshTitle(state);
            var kept = value <= OffValue ? "off" : value.ToString();
            // Every change is logged, unlike SlaughterLog.Selected, which writes only when the
            // choice changes.
            SlaughterLog.Write(
                "targets_changed",
                $"pen={pen.Pointer.ToInt64():X} keep_f={kept} limit={CurrentLimit(state)}");
        }
        catch (Exception exception)
        {
            // The exception stays inside the handler, so a failing store or log call cannot escape
            // into the control's event dispatch.
            Plugin.Log.LogError(
                $"SPGT event=row_change_failed details={exception}");
        }
    }

    /// <summary>Returns the row for a panel, building it on first use.</summary>
    private static RowState? GetOrBuild(TaskDataPanel panel)
    {
        if (RowsByPanel.TryGetValue(panel.Pointer, out var existing))
        {
            // Unity's null comparison is true for destroyed objects, so a row destroyed along with
            // its scene falls through to a rebuild instead of being reused.
            if (existing.Row != null && existing.Control != null)
            {
                return existing;
            }
            // A previous build was destroyed out from under us; start again.
            RowsByPanel.Remove(panel.Pointer);
            if (existing.Control is not null)
            {
                RowsByControl.Remove(existing.Control.Pointer);
            }
        }

        var built = Build(panel);
        if (built == null)
        {
            return null;
        }
        // Both maps hold the same RowState, so callbacks keyed by the cloned control reach the pen
        // that Show loaded for this panel.
        RowsByPanel[panel.Pointer] = built;
        RowsByControl[built.Control.Pointer] = built;
        return built;
    }

    private static RowState? Build(TaskDataPanel panel)
    {
        var template = panel._quantityDiv;
        var templateControl = panel._quantityControlPanel;
        if (template == null || templateControl == null)
        {
            SlaughterLog.Write("row_unavailable", "reason=task_panel_has_no_quantity_row");
            return null;
        }

        // The row goes next to the limit row, under the same parent.
        var parent = template.transform.parent;

        // Paths are taken relative to the template because the clone has the same hierarchy, so
        // the same names find the matching child inside the copy.
        var controlRelativePath = RelativePath(template.transform, templateControl.transform);
        var titleRelativePath = panel._quantityDivTitle != null
            ? RelativePath(template.transform, panel._quantityDivTitle.transform)
            : null;
        // Only the control is required; a missing title path just leaves the row without a title
        // to rewrite.
        if (controlRelativePath == null)
        {
            SlaughterLog.Write("row_unavailable", "reason=limit_control_is_not_inside_its_div");
            return null;
        }

        // Clone under an inactive holder, so the copy stays inactive until it has been rewired.
        var holder = new GameObject("SPGT_RowHolder");
        // The holder is inactive before it gets a parent and before the clone exists, so the
        // clone's components do not start while they still carry the template's wiring.
        holder.SetActive(false);
        holder.transform.SetParent(parent, false);

        // Instantiate copies the whole subtree, including serialized listeners and group
        // membership, which the steps below undo before the clone goes live.
        var clone = UnityEngine.Object.Instantiate(template, holder.transform);
        clone.name = "SPGT_FemalesToKeepRow";

        // An empty path makes FindRelative return the clone itself, which covers a template div
        // that is the control.
        var cloneControlObject = FindRelative(clone.transform, controlRelativePath);
        var control = cloneControlObject?.GetComponent<IncreaseDecreasePanel>();
        TMP_Text? title = null;
        if (titleRelativePath != null)
        {
            title = FindRelative(clone.transform, titleRelativePath)?.GetComponent<TMP_Text>();
        }

        if (control == null)
        {
            // Nothing has been wired yet, so destroying the holder undoes the clone.
            UnityEngine.Object.Destroy(holder);
            SlaughterLog.Write("row_unavailable", "reason=cloned_control_not_found");
            return null;
        }

        // Done while the clone is still under the inactive holder, so the hidden material fields
        // never appear.
        HideClonedMaterials(panel, template, clone);

        // Persistent listeners would act on the original control instead of ours; their states are
        // set Off so AddListener is the only target.
        control.group = null; // keep the clone out of the template's group
        SilencePersistentListeners(control.OnValueChanged);
        SilencePersistentListeners(control.OnIncrease);
        SilencePersistentListeners(control.OnDecrease);

        // Detach the title from its localized source, so RefreshTitle owns this label from here on.
        if (title != null)
        {
            RemoveLocalizers(title.gameObject);
        }

        var state = new RowState
        {
            Row = clone,
            Control = control,
            Title = title,
            Panel = panel,
        };

        // The lambda captures this state, so the listener always edits the RowState built here.
        // DelegateSupport converts the managed Action into a UnityAction the event can hold.
        control.OnValueChanged.AddListener(DelegateSupport.ConvertDelegate<UnityAction<int>>(new Action<int>(
            value => OnValueChanged(state, value))));

        // Moving the clone out of the inactive holder is what makes it live. Sibling index plus
        // one places it directly after the limit row, which a layout group also uses for ordering.
        clone.transform.SetParent(parent, false);
        clone.transform.SetSiblingIndex(template.transform.GetSiblingIndex() + 1);
        // The holder is empty once the clone has moved out, so destroying it affects nothing else.
        UnityEngine.Object.Destroy(holder);

        // A static flag, so only the first row built in the session produces a layout line.
        if (!_layoutLogged)
        {
            _layoutLogged = true;
            LogLayout(template, title);
        }
        SlaughterLog.Write("row_built", $"panel={panel.Pointer.ToInt64():X}");
        return state;
    }

    /// <summary>
    /// Positions the row from live data: directly under the limit row, with measured sizes rather than
    /// guessed offsets.
    /// </summary>
    private static void Place(RowState state)
    {
        // Under a layout group the group positions the row; only position it outside one.
        var template = state.Panel._quantityDiv;
        if (template == null)
        {
            return;
        }
        var parent = template.transform.parent;
        if (parent != null && parent.GetComponent<LayoutGroup>() != null)
        {
            return;
        }

        var templateRT = template.GetComponent<RectTransform>();
        var rowRT = state.Row.GetComponent<RectTransform>();
        if (templateRT == null || rowRT == null)
        {
            return;
        }
        // Example: a template 40 units tall at (0, -100), with both offsets at 0, puts the row at
        // (0, -146): one row height plus RowSpacing lower.
        var rowHeight = templateRT.rect.height;
        rowRT.anchoredPosition = templateRT.anchoredPosition
            + new Vector2(Plugin.RowOffsetX.Value, -(rowHeight + RowSpacing) + Plugin.RowOffsetY.Value);
    }

    /// <summary>Hides the title/input fields the game cloned for work-order materials.</summary>
    private static void HideClonedMaterials(TaskDataPanel panel, GameObject templateDiv, GameObject clone)
    {
        var materialsDiv = panel._materialsDiv;
        if (materialsDiv == null)
        {
            return;
        }
        // Null means the materials div lies outside the template and was never cloned. An empty
        // path means it is the template itself, and hiding it would hide the whole row. Both cases
        // are skipped.
        var materialsRelativePath = RelativePath(templateDiv.transform, materialsDiv.transform);
        if (string.IsNullOrEmpty(materialsRelativePath))
        {
            return;
        }
        var cloneMaterials = FindRelative(clone.transform, materialsRelativePath);
        if (cloneMaterials != null)
        {
            cloneMaterials.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turns every persistent listener on the event off, so <c>AddListener</c> callbacks are the only
    /// thing that runs.
    /// </summary>
    private static void SilencePersistentListeners(UnityEventBase? unityEvent)
    {
        if (unityEvent == null)
        {
            return;
        }
        // Only persistent listeners are counted and switched off; listeners added at runtime are
        // untouched, so the one Build adds afterwards still runs.
        var count = unityEvent.GetPersistentEventCount();
        for (var i = 0; i < count; i++)
        {
            unityEvent.SetPersistentListenerState(i, UnityEventCallState.Off);
        }
    }

    /// <summary>
    /// Removes whatever localization component the game attached to the clone's title objects.
    /// </summary>
    private static void RemoveLocalizers(GameObject titleObject)
    {
        var components = titleObject.GetComponents<Component>();
        for (var i = 0; i < components.Count; i++)
        {
            var component = components[i];
            // Matching a fragment of the type name catches a localization component without
            // referencing its type; every non-matching component is kept.
            if (component.GetIl2CppType().Name.IndexOf("Locali", StringComparison.OrdinalIgnoreCase) < 0)
            {
                continue;
            }
            // Disable first: Destroy is deferred to end of frame, so a still-enabled component can
            // fire one more Update in between.
            var behaviour = component.TryCast<Behaviour>();
            if (behaviour != null)
            {
                behaviour.enabled = false;
            }
            UnityEngine.Object.Destroy(component);
        }
    }

    /// <summary>
    /// Path of <paramref name="descendant"/> relative to <paramref name="ancestor"/>, or null if the
    /// object is not underneath it.
    /// </summary>
    private static string? RelativePath(Transform ancestor, Transform descendant)
    {
        var parts = new List<string>();
        // Walks up from descendant collecting names, comparing by native pointer because each
        // wrapper is a separate object. Example: ancestor Div above Box/Control gives
        // "Box/Control"; descendant equal to ancestor gives "". Reaching the root returns null.
        for (var current = descendant; current != null; current = current.parent)
        {
            if (current.Pointer == ancestor.Pointer)
            {
                parts.Reverse();
                return string.Join("/", parts);
            }
            parts.Add(current.name);
        }
        return null;
    }

    /// <summary>Returns the transform at a relative path, or <paramref name="root"/> for an empty path.</summary>
    private static Transform? FindRelative(Transform root, string path)
        => path.Length == 0 ? root : root.Find(path);

    /// <summary>Logs the parent layout and the cloned title's components.</summary>
    private static void LogLayout(GameObject templateDiv, TMP_Text? title)
    {
        // Diagnostics only: any exception is reduced to its message here, so logging can never
        // stop Build from returning the row.
        try
        {
            var parent = templateDiv.transform.parent;
            var layout = parent?.GetComponent<LayoutGroup>();
            var info = new System.Text.StringBuilder();
            info.Append($"parent={parent?.name} layout_group={(layout != null ? layout.GetIl2CppType().Name : "none")}");
            if (parent != null)
            {
                for (var i = 0; i < parent.childCount; i++)
                {
                    var child = parent.GetChild(i);
                    var rt = child.GetComponent<RectTransform>();
                    info.Append($" | [{i}] {child.name} active={child.gameObject.activeSelf}");
                    if (rt != null)
                    {
                        info.Append($" pos={rt.anchoredPosition} size={rt.rect.size}");
                    }
                }
            }
            if (title != null)
            {
                info.Append(" | title_components=");
                foreach (var component in title.GetComponents<Component>())
                {
                    info.Append(component.GetIl2CppType().Name).Append(',');
                }
            }
            SlaughterLog.Write("row_layout", info.ToString());
        }
        catch (Exception exception)
        {
            SlaughterLog.Write("row_layout", $"unavailable={exception.Message}");
        }
    }
}
