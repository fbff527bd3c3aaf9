using System.IO.Pipes;
using System.Text;

namespace DedicatedServer
{
    /// <summary>
    /// The local live-test control pipe of a run started with <c>/cooptestrun id</c> (and
    /// <c>/cooptestlog path</c>, the session log): a test driver connects to the pipe
    /// <see cref="PipeName"/>, is sent the log path on one line, and each line it writes is run as
    /// a console command. One driver at a time; the pipe reopens when it disconnects.
    /// </summary>
    internal sealed class PipeLiveTestHost : IDisposable
    {
        private readonly CancellationTokenSource stopping = new();
        private readonly string logPath;

        private PipeLiveTestHost(string runId, string logPath)
        {
            PipeName = "BannerlordCoop.LiveTest." + runId;
            this.logPath = logPath;
        }

        internal string PipeName { get; }

        /// <summary>Null unless the command line names a test run.</summary>
        internal static PipeLiveTestHost Create()
        {
            string[] args = Environment.GetCommandLineArgs();
            string runId = ValueAfter(args, "/cooptestrun");
            return string.IsNullOrEmpty(runId) ? null : new PipeLiveTestHost(runId, ValueAfter(args, "/cooptestlog"));
        }

        private static string ValueAfter(string[] args, string name)
        {
            int index = Array.FindIndex(args, arg => string.Equals(arg, name, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }

        internal void Start()
        {
            new Thread(Serve) { IsBackground = true, Name = "LiveTestPipe" }.Start();
            Console.WriteLine($"{Protocol.LogPrefix}live-test pipe {PipeName} open");
        }

        private void Serve()
        {
            while (!stopping.IsCancellationRequested)
            {
                try
                {
                    using NamedPipeServerStream pipe = new(PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    pipe.WaitForConnectionAsync(stopping.Token).GetAwaiter().GetResult();
                    using StreamWriter writer = new(pipe, new UTF8Encoding(false), 1024, true) { AutoFlush = true };
                    writer.WriteLine(logPath ?? string.Empty);
                    using StreamReader reader = new(pipe, new UTF8Encoding(false), false, 1024, true);
                    while (reader.ReadLine() is { } line)
                    {
                        ServerConsole.Enqueue(line);
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (IOException)
                {
                    // The driver went away mid-line; the pipe opens again for the next one.
                }
            }
        }

        public void Dispose()
        {
            stopping.Cancel();
        }
    }
}
