/*
 * Console commands that list and inspect heroes and change their gold, clan influence, clan
 * renown, clan tier, hit points and age. Each command resolves its hero with Text.TryHero and
 * checks the numeric argument with Text.TryInt. Where the game has its own call for a change, that
 * call is used. Each command then reports the old and new values with Text.Set. Renown and tier
 * changes share SetRenown, which raises renown through the clan's own call but lowers it by
 * reflection and then brings the tier down to match. IsPlayerLike decides which heroes the listing
 * shows when no name is given, and it also fills the listing's last column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;

namespace LorbeLia;

/// <summary>Heroes, gold, clans and renown.</summary>
internal static class HeroCommands
{
    /// <summary>
    /// Upper and lower bounds for the amount arguments of the gold, influence and renown commands.
    /// </summary>
    public const int MaxGold = 10_000_000;
    public const int MaxInfluence = 10_000;
    public const int MaxRenown = 100_000;

    /// <summary>evrilin.heroes [name fragment]</summary>
    public static string Heroes(List<string> args)
    {
        if (Campaign.Current == null) return "EVRILIN_ERROR no campaign is running.";
        // All arguments are joined with spaces, so a multi-word name needs no quoting; quotes are
        // stripped only from the ends of the joined text.
        string query = string.Join(" ", args).Trim().Trim('"');
        IEnumerable<Hero> heroes = Hero.AllAliveHeroes;
        // With no query, only player-like heroes are listed, with no cap. With a query, heroes
        // whose name contains it (ignoring case) are kept, exact name matches come first, and the
        // list stops at 100. OrderBy is stable, so the other matches keep the order of
        // Hero.AllAliveHeroes.
        heroes = query.Length == 0
            ? heroes.Where(IsPlayerLike)
            : heroes
                .Where(h => (h.Name?.ToString() ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(h => string.Equals(h.Name?.ToString(), query, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .Take(100);
        return Text.Lines(heroes.Select(h =>
            Text.Line("H", h.StringId, Text.Clean(h.Name?.ToString()),
                h.Clan?.StringId ?? "", Text.Clean(h.Clan?.Name?.ToString()), Text.Clean(h.Clan?.Kingdom?.Name?.ToString()),
                Text.I(h.Gold), Text.I(h.HitPoints), Text.I(h.MaxHitPoints), Text.I(h.Level),
                h.PartyBelongedTo?.StringId ?? "", Text.Clean(Place(h)?.Name?.ToString()),
                Text.B(IsPlayerLike(h)))).ToList());
    }

    internal static bool IsPlayerLike(Hero h)
    {
        // True for the human player character, the main hero, any hero whose id contains player in
        // any case, or the leader of a clan whose id contains it.
        return h.IsHumanPlayerCharacter || h == Hero.MainHero
            || h.StringId.IndexOf("player", StringComparison.OrdinalIgnoreCase) >= 0
            || (h.Clan != null && h.Clan.Leader == h && h.Clan.StringId.IndexOf("player", StringComparison.OrdinalIgnoreCase) >= 0);
    }

    private static Settlement Place(Hero h)
    {
        // Tries the hero's own settlement, then the settlement of the party it belongs to, then
        // the settlement it is staying in. Returns null if none applies.
        return h.CurrentSettlement ?? h.PartyBelongedTo?.CurrentSettlement ?? h.StayingInSettlement;
    }

    /// <summary>evrilin.hero &lt;hero_id&gt;</summary>
    public static string Profile(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.hero <hero_id>", out Hero hero, out string error)) return error;
        Hero h = hero;
        Clan clan = h.Clan;
        MobileParty party = h.PartyBelongedTo;
        Settlement place = Place(h);
        // The two troop counts leave heroes out: total men minus heroes, and wounded minus wounded
        // heroes. With no party, the lifted subtraction yields null and 0 is printed.
        return Text.Line("HERO", h.StringId, Text.Clean(h.Name?.ToString()),
            Text.I(h.Level), Text.I(h.Gold), Text.I(h.HitPoints), Text.I(h.MaxHitPoints),
            Text.F(h.Age), Text.F(clan?.Influence ?? 0), Text.F(clan?.Renown ?? 0), Text.I(clan?.Tier ?? 0),
            Text.I((party?.MemberRoster.TotalManCount - party?.MemberRoster.TotalHeroes) ?? 0),
            Text.I((party?.MemberRoster.TotalWounded - party?.MemberRoster.TotalWoundedHeroes) ?? 0),
            clan?.StringId ?? "", Text.Clean(clan?.Name?.ToString()),
            clan?.Kingdom?.StringId ?? "", Text.Clean(clan?.Kingdom?.Name?.ToString()),
            h.Culture?.StringId ?? "", Text.Clean(h.Culture?.Name?.ToString()),
            place?.StringId ?? "", Text.Clean(place?.Name?.ToString()),
            party?.StringId ?? "");
    }

    /// <summary>evrilin.equipment &lt;hero_id&gt;</summary>
    public static string Equipment(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.equipment <hero_id>", out Hero hero, out string error)) return error;
        var lines = new List<string>();
        // Battle lines come before civilian ones; Add skips a null set, so either may contribute
        // no lines.
        Add("battle", hero.BattleEquipment, lines);
        Add("civilian", hero.CivilianEquipment, lines);
        return Text.Lines(lines);
    }

    /// <summary>
    /// Labels for the first twelve equipment slots. Add uses an entry's array position as the slot
    /// index, so its place decides which slot it names.
    /// </summary>
    private static readonly string[] SlotNames =
    {
        nameof(EquipmentIndex.Weapon0), nameof(EquipmentIndex.Weapon1),
        nameof(EquipmentIndex.Weapon2), nameof(EquipmentIndex.Weapon3),
        "Banner", nameof(EquipmentIndex.Head),
        nameof(EquipmentIndex.Body), nameof(EquipmentIndex.Leg), nameof(EquipmentIndex.Gloves),
        nameof(EquipmentIndex.Cape), nameof(EquipmentIndex.Horse), nameof(EquipmentIndex.HorseHarness)
    };

    private static void Add(string set, Equipment eq, List<string> lines)
    {
        if (eq == null) return;
        // Only occupied slots produce a line; slots whose Item is null are skipped.
        for (int i = 0; i < SlotNames.Length; i++)
        {
            ItemObject item = eq[i].Item;
            if (item != null)
                lines.Add(Text.Line("EQ", set, SlotNames[i], item.StringId, Text.Clean(item.Name?.ToString()), Text.I(item.Value)));
        }
    }

    /// <summary>evrilin.gold &lt;hero_id&gt; &lt;amount&gt; — relative change.</summary>
    public static string Gold(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.gold <hero_id> <amount>", out Hero hero, out string error)) return error;
        // Relative change in either direction, bounded by MaxGold both ways; 0 is refused.
        if (!Text.TryInt(args, 1, -MaxGold, MaxGold, out int amount) || amount == 0)
            return "EVRILIN_ERROR amount must be between -" + Text.I(MaxGold) + " and " + Text.I(MaxGold) + ", not 0";

        int before = hero.Gold;
        // Example: with 500 gold, amount -800 gives change -500 and leaves 0, while amount 300
        // stays 300.
        int change = Math.Max(amount, -before);  // never past zero
        if (change != 0) hero.ChangeHeroGold(change);
        return Text.Set(hero, "gold", before, hero.Gold);
    }

    /// <summary>evrilin.set_gold &lt;hero_id&gt; &lt;gold&gt;</summary>
    public static string SetGold(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.set_gold <hero_id> <gold>", out Hero hero, out string error)) return error;
        if (!Text.TryInt(args, 1, 0, MaxGold, out int gold))
            return "EVRILIN_ERROR gold must be between 0 and " + Text.I(MaxGold);

        int before = hero.Gold;
        // The absolute target is turned into a difference for ChangeHeroGold: setting 1200 gold to
        // 200 applies -1000, and an equal value applies nothing.
        if (gold != before) hero.ChangeHeroGold(gold - before);
        return Text.Set(hero, "gold", before, hero.Gold);
    }

    /// <summary>evrilin.influence &lt;hero_id&gt; &lt;amount&gt; — relative, 1:1 with the in-game amount.</summary>
    public static string Influence(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.influence <hero_id> <amount>", out Hero hero, out string error)) return error;
        if (!Text.TryInt(args, 1, -MaxInfluence, MaxInfluence, out int amount) || amount == 0)
            return "EVRILIN_ERROR amount must be between -" + Text.I(MaxInfluence) + " and " + Text.I(MaxInfluence) + ", not 0";

        Clan clan = hero.Clan;
        if (clan == null) return "EVRILIN_ERROR hero '" + hero.StringId + "' has no clan.";
        // Influence is a float, so the reported values are rounded to whole numbers. The amount
        // goes straight to ChangeClanInfluenceAction.Apply with no floor of its own here.
        int before = (int)Math.Round(clan.Influence);
        ChangeClanInfluenceAction.Apply(clan, amount);
        return Text.Set(hero, "influence", before, (int)Math.Round(clan.Influence));
    }

    /// <summary>evrilin.renown &lt;hero_id&gt; &lt;amount&gt; — relative.</summary>
    public static string Renown(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.renown <hero_id> <amount>", out Hero hero, out string error)) return error;
        if (!Text.TryInt(args, 1, -MaxRenown, MaxRenown, out int amount) || amount == 0)
            return "EVRILIN_ERROR amount must be between -" + Text.I(MaxRenown) + " and " + Text.I(MaxRenown) + ", not 0";

        Clan clan = hero.Clan;
        if (clan == null) return "EVRILIN_ERROR hero '" + hero.StringId + "' has no clan.";
        int before = (int)Math.Round(clan.Renown);
        // Renown is floored at 0: a clan at 40 with amount -100 is set to 0, and any lowering goes
        // through the reflection path of SetRenown.
        SetRenown(clan, Math.Max(0f, clan.Renown + amount));
        return Text.Set(hero, "renown", before, (int)Math.Round(clan.Renown));
    }

    /// <summary>evrilin.clan_tier &lt;hero_id&gt; &lt;tier&gt;</summary>
    public static string ClanTier(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.clan_tier <hero_id> <tier>", out Hero hero, out string error)) return error;
        Clan clan = hero.Clan;
        if (clan == null) return "EVRILIN_ERROR hero '" + hero.StringId + "' has no clan.";

        ClanTierModel model = Campaign.Current.Models.ClanTierModel;
        // The tier range is read from the campaign's ClanTierModel after the clan check, so a
        // missing clan is reported before a bad tier.
        if (!Text.TryInt(args, 1, model.MinClanTier, model.MaxClanTier, out int tier))
            return "EVRILIN_ERROR tier must be between " + Text.I(model.MinClanTier) + " and " + Text.I(model.MaxClanTier);
        // Promoting guarantees at least the tier's required renown; demoting
        // caps renown just below the next tier's requirement.
        int before = clan.Tier;
        int required = model.GetRequiredRenownForTier(tier);
        // Example with a model where tier 2 needs 150 and tier 3 needs 350: a tier-4 clan at 900
        // asked for tier 2 gets max(150, min(900, 349)) = 349, and a tier-1 clan at 60 asked for
        // tier 2 gets 150. Asking for the current tier takes the second branch, which only raises
        // renown that is below that tier's requirement.
        float target = tier < before
            ? Math.Max(required, Math.Min(clan.Renown, model.GetRequiredRenownForTier(tier + 1) - 1))
            : Math.Max(required, clan.Renown);
        SetRenown(clan, target);
        // The reported tier is read back from the clan after SetRenown, so it shows what the game
        // actually holds rather than the requested tier.
        return Text.Set(hero, "clan_tier", before, clan.Tier);
    }

    /// <summary>
    /// Exact clan renown. An increase goes through AddRenown; a decrease is
    /// written directly, then the clan's tier is recalculated.
    /// </summary>
    private static void SetRenown(Clan clan, float value)
    {
        // Example: renown 500 set to 800 adds 300 through AddRenown, while setting it to 200 gives
        // delta -300 and takes the reflection path below.
        float delta = value - clan.Renown;
        if (delta > 0f)
        {
            clan.AddRenown(delta, false);
            return;
        }
        if (delta == 0f) return;

        // Lowering writes the Renown property through its setter, even a non-public one. Only when
        // no setter exists is the _renown field set instead; if neither is found, nothing is
        // written.
        MethodInfo setter = typeof(Clan).GetProperty("Renown", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            ?.GetSetMethod(true);
        if (setter != null)
            setter.Invoke(clan, new object[] { value });
        else
            typeof(Clan).GetField("_renown", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(clan, value);

        // A parameterless UpdateTier is invoked if the clan has one, so the tier follows the
        // lowered renown.
        MethodInfo tierUpdate = typeof(Clan).GetMethod("UpdateTier", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
        tierUpdate?.Invoke(clan, null);
        // Without UpdateTier, the Tier setter is used directly, and only to lower a tier that now
        // exceeds what the model calculates. A tier at or below the calculated value is left as
        // is.
        if (tierUpdate == null
            && clan.Tier > Campaign.Current.Models.ClanTierModel.CalculateTier(clan))
        {
            typeof(Clan).GetProperty("Tier", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                ?.GetSetMethod(true)?.Invoke(clan, new object[] { Campaign.Current.Models.ClanTierModel.CalculateTier(clan) });
        }
    }

    /// <summary>evrilin.health &lt;hero_id&gt; &lt;hit_points&gt;</summary>
    public static string Health(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.health <hero_id> <hit_points>", out Hero hero, out string error)) return error;
        if (!Text.TryInt(args, 1, 1, MaxInfluence, out int hp))
            return "EVRILIN_ERROR hit points must be between 1 and the hero's maximum";

        int before = hero.HitPoints;
        // The value is clamped to the hero's maximum hit points, with a floor of 1 even when that
        // maximum is 0 or less; asking 500 from a hero with a maximum of 120 gives 120.
        hero.HitPoints = Text.Clamp(hp, 1, Math.Max(1, hero.MaxHitPoints));
        return Text.Set(hero, "health", before, hero.HitPoints);
    }

    /// <summary>evrilin.age &lt;hero_id&gt; &lt;age&gt;</summary>
    public static string Age(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.age <hero_id> <age>", out Hero hero, out string error)) return error;
        if (!Text.TryInt(args, 1, 18, 90, out int age)) return "EVRILIN_ERROR age must be between 18 and 90";

        int before = (int)hero.Age;
        // The birthday is placed age years before the current campaign time so the hero's age
        // becomes the requested value. Before and after are truncated to whole years for the
        // report.
        hero.SetBirthDay(CampaignTime.YearsFromNow(-age));
        return Text.Set(hero, "age", before, (int)hero.Age);
    }
}
