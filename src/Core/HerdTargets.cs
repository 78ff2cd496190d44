/*
 * The herd a pen keeps once it has culled down to its slaughter limit: the player's female target
 * and the males that fill the rest of the limit. Create clamps both, so the UI row's title and the
 * planner always derive the male count the same way.
 */
namespace SmolkrPenGenderTargets.Core;

/// <summary>How many of each sex a pen keeps under its slaughter limit.</summary>
internal readonly struct HerdTargets
{
    private HerdTargets(int slaughterLimit, int femalesToKeep)
    {
        SlaughterLimit = slaughterLimit;
        FemalesToKeep = femalesToKeep;
    }

    internal int SlaughterLimit { get; }
    internal int FemalesToKeep { get; }

    /// <summary>The rest of the limit after the females.</summary>
    internal int MalesToKeep => SlaughterLimit - FemalesToKeep;

    /// <summary>
    /// A limit below 0 counts as 0; the female target is clamped to 0..limit, so neither sex's
    /// target is ever negative.
    /// </summary>
    internal static HerdTargets Create(int slaughterLimit, int femalesToKeep)
    {
        var limit = Math.Max(0, slaughterLimit);
        return new HerdTargets(limit, Math.Clamp(femalesToKeep, 0, limit));
    }
}
