/*
 * Three Harmony postfixes that hand the task panel's own calls to FemalesToKeepRow: the panel
 * showing a task, the panel's limit changing, and an increase/decrease control rewriting its text.
 */
using HarmonyLib;
using SandSailorStudio.UI;
using SSSGame;
using SSSGame.UI;
using SmolkrPenGenderTargets.UI;

namespace SmolkrPenGenderTargets.Patches;

/// <summary>Shows or hides the row once the panel has shown a task's limit.</summary>
[HarmonyPatch(typeof(TaskDataPanel), nameof(TaskDataPanel.SetTaskData))]
internal static class TaskDataSetPatch
{
    private static void Postfix(TaskDataPanel __instance, WorkstationTaskData taskData)
        => FemalesToKeepRow.OnQuantitySet(__instance, taskData);
}

/// <summary>Re-shows the row when the slaughter limit changes.</summary>
[HarmonyPatch(typeof(TaskDataPanel), nameof(TaskDataPanel.OnQuantityChanged))]
internal static class TaskQuantityChangedPatch
{
    private static void Postfix(TaskDataPanel __instance) => FemalesToKeepRow.OnLimitChanged(__instance);
}

/// <summary>Lets the row's control read Off instead of -1.</summary>
[HarmonyPatch(typeof(IncreaseDecreasePanel), nameof(IncreaseDecreasePanel.RefreshText))]
internal static class ControlTextRefreshedPatch
{
    private static void Postfix(IncreaseDecreasePanel __instance) => FemalesToKeepRow.OnControlTextRefreshed(__instance);
}
