/*
 * Turns player data into Record entries and writes them as one JSON-like object string. An
 * environment-style lookup decides whether each entry's Caption is included.
 */
using System.Text;
using App.Checks;
using App.Localization;

namespace App;

/// <summary>
///     Builds player roster entries and serializes them to a single JSON object keyed by player number.
/// </summary>
internal static class PlayerSnapshot2
{
  internal const string PlayerIdsEnvVariable = "COOP_DS_PLAYER_IDS";

  internal static bool IsEnabled(Func<string, string> getVariable)
  {
    // Enabled only when the looked-up variable equals the table value exactly; a missing variable,
    // returned as null, counts as disabled.
    return getVariable(StringTable.CachedString601()) == StringTable.CachedString602();
  }

  internal static Record CreateEntry(int id, string name, string stringId, string state, string endpoint,
      TokenInfo token)
  {
    Record player;
    player = default;
    player.Number = id;
    player.Prefix = name;
    // The string id is kept only when a name is present, so an entry without a name carries no id.
    player.Suffix = name is null ? null : stringId;
    player.Label = state;
    player.Tag = endpoint;
    // Caption and Note come from the token, and a null token leaves both null.
    player.Caption = token?.GetToken();
    player.Note = token?.GetInitialToken();
    return player;
  }

  internal static string Serialize(IList<Record> entries, Func<string, string> getVariable)
  {
    return SerializeDetailed(entries, IsEnabled(getVariable));
  }

  internal static string SerializeDetailed(IList<Record> entries, bool detailed)
  {
    // Capacity is only a presizing guess of 64 plus 160 per entry, for example 384 for two
    // entries.
    var sb = new StringBuilder(64 + entries.Count * 160);
    sb.Append(StringTable.CachedString603());
    for (var index = 0; index < entries.Count; index++)
    {
      var entry = entries[index];
      // Entries are comma-separated and keep the order of the list they are given in.
      if (index > 0) sb.Append(',');
      // A null Prefix is written as a table placeholder, and the following flag takes one table
      // value when Prefix is null and another when it is set.
      sb.Append(StringTable.CachedString604()).Append(entry.Number).Append(StringTable.CachedString605())
          .Append(JsonFormatter.EscapeJson(entry.Prefix ?? StringTable.CachedString600()))
          .Append(StringTable.CachedString606())
          .Append(entry.Prefix is null ? StringTable.CachedString540() : StringTable.CachedString539())
          .Append(StringTable.CachedString607()).Append(JsonFormatter.EscapeJson(entry.Label))
          .Append(StringTable.CachedString608()).Append(JsonFormatter.EscapeJson(entry.Tag)).Append('"');
      // Suffix and Note are written whenever they have content, while Caption is added only in
      // detailed mode.
      AppendField(sb, StringTable.CachedString609(), entry.Suffix);
      AppendField(sb, StringTable.CachedString610(), entry.Note);
      if (detailed) AppendField(sb, StringTable.CachedString611(), entry.Caption);
      sb.Append('}');
    }

    sb.Append(StringTable.CachedString612());
    return sb.ToString();
  }

  private static void AppendField(StringBuilder sb, string key, string value)
  {
    // Null, empty or whitespace-only values are left out completely instead of being written as
    // empty strings.
    if (!string.IsNullOrWhiteSpace(value))
      sb.Append(StringTable.CachedString613()).Append(key).Append(StringTable.CachedString614())
          .Append(JsonFormatter.EscapeJson(value)).Append('"');
  }
}
