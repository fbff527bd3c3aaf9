using System.Reflection;
using GameInterface.Services.Modules;
using GameInterface.Services.Modules.Validators;
using Solromex.Bannerlord.Server_ImGuiRendering;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Siege;
using TaleWorlds.Library;
using Xunit;

namespace App.Tests;

/// <summary>In the host's process, once it has patched the game: what each headless patch changed.</summary>
internal static class Patches
{
    internal static void Check()
    {
        // The renderer without a window neither asks for a restart nor is there to draw.
        Assert.False(ImGuiBatcher.IsForcedToRestart);
        Assert.Null(ImGuiHost.Current);

        // Leaving a game menu arms no native autosave.
        Campaign.Current.SaveHandler.SetSaveArgsOnGameMenuBack();
        Assert.False(Campaign.Current.SaveHandler.IsAutoSaveArmed);

        // A question is answered yes at once.
        bool accepted = false;
        InformationManager.ShowInquiry(new InquiryData("title", "body", () => accepted = true, null));
        Assert.True(accepted);
        Assert.Empty(InformationManager.PendingInquiries);

        // A siege camp without frames is seen at the besieged settlement's gate.
        var castle = new Settlement("castle") { GatePosition = new CampaignVec2(new Vec2(5, 6), true) };
        var camp = new BesiegerCamp(new SiegeEvent(castle));
        var spot = (CampaignVec2)Private(typeof(BesiegerCamp), "GetNearestBesiegerCampAroundObserverPosition")
            .Invoke(camp, [new MobileParty("observer"), Array.Empty<MatrixFrame>(), Array.Empty<MatrixFrame>()]);
        Assert.Equal((5f, 6f), (spot.X, spot.Y));

        // A clan without minor-faction templates spawns no hero.
        Private(typeof(HeroSpawnCampaignBehavior), "SpawnFreeHeroAndAddToCurrentCity")
            .Invoke(new HeroSpawnCampaignBehavior(), [new Clan("bandits") { MinorFactionCharacterTemplates = [] }]);

        // A module check is logged with both lists and its outcome.
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        new ModuleValidator().Validate([new ModuleInfo("Native", "v1")], [new ModuleInfo("Native", "v2")], out _);
        Console.SetOut(console);
        Assert.StartsWith("[Module Validation] Server=Native@v1 Client=Native@v2 Result=Failed: missing: Native@v1", log.ToString());
    }

    private static MethodInfo Private(Type type, string name) => type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)!;
}
