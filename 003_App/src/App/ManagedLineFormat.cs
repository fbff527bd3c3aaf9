/*
 * Validates and builds managed command lines. TryParseManagedLine requires a table prefix, then
 * exactly 32 lowercase hex characters, then a space and a command body. That body must start with
 * an allowed verb and contain no control or shell separator characters. BuildManagedLine goes the
 * other way: it writes a JSON-style record of the id, a success flag and the escaped command, and
 * rejects ids that fail the same 32-character lowercase hex check.
 */
using System.Text;
using App.Localization;

namespace App;

/// <summary>
///     Parses and builds managed command lines: a prefix, a 32-character lowercase hex id and a command whose
///     first word must be an allowed command name.
/// </summary>
internal static class ManagedLineFormat
{
  internal const string managedPrefix = "@managed ";

  /// <summary>
  /// Verbs accepted by exact ordinal match in IsAllowedVerb, in addition to long enough verbs with
  /// the table prefix.
  /// </summary>
  private static readonly string[] KnownCommands =
  {
    StringTable.CachedString551(), StringTable.CachedString552(), StringTable.CachedString553(),
    StringTable.CachedString554(), StringTable.CachedString555(), StringTable.CachedString556(),
    StringTable.CachedString557(), StringTable.CachedString558(), StringTable.CachedString559(),
    StringTable.CachedString560(), StringTable.CachedString561(), StringTable.CachedString562(),
    StringTable.CachedString563(), StringTable.CachedString564(), StringTable.CachedString565(),
    StringTable.CachedString566(), StringTable.CachedString567(), StringTable.CachedString568(),
    StringTable.CachedString569(), StringTable.CachedString570(), StringTable.CachedString571(),
    StringTable.CachedString572()
  };

  internal static bool TryParseManagedLine(string line, out string id, out string command)
  {
    id = null;
    command = null;
    if (string.IsNullOrEmpty(line) || !line.StartsWith(StringTable.CachedString534(), StringComparison.Ordinal))
      return false;

    var start = StringTable.CachedString534().Length;
    var space = line.IndexOf(' ', start);
    // The first space after the prefix must fall exactly 32 characters later, which pins the id
    // length at 32. It may not be the last character either, so some body always follows.
    if (space != start + 32 || space >= line.Length - 1) return false;

    var hash = line.Substring(start, 32);
    // Uppercase hex is rejected, since 'A' lies outside both allowed ranges.
    foreach (var c in hash)
      if (c is (< '0' or > '9') and (< 'a' or > 'f'))
        return false;

    var body = line.Substring(space + 1).Trim();
    // Bodies shorter than 6 characters after trimming are rejected before the verb is checked.
    if (body.Length < 6) return false;

    var firstSpace = body.IndexOf(' ');
    var verb = firstSpace < 0 ? body : body.Substring(0, firstSpace);
    if (!IsAllowedVerb(verb)) return false;

    // Control characters and ';', '&', '|' and '`' are refused anywhere in the body. Within the
    // verb, only letters, digits, '.', '_' and '-' are allowed.
    for (var i = 0; i < body.Length; i++)
    {
      var c = body[i];
      if (char.IsControl(c) || c == ';' || c == '&' || c == '|' || c == '`') return false;
      if (i < verb.Length && !IsNameChar(c)) return false;
    }

    id = hash;
    command = body;
    return true;
  }

  internal static string BuildManagedLine(string id, string command, bool succeeded)
  {
    // Throws ArgumentException for an id that fails the hex check. A null command is written as an
    // empty one rather than rejected.
    if (!IsHexId(id)) throw new ArgumentException(StringTable.CachedString535(), StringTable.CachedString536());
    if (command == null) command = string.Empty;

    var sb = new StringBuilder(command.Length + 128);
    sb.Append(StringTable.CachedString537()).Append(id).Append(StringTable.CachedString538())
        .Append(succeeded ? StringTable.CachedString540() : StringTable.CachedString539())
        .Append(StringTable.CachedString541()).Append(EscapeJson(command)).Append(StringTable.CachedString542());
    return sb.ToString();
  }

  private static bool IsHexId(string id)
  {
    if (id == null || id.Length != 32) return false;
    foreach (var c in id)
      if (c is (< '0' or > '9') and (< 'a' or > 'f'))
        return false;
    return true;
  }

  private static bool IsNameChar(char c)
  {
    return c is >= 'a' and <= 'z' or >= 'A' and <= 'Z' or >= '0' and <= '9' or '.' or '_' or '-';
  }

  private static bool IsAllowedVerb(string verb)
  {
    // A verb with the table prefix is allowed only when it is longer than 5 characters. Any other
    // verb must equal an entry of KnownCommands.
    return (verb.StartsWith(StringTable.CachedString543(), StringComparison.Ordinal) && verb.Length > 5)
           || Array.IndexOf(KnownCommands, verb) >= 0;
  }

  private static string EscapeJson(string value)
  {
    var sb = new StringBuilder(value.Length + 8);
    // Quote, backslash, newline, carriage return and tab get fixed replacements. Other characters
    // below space, and U+2028 or U+2029, are written as a table prefix followed by their code
    // formatted with a table format string.
    foreach (var c in value)
      switch (c)
      {
        case '"':
          sb.Append(StringTable.CachedString544());
          break;
        case '\\':
          sb.Append(StringTable.CachedString545());
          break;
        case '\n':
          sb.Append(StringTable.CachedString546());
          break;
        case '\r':
          sb.Append(StringTable.CachedString547());
          break;
        case '\t':
          sb.Append(StringTable.CachedString548());
          break;
        default:
          if (c < ' ' || c == '\u2028' || c == '\u2029')
            sb.Append(StringTable.CachedString549()).Append(((int)c).ToString(StringTable.CachedString550()));
          else
            sb.Append(c);
          break;
      }

    return sb.ToString();
  }
}
