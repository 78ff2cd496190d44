/*
 * The pen's choice of smolkr to slaughter by its target, and the evidence log of that choice and
 * of each death.
 */
using HarmonyLib;
using SmolkrPenGenderTargets;
using SmolkrPenGenderTargets.Runtime;
using SSSGame;
using SSSGame.AI;

/// <summary>
/// Checks that a stored target changes which smolkr AnimalPen.GetSmolkrToSlaughter returns. The
/// resulting choice is logged once per selection, and each death is logged as confirmed or
/// unselected. Every test starts from the same eight-animal herd. Some tests set the Enabled flag,
/// the pen's minimum population or a fault in PenReader.Read. In each of these cases the game's own
/// male choice stays or no victim is returned.
/// </summary>
public class SlaughterTests : LoadedPluginTest
{
    /// <summary>Three adult females, a female pup and four adult males: the game's own choice is a male.</summary>
    private static AnimalPen Herd(int limit) => Pen(
        limit, (true, true), (false, true), (true, true), (false, true), (true, false), (false, true), (true, true), (false, true));

    /// <summary>
    /// Thrown from a prefix on PenReader.Read to make the plan fail.
    /// </summary>
    private static void Unreadable() => throw new InvalidOperationException("unreadable pen");

    [Fact]
    public void A_pen_with_a_target_culls_by_it_and_logs_the_choice_once_and_the_death()
    {
        // Without a target, the game chooses a male from this herd.
        var pen = Herd(6);
        Assert.False(pen.GetSmolkrToSlaughter().isFemale);

        // Limit 6 with 1 female kept leaves 5 males. The herd's 4 females are 3 over and its 4
        // males are 1 under, so a female goes.
        PenTargetStore.Set(pen, 1);
        var victim = pen.GetSmolkrToSlaughter();
        // A second call returns the same smolkr and logs no second selection.
        Assert.Same(victim, pen.GetSmolkrToSlaughter());

        Assert.True(victim.isFemale);
        Assert.Equal(1, Count("event=slaughter_selected"));
        Assert.Contains("reason=females_over_target victim_female=True adults_f=3 adults_m=4 pups_f=1 pups_m=0 keep_f=1 keep_m=5 limit=6", Log);
        // The chosen smolkr's death is logged as confirmed and leaves 7 of the 8 pets.
        pen.OnPetDied(victim.GetComponent<Pet>());
        Assert.Equal(1, Count("event=slaughter_confirmed"));
        Assert.Equal(7, pen._ownedPets.Count);
    }

    [Fact]
    public void Enabled_false_keeps_the_games_choice()
    {
        var pen = Herd(6);
        PenTargetStore.Set(pen, 1);
        Plugin.Enabled.Value = false;

        // The game's choice stands and no slaughter_ event of any kind is logged.
        Assert.False(pen.GetSmolkrToSlaughter().isFemale);
        Assert.Equal(0, Count("event=slaughter_"));
    }

    [Fact]
    public void A_declining_plan_slaughters_none()
    {
        var pen = Herd(6);
        // A minimum of 8 equals the herd's 8 pets, so the plan declines and the pen returns no
        // smolkr.
        pen.minimumPetPopulation = 8;
        PenTargetStore.Set(pen, 1);

        Assert.Null(pen.GetSmolkrToSlaughter());
        Assert.Contains("event=slaughter_declined", Log);
        Assert.Contains("reason=at_minimum_population", Log);
    }

    [Fact]
    public void A_failing_plan_is_reported_once_and_keeps_the_games_choice()
    {
        var pen = Herd(6);
        PenTargetStore.Set(pen, 1);
        var fault = new Harmony("tests.fault");
        fault.Patch(AccessTools.Method(typeof(PenReader), nameof(PenReader.Read)), new HarmonyMethod(typeof(SlaughterTests), nameof(Unreadable)));
        try
        {
            // Both calls fall back to the game's male, yet the failure is logged only once.
            Assert.False(pen.GetSmolkrToSlaughter().isFemale);
            Assert.False(pen.GetSmolkrToSlaughter().isFemale);
        }
        finally
        {
            // Unpatching in finally keeps the fault from reaching other tests.
            fault.UnpatchSelf();
        }
        Assert.Equal(1, Count("event=selection_failed"));
    }

    [Fact]
    public void Another_smolkrs_death_is_logged_as_unselected()
    {
        var pen = Herd(6);
        PenTargetStore.Set(pen, 1);
        var victim = pen.GetSmolkrToSlaughter();
        // Any pet whose smolkr is not the chosen victim.
        var other = pen._ownedPets.Select(owned => owned.pet).First(pet => pet.GetComponent<DomesticSmolkr>() != victim);

        pen.OnPetDied(other);

        Assert.Equal(1, Count("event=smolkr_died_unselected"));
        Assert.Equal(0, Count("event=slaughter_confirmed"));
    }
}
