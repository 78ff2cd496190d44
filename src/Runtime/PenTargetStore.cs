/*
 * Keeps each pen's females-to-keep target in memory for the running session, keyed by the pen's
 * native pointer, so the UI row, the save patch and the planner all share one value per pen. Set
 * stores values clamped at zero, Clear removes the entry, and Forget must run when a pen is
 * destroyed.
 */
namespace SmolkrPenGenderTargets.Runtime;

/// <summary>
/// Session-scoped map from a live pen to its chosen target, keyed by the pen's native pointer.
/// </summary>
internal static class PenTargetStore
{
    private static readonly Dictionary<nint, int> FemalesToKeepByPen = new();

    /// <summary>Target for <paramref name="pen"/>, or <c>false</c> if the player never set one.</summary>
    internal static bool TryGet(SSSGame.AnimalPen pen, out int femalesToKeep)
    {
        femalesToKeep = 0;
        // A missing entry or a null pen means no target; callers test the returned bool, not
        // femalesToKeep.
        return pen != null && FemalesToKeepByPen.TryGetValue(pen.Pointer, out femalesToKeep);
    }

    internal static void Set(SSSGame.AnimalPen pen, int femalesToKeep)
    {
        if (pen == null)
        {
            return;
        }
        // Negative input is stored as 0, so the UI's off value of -1 is never stored; turning a
        // target off goes through Clear instead.
        FemalesToKeepByPen[pen.Pointer] = Math.Max(0, femalesToKeep);
    }

    internal static void Clear(SSSGame.AnimalPen pen)
    {
        if (pen == null)
        {
            return;
        }
        FemalesToKeepByPen.Remove(pen.Pointer);
    }

    /// <summary>
    /// Drops the target for a pen that no longer exists.
    /// </summary>
    /// <remarks>
    /// Native pointers are reused after a pen is destroyed, so leaving a stale entry would silently
    /// apply one pen's target to an unrelated pen built in its place.
    /// </remarks>
    internal static void Forget(nint penPointer) => FemalesToKeepByPen.Remove(penPointer);
}
