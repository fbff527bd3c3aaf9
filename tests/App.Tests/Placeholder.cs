using System.Reflection;
using App.Localization;
using DedicatedServer;
using NavalDLC;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace App.Tests;

/// <summary>
/// The host's string table with meaningless data: every text is a run of lowercase letters. A few
/// slots are set to what the host's own code needs them to agree with (the names of what the
/// stand-ins and this build hold, and shapes that the host's parsers require); no slot is given
/// a text of the table.
/// </summary>
internal static class Placeholder
{
    internal static void Install()
    {
        var data = new byte[23000];
        uint x = 2463534242;
        for (int i = 0; i < data.Length; i++)
        {
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            data[i] = (byte)('a' + x % 26);
        }
        StringTable.EncodedData = data;
        StringTable.Cache = new string[856];

        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;
        // The EULA texts are this build's two resources.
        var resources = typeof(ServerEula).Assembly.GetManifestResourceNames().Order().ToArray();
        StringTable.Cache[715] = resources[0];
        StringTable.Cache[716] = resources[1];
        // The acceptance record, in the shape its reader takes: comments, then the two keys.
        StringTable.Cache[747] = StringTable.Cache[748] = StringTable.Cache[751] = StringTable.GetString756() + " -";
        StringTable.Cache[749] = StringTable.GetString757() + "=" + StringTable.CachedString540();
        StringTable.Cache[750] = StringTable.GetString758() + "=";
        // The acceptance is written under a temporary name made from a Guid format.
        StringTable.Cache[745] = "N";
        // A managed line starts with the managed verb and a space.
        StringTable.Cache[534] = StringTable.CachedString668() + " ";
        // Members the host reaches by name in the engine and the naval DLC.
        StringTable.Cache[429] = typeof(MBSaveLoad).GetMethods(Hidden).Single(m => m.ReturnType.Name == "MetaData").Name;
        StringTable.Cache[714] = typeof(CommandLineFunctionality).GetFields(Hidden).Single().Name;
        StringTable.Cache[154] = typeof(NavalDLCManager).Assembly.GetName().Name;
        StringTable.Cache[202] = typeof(NavalDLCManager).GetFields().Single().Name;
        StringTable.Cache[204] = typeof(NavalDLCManager).GetProperties().Single(p => p.PropertyType == typeof(INavalMapSceneWrapper)).Name;
        // Saves are where the engine keeps them.
        StringTable.Cache[382] = SaveDirectorySetup.GameSavesFolder;
        StringTable.Cache[383] = Path.GetExtension(BannerlordUserData.BlankSaveFile);
    }
}
