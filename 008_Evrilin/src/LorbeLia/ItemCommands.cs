/*
 * Console commands for items: a dump of the whole item catalog, a listing of the item roster of a
 * hero's party, and adding or removing a given item in that roster. Inventory and ChangeItem both
 * go through FindRoster, which resolves the hero and yields either an error text or the roster of
 * the party the hero belongs to. ChangeItem measures the item's total with TotalOf before and
 * after the change, summing every roster element that holds that item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace LorbeLia;

/// <summary>The item catalog, party inventories, and item grants and removals.</summary>
internal static class ItemCommands
{
    public const int MaxCount = 10_000;

    /// <summary>evrilin.items</summary>
    public static string Items(List<string> args)
    {
        var lines = new List<string>();
        foreach (ItemObject item in MBObjectManager.Instance.GetObjectTypeList<ItemObject>())
        {
            // Null objects and objects without an id are skipped, so every written line starts
            // with a usable item id.
            if (item == null || string.IsNullOrEmpty(item.StringId)) continue;
            // Weight is printed in invariant culture with at most two decimals, so 1.5 prints as
            // 1.5 and 2 as 2 whatever the system locale.
            lines.Add(Text.Line("ITEM", item.StringId, Text.Clean(item.Name?.ToString()),
                item.ItemType.ToString(), Text.I(item.Value), Text.I((int)item.Tier),
                item.Culture?.StringId ?? "", Text.Clean(item.Culture?.Name?.ToString()),
                Text.B(item.IsCivilian), Text.B(item.IsFood), Text.B(item.IsTradeGood),
                item.PrimaryWeapon?.WeaponClass.ToString() ?? "", item.Weight.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)));
        }
        // The catalog goes to Text.ToFile under the name items, and that call's return value is
        // the command's reply.
        return Text.ToFile("items", lines);
    }

    /// <summary>evrilin.inventory &lt;hero_id&gt;</summary>
    public static string Inventory(List<string> args)
    {
        string error = FindRoster(args, "evrilin.inventory <hero_id>", out Hero hero, out ItemRoster roster);
        if (error != null) return error;

        var lines = new List<string>();
        // A roster can hold several elements for one item, so the same id may appear on more than
        // one line. Elements with no item or a zero amount are left out.
        for (int i = 0; i < roster.Count; i++)
        {
            ItemRosterElement e = roster.GetElementCopyAtIndex(i);
            ItemObject item = e.EquipmentElement.Item;
            if (item != null && e.Amount > 0)
                lines.Add(Text.Line("INV", item.StringId, Text.Clean(item.Name?.ToString()), Text.I(e.Amount), Text.I(item.Value)));
        }
        return Text.Lines(lines);
    }

    /// <summary>evrilin.give_item / evrilin.take_item &lt;hero_id&gt; &lt;item_id&gt; &lt;count&gt;</summary>
    public static string ChangeItem(List<string> args, int sign)
    {
        string usage = "evrilin." + (sign > 0 ? "give_item" : "take_item") + " <hero_id> <item_id> <count>";
        // Fewer than three arguments returns just the usage line, before any parsing.
        if (args.Count < 3) return "Usage: " + usage;
        if (!Text.TryInt(args, 2, 1, MaxCount, out int count))
            return "EVRILIN_ERROR count must be between 1 and " + Text.I(MaxCount);

        string error = FindRoster(args, usage, out Hero hero, out ItemRoster roster);
        if (error != null) return error;
        // The item is looked up by exact id through the object manager, not matched ignoring case.
        ItemObject item = MBObjectManager.Instance.GetObject<ItemObject>(args[1]);
        if (item == null) return "EVRILIN_ERROR item '" + Text.Clean(args[1]) + "' not found.";

        ItemRoster r = roster;
        int before = TotalOf(r, item);
        if (sign > 0)
            r.AddToCounts(item, count);
        else
        {
            // Removal is capped at what the roster holds, so taking 10 of an item held 4 times
            // removes 4.
            int remaining = Math.Min(count, before);
            // Each pass drains the first element found for the item and then searches again, since
            // removing amounts can change the roster's indexes. With stacks of 3 and 4 and a take
            // of 5, the first stack found is emptied and the remainder comes from the other.
            int index = r.FindIndexOfItem(item);
            while (remaining > 0 && index >= 0)
            {
                ItemRosterElement element = r.GetElementCopyAtIndex(index);
                int take = Math.Min(remaining, element.Amount);
                if (take <= 0) break;  // the game refuses below zero; never loop
                r.AddToCounts(element.EquipmentElement, -take);
                remaining -= take;
                index = r.FindIndexOfItem(item);
            }
        }
        return Text.Set(hero, "item:" + item.StringId, before, TotalOf(r, item));
    }

    /// <summary>
    /// Compares item references, so every element holding that item counts toward the total.
    /// </summary>
    private static int TotalOf(ItemRoster roster, ItemObject item)
    {
        int n = 0;
        for (int i = 0; i < roster.Count; i++)
        {
            ItemRosterElement e = roster.GetElementCopyAtIndex(i);
            if (e.EquipmentElement.Item == item) n += e.Amount;
        }
        return n;
    }

    private static string FindRoster(List<string> args, string usage, out Hero hero, out ItemRoster roster)
    {
        roster = null;
        // Returns null on success. On failure the roster stays null, so callers must check the
        // returned error before using either out value.
        string error = Text.TryHero(args, usage, out hero, out string e2) ? null : e2;
        if (error != null) return error;
        var party = hero.PartyBelongedTo;
        if (party == null) return "EVRILIN_ERROR hero '" + hero.StringId + "' has no party.";

        // The roster belongs to the party, so changes affect the party's shared inventory rather
        // than the hero alone.
        roster = party.ItemRoster;
        return null;
    }
}
