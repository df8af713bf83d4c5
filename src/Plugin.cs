using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace LiveComfort;

/// <summary>
/// Live Comfort : makes the cozy / rested / sleeping comfort system react as fast as the
/// player moves instead of refreshing once a second, and fills the Rested timer gradually.
/// </summary>
[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInProcess("valheim.exe")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// The GUID is also the Harmony id used by UnpatchSelf and names the BepInEx config file.
    /// Changing it moves users to fresh settings.
    /// </summary>
    public const string PluginGuid = "cybetec.LiveComfort";
    public const string PluginName = "Live Comfort";
    public const string PluginVersion = "1.0.0";

    internal static ManualLogSource? Log;

    private readonly Harmony _harmony = new(PluginGuid);

    private void Awake()
    {
        // Log is set before patching because the transpiler logs while PatchAll runs.
        Log = Logger;
        // The config is bound before PatchAll, since every patch dereferences ModConfig entries.
        ModConfig.Init(Config);
        _harmony.PatchAll(Assembly.GetExecutingAssembly());
        Log.LogInfo($"{PluginName} v{PluginVersion} charge.");
    }

    private void OnDestroy()
    {
        // This removes only the patches registered under this Harmony id.
        _harmony.UnpatchSelf();
    }

    /// <summary>Only the locally controlled player is handled ; other players in multiplayer are left alone.</summary>
    internal static bool IsLocalPlayer(Player? p)
    {
        // Unity's == also treats a destroyed Player as null.
        if (p == null) return false;
        var local = Player.m_localPlayer;
        return local != null && ReferenceEquals(p, local);
    }
}
