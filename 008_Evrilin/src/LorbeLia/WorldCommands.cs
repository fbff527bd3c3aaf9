/*
 * Dumps the running campaign as tagged record lines and returns what Text.ToFile makes of them
 * under the name "world", or an EVRILIN_ERROR string when no campaign exists. World walks
 * kingdoms, clans, living heroes, settlements and troop types in that fixed order, so all KINGDOM
 * lines come before all CLAN lines, and so on down to TROOP. Each record is built by Text.Line
 * from ids, Text.Clean names, and Text.I and Text.B values. HeroCommands.IsPlayerLike decides
 * which heroes and clan leaders count as players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrilin.ServerRules;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace LorbeLia
{
    internal static class WorldCommands
    {
        public static string World(List<string> args)
        {
            // Every later step reads campaign collections, so return an error string before any of
            // them is touched.
            if (Campaign.Current == null)
            {
                return "EVRILIN_ERROR no campaign is running.";
            }

            List<string> L = new();

            foreach (Kingdom k in Text.NotNull(Campaign.Current.Kingdoms))
            {
                // Eliminated kingdoms get no line and, in the query below, are not listed as war
                // enemies either.
                if (k.IsEliminated)
                {
                    continue;
                }
                // string.Join runs this lazy query once, and a kingdom at peace gets an empty wars
                // field.
                IEnumerable<string> wars = from o in Text.NotNull(Campaign.Current.Kingdoms) where o != k && !o.IsEliminated && k.IsAtWarWith(o) select o.StringId;
                L.Add(Text.Line("KINGDOM", k.StringId, Text.Clean(k.Name?.ToString()), k.Culture?.StringId ?? "", Text.Clean(k.Culture?.Name?.ToString()), k.Leader?.StringId ?? "", Text.Clean(k.Leader?.Name?.ToString()), string.Join(";", wars), Text.Clean(k.EncyclopediaText?.ToString())));
            }

            foreach (Clan c in Text.NotNull(Clan.All))
            {
                if (c.IsEliminated || string.IsNullOrEmpty(c.StringId))
                {
                    continue;
                }
                // Renown rounds to even at midpoints, so 412.5 becomes 412, and a missing leader
                // gives a false player flag.
                L.Add(Text.Line("CLAN", c.StringId, Text.Clean(c.Name?.ToString()), c.Culture?.StringId ?? "", Text.Clean(c.Culture?.Name?.ToString()), c.Kingdom?.StringId ?? "", Text.Clean(c.Kingdom?.Name?.ToString()), c.Leader?.StringId ?? "", Text.Clean(c.Leader?.Name?.ToString()), Text.I(c.Tier), Text.I((int)Math.Round(c.Renown)), Text.B(c.IsMinorFaction), Text.B(c.IsBanditFaction), Text.B(c.Leader != null && HeroCommands.IsPlayerLike(c.Leader)), Text.Clean(c.EncyclopediaText?.ToString())));
            }

            foreach (Hero h in Text.NotNull(Hero.AllAliveHeroes))
            {
                bool player = HeroCommands.IsPlayerLike(h);
                // Player takes precedence, so a player-like lord is tagged player; heroes with no
                // role, and children, are skipped.
                string role = player ? "player" : h.IsLord ? "lord" : h.IsWanderer ? "wanderer" : "";
                if (role.Length == 0 || h.IsChild)
                {
                    continue;
                }
                // Falls back from the hero's own settlement to its party's, then to where it
                // stays; if none is found, the id and name fields are empty.
                Settlement s = h.CurrentSettlement ?? h.PartyBelongedTo?.CurrentSettlement ?? h.StayingInSettlement;
                // The int cast truncates the age, so 34.9 is written as 34.
                L.Add(Text.Line("LORD", h.StringId, Text.Clean(h.Name?.ToString()), h.Clan?.StringId ?? "", Text.Clean(h.Clan?.Name?.ToString()), h.Clan?.Kingdom?.StringId ?? "", Text.Clean(h.Clan?.Kingdom?.Name?.ToString()), h.Culture?.StringId ?? "", Text.Clean(h.Culture?.Name?.ToString()), Text.I((int)h.Age), Text.B(h.IsFemale), Text.I(h.Level), Text.I(h.Gold), Text.I(h.HitPoints), Text.I(h.MaxHitPoints), s?.StringId ?? "", Text.Clean(s?.Name?.ToString()), h.HeroState.ToString(), Text.B(player), h.Spouse?.StringId ?? "", h.Father?.StringId ?? "", h.Mother?.StringId ?? "", role, Text.Clean(h.EncyclopediaText?.ToString())));
            }

            foreach (Settlement s in Text.NotNull(Settlement.All))
            {
                // Checked in this order; settlements matching none of the four types are skipped.
                string type = s.IsTown ? "town" : s.IsCastle ? "castle" : s.IsVillage ? "village" : s.IsHideout ? "hideout" : "";
                if (type.Length == 0)
                {
                    continue;
                }
                Town town = s.Town;
                Village v = s.Village;
                // The kingdom id and name stay empty when the map faction is not a Kingdom.
                IFaction f = s.MapFaction;
                // Non-towns report 0 for prosperity, loyalty, security, food and garrison, and
                // only villages give a hearth value and a bound settlement.
                L.Add(Text.Line("SETTLEMENT", s.StringId, Text.Clean(s.Name?.ToString()), type, s.Culture?.StringId ?? "", Text.Clean(s.Culture?.Name?.ToString()), s.OwnerClan?.StringId ?? "", Text.Clean(s.OwnerClan?.Name?.ToString()), f is Kingdom ? f.StringId : "", f is Kingdom ? Text.Clean(f.Name?.ToString()) : "", Text.I((int)Math.Round(town?.Prosperity ?? 0.0)), Text.I((int)Math.Round(v?.Hearth ?? 0.0)), Text.I((int)Math.Round(town?.Loyalty ?? 0.0)), Text.I((int)Math.Round(town?.Security ?? 0.0)), Text.I((int)Math.Round(town?.FoodStocks ?? 0.0)), Text.I(town?.GarrisonParty?.MemberRoster.TotalManCount ?? 0), Text.I((int)Math.Round(s.Militia)), v?.Bound?.StringId ?? "", Text.Clean(s.EncyclopediaText?.ToString())));
            }

            foreach (CharacterObject ch in MBObjectManager.Instance.GetObjectTypeList<CharacterObject>())
            {
                // Heroes, templates and entries without an id produce no troop row.
                if (ch == null || ch.IsHero || ch.IsTemplate || string.IsNullOrEmpty(ch.StringId))
                {
                    continue;
                }
                // Only soldier, bandit and mercenary occupations are exported.
                if (ch.Occupation != Occupation.Soldier && ch.Occupation != Occupation.Bandit && ch.Occupation != Occupation.Mercenary)
                {
                    continue;
                }
                // A null UpgradeTargets counts as no upgrades.
                IEnumerable<string> upg = from u in (ch.UpgradeTargets ?? Array.Empty<CharacterObject>()) where u != null select u.StringId;
                // Only skills above zero are listed, each written as its id, then '=', then Text.I
                // of the value.
                IEnumerable<string> skills = from k in MBObjectManager.Instance.GetObjectTypeList<SkillObject>() where k != null select new { I = k, V = ch.GetSkillValue(k) } into a where a.V > 0 select a.I.StringId + "=" + Text.I(a.V);
                List<string> eq = new();
                Equipment firstEquipment = ch.FirstBattleEquipment;
                if (firstEquipment != null)
                {
                    // Reads indices 0 through 11 and keeps each item id once, in first-seen order,
                    // so a duplicated item appears once.
                    for (int i = 0; i < 12; i++)
                    {
                        ItemObject item = firstEquipment[i].Item;
                        if (item != null && !eq.Contains(item.StringId))
                        {
                            eq.Add(item.StringId);
                        }
                    }
                }
                // The upgrades, skills and equipment lists are each joined with ';' into a single
                // field.
                L.Add(Text.Line("TROOP", ch.StringId, Text.Clean(ch.Name?.ToString()), ch.Culture?.StringId ?? "", Text.Clean(ch.Culture?.Name?.ToString()), Text.I(ch.Tier), Text.I(ch.Level), ch.DefaultFormationClass.ToString(), Text.B(ch.IsMounted), Text.B(ch.IsRanged), string.Join(";", upg), string.Join(";", skills), string.Join(";", eq)));
            }

            return Text.ToFile("world", L);
        }
    }
}
