namespace SmolkrPenGenderTargets;

public sealed partial class Plugin
{
    /// <summary>Stable GUID used for the BepInEx config file and the Harmony instance.</summary>
    public const string PluginGuid = "aska.smolkr.pen.gender.targets";

    /// <summary>Display name shown in the mod list and log lines.</summary>
    public const string PluginName = "Smolkr Pen Gender Targets";

    /// <summary>Mod version.</summary>
    public const string PluginVersion = "1.0.0";
}
