using App.Checks;
using App.Localization;

namespace App;

/// <summary>
///     Runs a count provider once and writes the result as JSON, or a message when it yields nothing or fails.
/// </summary>
internal sealed class StatusReporter
{
  private readonly Func<IReadOnlyList<KeyValuePair<string, int>>> countsProvider;
  private readonly Action<string> writeResult;
  private readonly Action<string> writeMessage;
  private bool hasRun;

  internal StatusReporter(Func<IReadOnlyList<KeyValuePair<string, int>>> countsProvider,
      Action<string> writeResult, Action<string> writeMessage)
  {
    this.countsProvider = countsProvider;
    this.writeResult = writeResult;
    this.writeMessage = writeMessage;
  }

  internal void Run()
  {
    // Runs at most once per instance. The flag is set before the provider runs, so a provider that
    // throws is not retried.
    if (hasRun) return;
    hasRun = true;
    try
    {
      var counts = countsProvider();
      // Null means there is nothing to report. An empty list is still written as JSON.
      if (counts == null)
      {
        writeMessage(StringTable.CachedString578());
        return;
      }

      writeResult(JsonFormatter.BuildCountsJson(counts));
    }
    catch (Exception ex)
    {
      // Exceptions are reported by type name and message and are not rethrown.
      writeMessage(StringTable.CachedString579() + ex.GetType().Name + StringTable.Text073() + ex.Message);
    }
  }
}
