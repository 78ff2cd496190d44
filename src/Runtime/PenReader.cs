/*
 * Turns a live AnimalPen into plain counts plus a list of smolkr, then asks CullPlanner to pick
 * one animal to cull. Read collects the slaughter limit, minimum population and owned-pet count,
 * and one PenAnimal per smolkr. Plan builds HerdTargets from that limit and the player's female
 * target, calls CullPlanner.Decide, and maps the returned index back to the matching
 * DomesticSmolkr component.
 */
using SandSailorStudio.Storage;
using SmolkrPenGenderTargets.Core;
using SSSGame;
using SSSGame.AI;

namespace SmolkrPenGenderTargets.Runtime;

/// <summary>
/// Builds a <see cref="CullDecision"/> for a pen from its live members (the pen's owned pets, its
/// slaughter task quantity and minimum population, each smolkr's sex and maturity).
/// </summary>
/// <remarks>
/// The analysis is read-only: nothing here changes the pen, its task or its animals.
/// </remarks>
internal static class PenReader
{
    /// <summary>Read-only snapshot of one pen: counts plus a victim-selection plan.</summary>
    internal sealed class PenSnapshot
    {
        internal int SlaughterLimit;
        internal int MinimumPopulation;
        internal int OwnedPetCount;
        /// <summary>
        /// Animals and Smolkr are appended together, so index i in one always names the same pet as
        /// index i in the other; Plan relies on this to resolve VictimIndex.
        /// </summary>
        internal readonly List<PenAnimal> Animals = new();
        internal readonly List<DomesticSmolkr> Smolkr = new();
    }

    /// <summary>
    /// Returns the pen's current roster and task limit, or <c>null</c> if the game objects involved
    /// cannot be read. Never modifies the game.
    /// </summary>
    internal static PenSnapshot? Read(AnimalPen pen)
    {
        var owned = pen._ownedPets;
        var task = pen._slaughterTaskData;
        var quantity = task?.itemInfoQuantity;
        // Without the owned list or the task's quantity there is no limit to plan against, so
        // callers get null rather than a partial snapshot.
        if (owned == null || quantity == null)
        {
            return null;
        }

        var snapshot = new PenSnapshot
        {
            SlaughterLimit = quantity.quantity,
            MinimumPopulation = pen.minimumPetPopulation,
            OwnedPetCount = owned.Count,
        };
        // OwnedPetCount above counts every entry, including ones this loop skips; a pen with three
        // smolkr and one other pet reports 4 owned but 3 Animals.
        for (var i = 0; i < owned.Count; i++)
        {
            var pet = owned[i]?.pet;
            if (pet == null || pet.gameObject == null)
            {
                continue;
            }
            var smolkr = pet.GetComponent<DomesticSmolkr>();
            if (smolkr == null)
            {
                continue; // Only smolkr count here; this mod governs no other species.
            }
            snapshot.Animals.Add(new PenAnimal(smolkr.isFemale, pet._mature));
            snapshot.Smolkr.Add(smolkr);
        }
        return snapshot;
    }

    /// <summary>Analyses a pen against the targets saved for it. Read-only.</summary>
    internal static CullDecision? Plan(AnimalPen pen, int femalesToKeep, out DomesticSmolkr? victim)
    {
        victim = null;
        var snapshot = Read(pen);
        if (snapshot == null)
        {
            return null;
        }

        var targets = HerdTargets.Create(snapshot.SlaughterLimit, femalesToKeep);
        var decision = CullPlanner.Decide(snapshot.Animals, targets, snapshot.OwnedPetCount, snapshot.MinimumPopulation);
        if (decision.HasVictim)
        {
            // VictimIndex indexes snapshot.Animals, and the parallel Smolkr list turns it into the
            // live component handed back through victim.
            victim = snapshot.Smolkr[decision.VictimIndex];
        }
        return decision;
    }
}
