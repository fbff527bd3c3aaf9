/*
 * Console commands that read and change a hero's development: attributes, skill levels, skill XP,
 * focus, and the banks of unspent attribute and focus points. Each command first resolves the hero
 * through Text.TryHero from the first argument. Where a skill or attribute is named, it is looked
 * up by string id ignoring case, and the count is then checked with Text.TryInt. Old and new
 * values are reported through Text.Set. Changes are relative to the current value and are clamped
 * into range before they are applied, so an out-of-range result lands on the limit rather than
 * failing. SkillsOf builds the read-only report that the skills command returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace LorbeLia;

/// <summary>Hero skills, attributes, focus and undistributed point management.</summary>
internal static class DevelopmentCommands
{
    /// <summary>
    /// Both lists are fetched from the object manager on every access, so each lookup and report
    /// sees the objects registered at that moment.
    /// </summary>
    private static IEnumerable<SkillObject> Skills => MBObjectManager.Instance.GetObjectTypeList<SkillObject>();
    private static IEnumerable<CharacterAttribute> Attributes => MBObjectManager.Instance.GetObjectTypeList<CharacterAttribute>();

    private static SkillObject FindSkill(string id)
    {
        // Returns null when no skill id matches; the comparison ignores case.
        return Skills.FirstOrDefault(s => string.Equals(s.StringId, id, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>One hero's development snapshot.</summary>
    public static string SkillsOf(Hero hero)
    {
        HeroDeveloper dev = hero.HeroDeveloper;
        // The first line carries level, total XP and the two unspent point banks. One ATTR line
        // per attribute and one SKILL line per skill follow it.
        var lines = new List<string>
        {
            Text.Line("DEV", Text.I(hero.Level), Text.I(dev.TotalXp),
                Text.I(dev.UnspentAttributePoints), Text.I(dev.UnspentFocusPoints))
        };
        foreach (CharacterAttribute attribute in Attributes)
            lines.Add(Text.Line("ATTR", attribute.StringId, Text.Clean(attribute.Name?.ToString()),
                Text.I(hero.GetAttributeValue(attribute))));
        foreach (SkillObject skill in Skills)
        {
            int focus = 0;
            int xp = 0;
            // If GetFocus throws, both focus and XP are reported as 0. If only GetSkillXpProgress
            // throws, the focus already read is kept and XP shows 0, so one failing skill does not
            // abort the whole report.
            try { focus = dev.GetFocus(skill); xp = dev.GetSkillXpProgress(skill); }
            catch (Exception) { }
            // The last column is the id of the skill's first governing attribute, or empty when
            // the skill lists none.
            lines.Add(Text.Line("SKILL", skill.StringId, Text.Clean(skill.Name?.ToString()),
                Text.I(hero.GetSkillValue(skill)), Text.I(focus), Text.I(xp),
                skill.Attributes != null && skill.Attributes.Length > 0 ? skill.Attributes[0].StringId : ""));
        }
        return Text.Lines(lines);
    }

    /// <summary>evrilin.skills &lt;hero_id&gt;</summary>
    public static string SkillsCommand(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.skills <hero_id>", out Hero hero, out string error)) return error;

        return SkillsOf(hero);
    }

    /// <summary>evrilin.skill &lt;hero_id&gt; &lt;skill_id&gt; &lt;count&gt; — relative skill change.</summary>
    public static string Skill(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.skill <hero_id> <skill_id> <count>", out Hero hero, out string error)) return error;
        // With only the hero id given, skill stays null and the not-found message shows an empty
        // id.
        SkillObject skill = args.Count > 1 ? FindSkill(args[1]) : null;
        if (skill == null) return "EVRILIN_ERROR skill '" + Text.Clean(args.Count > 1 ? args[1] : "") + "' not found.";
        // A count of 0 is refused as well, even though it lies inside the range.
        if (!Text.TryInt(args, 2, -330, 330, out int count) || count == 0)
            return "EVRILIN_ERROR count must be between -330 and 330, not 0";

        int before = hero.GetSkillValue(skill);
        // Example: level 320 with count 20 clamps to 330, so ChangeSkillLevel is asked for +10.
        // Level 50 with count -70 clamps to 0; decreases skip ChangeSkillLevel entirely and are
        // handled by the direct set below.
        int after = Text.Clamp(before + count, 0, 330);
        // Increases go through ChangeSkillLevel first; direct assignment
        // corrects the level when it did not reach the target.
        if (after > before)
            hero.HeroDeveloper.ChangeSkillLevel(skill, after - before, false);
        // Reached for every decrease and for any increase that ChangeSkillLevel did not complete.
        // After the direct write, the skill's XP is reinitialized, and the reported new value is
        // read back from the hero rather than assumed.
        if (hero.GetSkillValue(skill) != after)
        {
            hero.SetSkillValue(skill, after);
            hero.HeroDeveloper.InitializeSkillXp(skill);
        }
        return Text.Set(hero, "skill:" + skill.StringId, before, hero.GetSkillValue(skill));
    }

    /// <summary>evrilin.skill_xp &lt;hero_id&gt; &lt;skill_id&gt; &lt;xp&gt; — run XP through the normal pipeline.</summary>
    public static string SkillXp(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.skill_xp <hero_id> <skill_id> <xp>", out Hero hero, out string error)) return error;
        SkillObject skill = args.Count > 1 ? FindSkill(args[1]) : null;
        if (skill == null) return "EVRILIN_ERROR skill '" + Text.Clean(args.Count > 1 ? args[1] : "") + "' not found.";
        // XP must be positive, so this command can only add XP, never remove it.
        if (!Text.TryInt(args, 2, 1, 1_000_000, out int xp)) return "EVRILIN_ERROR xp must be between 1 and 1000000";

        int before = hero.GetSkillValue(skill);
        // The focus factor is sampled before the XP is added, so the note below can tell the two
        // reasons for an unchanged level apart.
        bool learningOff = hero.HeroDeveloper.GetFocusFactor(skill) <= 0f;
        // The XP is added inside the delegate handed to ServerRules.Allow; the result of Allow is
        // not used here.
        ServerRules.Allow(() => { hero.HeroDeveloper.AddSkillXp(skill, xp, true, true); return true; });
        int after = hero.GetSkillValue(skill);
        // A note appears only when the level did not move. A zero focus factor gives the first
        // explanation; otherwise the XP simply fell short of the next level.
        string note = after == before
            ? (learningOff ? "the learning rate for this skill is 0, so only level XP was added" : "not enough skill XP for the next level yet")
            : "";
        return Text.Set(hero, "skill_xp:" + skill.StringId, before, after) + (note.Length > 0 ? " (" + Text.Clean(note) + ")" : "");
    }

    /// <summary>evrilin.focus &lt;hero_id&gt; &lt;skill_id&gt; &lt;count&gt;</summary>
    public static string Focus(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.focus <hero_id> <skill_id> <count>", out Hero hero, out string error)) return error;
        SkillObject skill = args.Count > 1 ? FindSkill(args[1]) : null;
        if (skill == null) return "EVRILIN_ERROR skill '" + Text.Clean(args.Count > 1 ? args[1] : "") + "' not found.";
        if (!Text.TryInt(args, 2, -10, 10, out int count) || count == 0) return "EVRILIN_ERROR count must be between -10 and 10, not 0";

        HeroDeveloper dev = hero.HeroDeveloper;
        int before = dev.GetFocus(skill);
        // The upper limit comes from the campaign's development model rather than a constant.
        int max = Campaign.Current.Models.CharacterDevelopmentModel.MaxFocusPerSkill;
        // Example: focus 4, count +3 and a model maximum of 5 give 5, so AddFocus is called with
        // +1. A request that clamps back to the current value makes no call.
        int after = Text.Clamp(before + count, 0, max);
        if (after != before) dev.AddFocus(skill, after - before, false);
        return Text.Set(hero, "focus:" + skill.StringId, before, dev.GetFocus(skill));
    }

    /// <summary>evrilin.attribute &lt;hero_id&gt; &lt;attribute_id&gt; &lt;count&gt;</summary>
    public static string Attribute(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.attribute <hero_id> <attribute_id> <count>", out Hero hero, out string error)) return error;
        // Attributes are matched by id ignoring case, the same way FindSkill matches skills.
        CharacterAttribute attribute = args.Count > 1
            ? Attributes.FirstOrDefault(a => string.Equals(a.StringId, args[1], StringComparison.OrdinalIgnoreCase))
            : null;
        if (attribute == null) return "EVRILIN_ERROR attribute '" + Text.Clean(args.Count > 1 ? args[1] : "") + "' not found.";
        if (!Text.TryInt(args, 2, -10, 10, out int count) || count == 0) return "EVRILIN_ERROR count must be between -10 and 10, not 0";

        int before = hero.GetAttributeValue(attribute);
        // Attributes are kept within 1 to 10: value 2 with count -5 becomes 1, so AddAttribute
        // receives -1.
        int after = Text.Clamp(before + count, 1, 10);
        if (after != before) hero.HeroDeveloper.AddAttribute(attribute, after - before, false);
        return Text.Set(hero, "attribute:" + attribute.StringId, before, hero.GetAttributeValue(attribute));
    }

    /// <summary>evrilin.unspent &lt;hero_id&gt; &lt;attribute|focus&gt; &lt;count&gt; — relative bank change.</summary>
    public static string Unspent(List<string> args)
    {
        if (!Text.TryHero(args, "evrilin.unspent <hero_id> <attribute|focus> <count>", out Hero hero, out string error)) return error;
        // The count is validated before the kind, so a bad count is reported even when the kind is
        // also wrong.
        if (!Text.TryInt(args, 2, -50, 50, out int count) || count == 0) return "EVRILIN_ERROR count must be between -50 and 50, not 0";

        HeroDeveloper dev = hero.HeroDeveloper;
        string kind = args.Count > 1 ? args[1] : "";
        // Unlike skill and attribute ids, the kind is matched case-sensitively, so only lowercase
        // attribute and focus are accepted.
        switch (kind)
        {
            case "attribute":
            {
                int before = dev.UnspentAttributePoints;
                // Banks are floored at zero but have no upper clamp here. For example, 3 points
                // with count -10 become 0, while a positive count is added in full.
                dev.UnspentAttributePoints = Math.Max(0, before + count);
                return Text.Set(hero, "unspent:attribute", before, dev.UnspentAttributePoints);
            }
            case "focus":
            {
                int before = dev.UnspentFocusPoints;
                dev.UnspentFocusPoints = Math.Max(0, before + count);
                return Text.Set(hero, "unspent:focus", before, dev.UnspentFocusPoints);
            }
            default: return "EVRILIN_ERROR kind must be attribute or focus";
        }
    }
}
