/*
 * Picks the one smolkr a pen should cull so that the herd moves toward its sex targets. A pen
 * culls only while it holds more than its slaughter limit and more than its minimum population.
 * Each sex's surplus is its animals, adults and pups together, minus its target; the sex with the
 * larger surplus goes first (males on a tie), and its first mature animal in list order is the
 * victim. Pups are never culled. Every decline carries the reason it was made.
 */
namespace SmolkrPenGenderTargets.Core;

/// <summary>A pen's animals counted by sex and age.</summary>
internal readonly record struct HerdCensus(int AdultFemales, int AdultMales, int FemalePups, int MalePups);

/// <summary>
/// The planner's answer: the census and targets it used, why it chose as it did, and the index of
/// the victim in the animal list, or -1 when it declines.
/// </summary>
internal sealed record CullDecision(HerdCensus Census, HerdTargets Targets, string Reason, int VictimIndex = -1)
{
    internal bool HasVictim => VictimIndex >= 0;
}

/// <summary>Pure victim selection; reads nothing from the game.</summary>
internal static class CullPlanner
{
    internal static CullDecision Decide(
        IReadOnlyList<PenAnimal> animals, HerdTargets targets, int ownedPetCount, int minimumPopulation)
    {
        var census = new HerdCensus(
            animals.Count(a => a.IsFemale && a.IsMature),
            animals.Count(a => !a.IsFemale && a.IsMature),
            animals.Count(a => a.IsFemale && !a.IsMature),
            animals.Count(a => !a.IsFemale && !a.IsMature));
        if (ownedPetCount <= targets.SlaughterLimit)
        {
            return new CullDecision(census, targets, "within_limit");
        }
        if (ownedPetCount <= minimumPopulation)
        {
            return new CullDecision(census, targets, "at_minimum_population");
        }

        var femaleSurplus = census.AdultFemales + census.FemalePups - targets.FemalesToKeep;
        var maleSurplus = census.AdultMales + census.MalePups - targets.MalesToKeep;
        if (femaleSurplus <= 0 && maleSurplus <= 0)
        {
            return new CullDecision(census, targets, "no_sex_over_target");
        }

        // Largest surplus first, males first on a tie; a sex at or under its target is skipped.
        bool[] order = maleSurplus >= femaleSurplus ? [false, true] : [true, false];
        foreach (var female in order)
        {
            if ((female ? femaleSurplus : maleSurplus) <= 0)
            {
                continue;
            }
            for (var i = 0; i < animals.Count; i++)
            {
                if (animals[i].IsFemale == female && animals[i].IsMature)
                {
                    return new CullDecision(census, targets, female ? "females_over_target" : "males_over_target", i);
                }
            }
        }
        return new CullDecision(census, targets, "only_pups_over_target");
    }
}
