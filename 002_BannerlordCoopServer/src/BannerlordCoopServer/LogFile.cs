using System.Text;

namespace BannerlordCoopServer;

/// <summary>
/// The session's persistent log: every launcher line and every line the engine process wrote,
/// mirrored to a timestamped file under <c>CoopData/logs/</c> so a closed console never takes the
/// diagnostics with it. Files beyond the newest KeepFiles are removed at startup.
/// </summary>
internal sealed class LogFile : IDisposable
{
    /// <summary>
    /// The limit counts the file this run creates, so at most 10 coop-server-*.log files exist
    /// after startup.
    /// </summary>
    private const int KeepFiles = 10;
    private readonly object _lock = new();
    private StreamWriter? _writer;

    public string Path { get; }

    private LogFile(string path, StreamWriter writer)
    {
        Path = path;
        _writer = writer;
    }

    /// <summary>Opens a fresh log file, or returns null (and warns once) when that is not possible —
    /// a server that cannot write its own log should still run.</summary>
    public static LogFile? TryCreate(string userDir)
    {
        try
        {
            var logsDir = System.IO.Path.Combine(userDir, "logs");
            Directory.CreateDirectory(logsDir);

            // Keep the newest KeepFiles logs; the one written below makes the total KeepFiles.
            foreach (var stale in new DirectoryInfo(logsDir).GetFiles("coop-server-*.log")
                         .OrderByDescending(f => f.Name)
                         .Skip(KeepFiles - 1))
            {
                // Name order is time order because the stamp is yyyyMMdd-HHmmss. With 12 older
                // logs, the newest 9 stay and 3 are deleted, making 10 with the new one.
                try { stale.Delete(); } catch { /* locked by another instance — leave it */ }
            }

            var path = System.IO.Path.Combine(
                logsDir, $"coop-server-{DateTime.Now:yyyyMMdd-HHmmss}.log");
            // CreateNew throws if a log with the same second-resolution name already exists; that
            // lands in the catch and the run continues without a log. FileShare.Read lets the file
            // be read while it is open. AutoFlush puts each line on disk before a crash can lose
            // it.
            var writer = new StreamWriter(
                new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.Read),
                new UTF8Encoding(false))
            {
                AutoFlush = true
            };
            return new LogFile(path, writer);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(
                $"[BannerlordCoopServer] could not open a log file ({e.Message}) — running without one");
            return null;
        }
    }

    public void WriteLine(string line)
    {
        // The stdout pump, the stderr pump and launcher lines all write here, and Dispose may race
        // a write.
        lock (_lock)
        {
            if (_writer == null)
                return;
            try
            {
                _writer.WriteLine($"{DateTime.Now:HH:mm:ss.fff}  {line ?? string.Empty}");
            }
            catch (Exception)
            {
                // The disk became unwritable mid-session — stop logging to it rather than kill the
                // engine pump, which has to keep draining or the engine blocks on a full pipe.
                try { _writer.Dispose(); } catch { /* best effort on a dead stream */ }
                _writer = null;
            }
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            try { _writer?.Dispose(); } catch { /* best effort at shutdown */ }
            // After this, WriteLine is a silent no-op, so a pump still draining after shutdown
            // cannot throw.
            _writer = null;
        }
    }
}
