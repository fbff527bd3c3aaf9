/*
 * An item shown in the Jira pickers, holding an icon URL, display text, tooltip and the id sent to
 * Jira. Equality and ordering compare TextValue only, so two items with the same text but
 * different ids count as equal.
 */
using System;

namespace WatchdogLib.src.Windows.Models;

public class JiraIconModel : IEquatable<JiraIconModel>, IComparable<JiraIconModel>
{
    public string IconValue { get; set; }
    public string TextValue { get; set; }
    public string TooltipValue { get; set; }
    public string Id { get; set; }

    public override string ToString()
    {
        return TextValue;
    }

    public bool Equals(JiraIconModel other)
    {
        if (other is null)
            return false;

        return this.TextValue == other.TextValue;
    }

    public int CompareTo(JiraIconModel other)
    {
        if (other is null)
            return 1;

        return this.TextValue.CompareTo(other.TextValue);
    }
}
