/*
 * Base of the tests that run the mod as the program joins it: the plug-in is created and loaded
 * as the loader does, its console lines are captured, and it is unloaded after each test. Tests
 * run one at a time, since Harmony's patches and the mod's tables are process-wide.
 */
using SSSGame;
using SmolkrPenGenderTargets;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class LoadedPluginTest : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _output = new();
    protected readonly Plugin Plugin = new();

    protected LoadedPluginTest()
    {
        Console.SetOut(_output);
        Plugin.Load();
    }

    public void Dispose()
    {
        Plugin.Unload();
        Console.SetOut(_console);
    }

    protected string Log => _output.ToString();

    protected int Count(string text) => Log.Split(text).Length - 1;

    /// <summary>A pen with the given slaughter limit and smolkr, in list order.</summary>
    protected static AnimalPen Pen(int limit, params (bool Female, bool Mature)[] animals)
    {
        var pen = new GameObject("SmolkrPen").AddComponent<AnimalPen>();
        pen._slaughterTaskData.itemInfoQuantity.quantity = limit;
        foreach (var (female, mature) in animals)
        {
            pen.AddSmolkr(female, mature);
        }
        return pen;
    }
}
