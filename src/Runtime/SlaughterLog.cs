/*
 * Writes one-line key=value records, each prefixed "SPGT event=", to the plugin log so slaughter
 * outcomes can be checked afterwards. Selected remembers the victim pointer chosen for each pen
 * and writes only when that choice changes. Died compares a dying smolkr with the remembered
 * pointer to label the death confirmed or unselected, and clears the entry on a match. Failed
 * reports only the first exception, and Forget drops a destroyed pen's entry.
 */
using SmolkrPenGenderTargets.Core;
using SSSGame;

namespace SmolkrPenGenderTargets.Runtime;

/// <summary>
/// Evidence trail of each pen's slaughter choices and deaths.
/// </summary>
/// <remarks>
/// Records what each pen held and what was actually culled, so real slaughter outcomes can be read
/// back from the log afterwards.
///
/// Events are written only when a pen's selection changes state, so repeated queries do not bury
/// the log.
/// </remarks>
internal static class SlaughterLog
{
    /// <summary>Last victim per pen, so repeated queries dedupe to one record per change.</summary>
    private static readonly Dictionary<nint, nint> SelectedSmolkrByPen = new();

    /// <summary>
    /// Process-wide latch that is never reset, so after the first report any later failure from any
    /// pen stays silent.
    /// </summary>
    private static bool _failureReported;

    /// <summary>Writes one evidence line. Never throws.</summary>
    internal static void Write(string eventName, string details)
    {
        Plugin.Log?.LogInfo($"SPGT event={eventName} {details}");
    }

    /// <summary>Records the victim chosen for a pen, or the decision not to license one.</summary>
    internal static void Selected(AnimalPen pen, CullDecision decision, DomesticSmolkr? victim)
    {
        // A declined decision is stored as the zero pointer, so a switch from a victim to none, or
        // back again, still counts as a change and is logged.
        var victimPointer = victim != null ? victim.Pointer : nint.Zero;
        // Example: two queries returning the same victim write one line; a third query returning
        // no victim then writes slaughter_declined.
        if (SelectedSmolkrByPen.TryGetValue(pen.Pointer, out var previous) && previous == victimPointer)
        {
            return;
        }
        SelectedSmolkrByPen[pen.Pointer] = victimPointer;

        var census = decision.Census;
        var targets = decision.Targets;
        var kind = victim != null ? "slaughter_selected" : "slaughter_declined";
        Write(
            kind,
            $"pen={pen.Pointer.ToInt64():X} reason={decision.Reason} " +
            $"victim_female={(victim != null ? victim.isFemale.ToString() : "-")} " +
            $"adults_f={census.AdultFemales} adults_m={census.AdultMales} " +
            $"pups_f={census.FemalePups} pups_m={census.MalePups} " +
            $"keep_f={targets.FemalesToKeep} keep_m={targets.MalesToKeep} limit={targets.SlaughterLimit}");
    }

    /// <summary>Records a death inside a pen. <c>selected</c> ties it back to an earlier decision line.</summary>
    internal static void Died(AnimalPen pen, DomesticSmolkr smolkr)
    {
        // Only the death of the exact smolkr last selected for this pen counts as confirmed. Any
        // other death, including one when nothing was selected, is logged as unselected and leaves
        // the stored selection in place.
        var selected = SelectedSmolkrByPen.TryGetValue(pen.Pointer, out var victim) && victim == smolkr.Pointer;
        var kind = selected ? "slaughter_confirmed" : "smolkr_died_unselected";
        Write(kind, $"pen={pen.Pointer.ToInt64():X} female={smolkr.isFemale}");
        if (selected)
        {
            // Clearing after a confirmation means a later selection of the same pointer is logged
            // again rather than deduplicated.
            SelectedSmolkrByPen.Remove(pen.Pointer);
        }
    }

    /// <summary>First failure only, so a broken patch cannot flood the log.</summary>
    internal static void Failed(Exception exception)
    {
        if (_failureReported)
        {
            return;
        }
        _failureReported = true;
        Plugin.Log?.LogError(
            "SPGT event=selection_failed - the vanilla slaughter choice is used whenever this " +
            $"happens; later failures are not reported again. Details: {exception}");
    }

    /// <summary>Drops evidence state for a destroyed pen (see <see cref="PenTargetStore.Forget"/>).</summary>
    internal static void Forget(nint penPointer) => SelectedSmolkrByPen.Remove(penPointer);
}
