/*
 * The planner's rules: which sex goes first, which animal is the victim, and each reason to decline.
 */
using SmolkrPenGenderTargets.Core;

/// <summary>
/// Feeds CullPlanner.Decide small herds built from four fixed animals and checks the reason, victim
/// index and census it returns, then checks how HerdTargets.Create clamps its inputs. Each herd is
/// a list whose index is the victim index Decide reports. The two numbers after the targets are the
/// pen's head count and its minimum population. The comment inside the second test shows that the
/// head count can exceed the herd list.
/// </summary>
public class CullPlannerTests
{
    /// <summary>
    /// The first constructor flag marks a female and the second a mature animal.
    /// </summary>
    private static readonly PenAnimal AdultFemale = new(true, true), FemalePup = new(true, false);
    private static readonly PenAnimal AdultMale = new(false, true), MalePup = new(false, false);

    [Fact]
    public void The_larger_surplus_gives_the_first_mature_animal_of_that_sex_and_a_tie_gives_a_male()
    {
        PenAnimal[] animals = [FemalePup, AdultMale, AdultFemale, AdultFemale, MalePup];

        // Limit 4 with 1 female kept leaves 3 males. The herd holds 3 females, a surplus of 2, and
        // 2 males, a shortfall of 1, so a female goes. Index 2 is the first adult female, since
        // index 0 is a pup.
        var females = CullPlanner.Decide(animals, HerdTargets.Create(4, 1), 5, 0);
        Assert.Equal(("females_over_target", 2), (females.Reason, females.VictimIndex));
        Assert.Equal(new HerdCensus(2, 1, 1, 1), females.Census);

        // Keeping 2 females and 1 male gives each sex a surplus of 1. The tie goes to the males,
        // and index 1 is the first adult male.
        var tie = CullPlanner.Decide(animals, HerdTargets.Create(3, 2), 5, 0);
        Assert.Equal(("males_over_target", 1), (tie.Reason, tie.VictimIndex));
    }

    [Fact]
    public void Declines_within_the_limit_at_the_minimum_with_no_surplus_or_with_only_pups_over()
    {
        PenAnimal[] animals = [AdultFemale, MalePup, MalePup];

        Assert.Equal("within_limit", CullPlanner.Decide(animals, HerdTargets.Create(3, 1), 3, 0).Reason);
        Assert.Equal("at_minimum_population", CullPlanner.Decide(animals, HerdTargets.Create(2, 1), 3, 3).Reason);
        // A pet of another species counts toward the pen but is no smolkr to cull.
        Assert.Equal("no_sex_over_target", CullPlanner.Decide(animals, HerdTargets.Create(3, 1), 4, 0).Reason);
        // Keeping 1 of each leaves only the males over, and both males are pups, so the plan
        // declines with no victim.
        var pups = CullPlanner.Decide(animals, HerdTargets.Create(2, 1), 3, 0);
        Assert.Equal(("only_pups_over_target", false), (pups.Reason, pups.HasVictim));
    }

    [Fact]
    public void Targets_clamp_the_females_to_the_limit_and_the_limit_to_zero()
    {
        var over = HerdTargets.Create(4, 9);
        Assert.Equal((4, 4, 0), (over.SlaughterLimit, over.FemalesToKeep, over.MalesToKeep));
        var negative = HerdTargets.Create(-2, -1);
        Assert.Equal((0, 0, 0), (negative.SlaughterLimit, negative.FemalesToKeep, negative.MalesToKeep));
    }
}
