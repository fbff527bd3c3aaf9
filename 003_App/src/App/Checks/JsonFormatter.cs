/*
 * Builds the small JSON records and line formats written to the console, and scrubs strings before
 * they go out. The builders assemble JSON by hand in a StringBuilder from string-table fragments
 * and pass every string value through EscapeJson, which caps it at MaxStringLength characters
 * before escaping. ToLineAction and WriteLine wrap each record in fixed prefix and suffix strings
 * and flush the writer, which is how LogWriter writes its standard output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Localization;

namespace App.Checks;

internal static class JsonFormatter
{
    internal const string ServerTag = "@DS@";
    internal const int MaxStringLength = 256;
    internal const string SaveMismatchReason = "save-mismatch";
    internal const string UnsupportedReason = "unsupported";

    // Flattens every control character, LINE SEPARATOR (U+2028) and
    // PARAGRAPH SEPARATOR (U+2029) to a space.
    internal static string StripControlChars(string value)
    {
        // Null and empty input are returned as given, so callers can get null back.
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        StringBuilder builder = new StringBuilder(value.Length);
        for (int index = 0; index < value.Length; index++)
        {
            char c = value[index];
            builder.Append(char.IsControl(c) || c == 8232 || c == 8233 ? ' ' : c);
        }

        // A final table-driven replacement runs after the per-character pass, so it sees the
        // already flattened text.
        return builder.Replace(StringTable.CachedString706(), StringTable.GetString807()).ToString();
    }

    // A CR not paired with LF, VERTICAL TAB, FORM FEED, NEXT LINE (NEL),
    // LINE SEPARATOR (U+2028) and PARAGRAPH SEPARATOR (U+2029) become spaces.
    internal static string NormalizeLineBreaks(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        StringBuilder builder = new StringBuilder(value.Length);
        for (int index = 0; index < value.Length; index++)
        {
            char c = value[index];
            // A CR directly followed by LF is kept, so "a\rb\r\nc" becomes "a b\r\nc"; plain LF
            // and tab are left alone.
            bool replace = c == '\r' && (index + 1 == value.Length || value[index + 1] != '\n')
                || c == '\v'
                || c == '\f'
                || c == '\u0085'
                || c == 8232
                || c == 8233;
            builder.Append(replace ? ' ' : c);
        }

        // Applies the same final replacement as StripControlChars.
        return builder.Replace(StringTable.CachedString706(), StringTable.GetString807()).ToString();
    }

    internal static string WrapMessage(string message)
    {
        return StringTable.GetString808() + message + StringTable.CachedString720();
    }

    internal static Action<string> ToLineAction(TextWriter writer)
    {
        return line => WriteLine(writer, line);
    }

    internal static void WriteLine(TextWriter writer, string message)
    {
        // Write adds no newline, so any line break must come from the wrapper strings; the flush
        // pushes each record out immediately.
        writer.Write(WrapMessage(message));
        writer.Flush();
    }

    internal static string BuildPathRecord(string first, string second, string third, string fourth)
    {
        StringBuilder builder = new StringBuilder(160);
        builder.Append(StringTable.GetString809());
        AppendField(builder, StringTable.GetString810(), first);
        // A null second value is replaced by a table default, while null third or fourth values
        // are omitted from the record entirely.
        AppendField(builder, StringTable.GetString811(), second ?? StringTable.Text339());
        AppendField(builder, StringTable.GetString812(), third);
        AppendField(builder, StringTable.GetString813(), fourth);
        return builder.Append('}').ToString();
    }

    internal static string BuildStatusRecord(string first, string second, bool flag)
    {
        StringBuilder builder = new StringBuilder(128);
        builder.Append(StringTable.GetString814());
        AppendField(builder, StringTable.GetString815(), first);
        AppendField(builder, StringTable.GetString816(), second);
        // The flag is appended as a raw table string, not through EscapeJson.
        builder.Append(StringTable.GetString817()).Append(flag ? StringTable.CachedString540() : StringTable.CachedString539());
        return builder.Append('}').ToString();
    }

    internal static string BuildCountsJson(IEnumerable<KeyValuePair<string, int>> counts)
    {
        StringBuilder builder = new StringBuilder(512);
        builder.Append(StringTable.GetString818());
        bool first = true;
        foreach (KeyValuePair<string, int> entry in counts)
        {
            if (!first)
            {
                builder.Append(',');
            }

            first = false;
            // Commas are placed only between entries; negative counts are clamped, so -3 is
            // written as 0, and an empty sequence gives just the opening and closing fragments.
            builder.Append(StringTable.GetString819()).Append(EscapeJson(entry.Key)).Append(StringTable.GetString820()).Append(Math.Max(0, entry.Value)).Append('}');
        }

        return builder.Append(StringTable.CachedString612()).ToString();
    }

    internal static string BuildPairJson(string first, string second)
    {
        StringBuilder builder = new StringBuilder(96);
        builder.Append(StringTable.GetString821()).Append(EscapeJson(first)).Append(StringTable.GetString822()).Append(EscapeJson(second)).Append(StringTable.CachedString542());
        return builder.ToString();
    }

    private static void AppendField(StringBuilder builder, string name, string value)
    {
        if (value == null)
        {
            return;
        }

        // The field name is appended unescaped, so only table constants should be passed as names.
        builder.Append(StringTable.CachedString613()).Append(name).Append(StringTable.CachedString614()).Append(EscapeJson(value)).Append('"');
    }

    internal static string EscapeJson(string value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        // Truncation happens before escaping, so output can exceed the limit; 256 quote characters
        // become 512 characters.
        if (value.Length > MaxStringLength)
        {
            value = value.Substring(0, MaxStringLength);
        }

        StringBuilder builder = new StringBuilder(value.Length + 8);
        for (int index = 0; index < value.Length; index++)
        {
            char c = value[index];
            switch (c)
            {
                case '"':
                    builder.Append(StringTable.CachedString544());
                    continue;
                case '\\':
                    builder.Append(StringTable.CachedString545());
                    continue;
                case '\n':
                    builder.Append(StringTable.CachedString546());
                    continue;
                case '\r':
                    builder.Append(StringTable.CachedString547());
                    continue;
                case '\t':
                    builder.Append(StringTable.CachedString548());
                    continue;
            }

            // Each surrogate half is escaped on its own, so a pair split by truncation still
            // produces escapes rather than a raw lone surrogate.
            if (c < ' ' || c == 8232 || c == 8233 || char.IsSurrogate(c))
            {
                int code = c;
                builder.Append(StringTable.CachedString549()).Append(code.ToString(StringTable.CachedString550()));
            }
            else
            {
                builder.Append(c);
            }
        }

        return builder.ToString();
    }
}
