using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evrilin.ServerRules;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Library;

namespace LorbeLia;

/// <summary>
/// MAP: the campaign map, from the server's own copy of it. Each village row carries the
/// settlement it is bound to, so a web console can lay out the towns, the castles and the
/// villages under them.
///
/// Lords and settlements carry their faction, which is what the map is drawn from:
/// faction colours.
/// </summary>
internal static class MapCommands
{
    public static string Map(List<string> args)
    {
        if (Campaign.Current == null) return "EVRILIN_ERROR no campaign is running.";
        // "parties", in any case, drops the settlement rows. Kingdom and party rows are still
        // sent.
        var partiesOnly = args.Count > 0 && string.Equals(args[0], "parties", System.StringComparison.OrdinalIgnoreCase);
        var lines = new List<string>();

        foreach (var kingdom in Text.NotNull(Campaign.Current.Kingdoms))
        {
            // Eliminated kingdoms get no row.
            if (kingdom.IsEliminated) continue;
            lines.Add(Text.Line("MAPKINGDOM", kingdom.StringId, Text.Clean(kingdom.Name?.ToString()),
                Hex(kingdom.Color), Hex(kingdom.Color2)));
        }

        if (!partiesOnly)
        {
            foreach (var settlement in Text.NotNull(Settlement.All))
            {
                var kind = settlement.IsTown ? "town" : settlement.IsCastle ? "castle" : settlement.IsVillage ? "village" : "";
                // Any settlement that is not a town, castle or village is left out.
                if (kind.Length == 0) continue;
                var position = settlement.GetPosition2D;
                var faction = settlement.MapFaction;
                lines.Add(Text.Line("MAPSETTLEMENT", settlement.StringId, Text.Clean(settlement.Name?.ToString()), kind,
                    Text.F(position.x), Text.F(position.y),
                    settlement.OwnerClan?.StringId ?? "", Text.Clean(settlement.OwnerClan?.Name?.ToString()),
                    faction is Kingdom ? faction.StringId : "", Hex(faction?.Color ?? 0),
                    settlement.Village?.Bound?.StringId ?? "", Text.B(settlement.IsUnderSiege)));
            }
        }

        // Only the players' parties and the lords' parties.
        foreach (var party in Text.NotNull(MobileParty.All))
        {
            var leader = party.LeaderHero;
            // Inactive parties and parties with no leader hero are skipped.
            if (!party.IsActive || leader == null) continue;
            var isPlayer = HeroCommands.IsPlayerLike(leader);
            if (!isPlayer && !party.IsLordParty) continue;

            var position = party.GetPosition2D;

            // Who leads the army the party is in, and, on the army leader's row, the men
            // of the whole army.
            var army = party.Army;
            var leaderArmy = army?.LeaderParty?.LeaderHero?.StringId ?? "";
            // Only the army leader's row carries the army's total. For an army with parties of 50,
            // 30 and 20 men, that row shows 100 and the others show 0.
            var armyMen = army != null && army.LeaderParty == party ? Text.NotNull(army.Parties).Sum(x => x.MemberRoster?.TotalManCount ?? 0) : 0;

            lines.Add(Text.Line("MAPPARTY", party.StringId, leader.StringId, Text.Clean(leader.Name?.ToString()),
                leader.Clan?.StringId ?? "", Text.Clean(leader.Clan?.Name?.ToString()), leader.Clan?.Kingdom?.StringId ?? "",
                isPlayer ? "player" : "lord",
                Text.F(position.x), Text.F(position.y),
                Text.I(party.MemberRoster?.TotalManCount ?? 0), Text.I(party.MemberRoster?.TotalWounded ?? 0),
                party.CurrentSettlement?.StringId ?? "", leaderArmy, Text.I(armyMen),
                Text.B(party.MapEvent != null), Text.B(party.BesiegedSettlement != null),
                party.TargetSettlement?.StringId ?? "", Hex((uint)(party.MapFaction?.Color ?? 0))));
        }

        return Text.ToFile("map", lines);
    }

    /// <summary>
    /// Always eight hex digits, independent of culture. For example, 0xFF336699 gives "FF336699".
    /// </summary>
    private static string Hex(uint colour) => colour.ToString("X8", CultureInfo.InvariantCulture);
}
