using System.Diagnostics;
using System.Threading;

namespace BannerlordCoopServer;

/// <summary>The plain-mode input pump. Child stdin is redirected, so every line typed
/// locally is relayed until the child exits or the input ends (ReadLine returns null
/// at EOF).</summary>
internal static class ForwardedInput
{
    /// <summary>
    /// The thread is a background thread, so a ReadLine blocked on local input never keeps the host
    /// alive. HasExited is checked only after a line arrives, so the thread stays blocked after the
    /// child exits until the next line or EOF.
    /// </summary>
    internal static Thread Start(Process child, TextReader input)
    {
        var thread = new Thread(() =>
        {
            try
            {
                string? line;
                while ((line = input.ReadLine()) != null)
                {
                    if (child.HasExited)
                    {
                        break;
                    }
                    child.StandardInput.WriteLine(line);
                    // Flushing after each line lets the child see each command at once, not when
                    // the buffer fills.
                    child.StandardInput.Flush();
                }
            }
            catch (IOException)
            {
                // child exited between the check and the write
            }
            catch (InvalidOperationException)
            {
                // child handles disposed during shutdown
            }
        }) { IsBackground = true, Name = "DS plain input forwarder" };
        thread.Start();
        return thread;
    }
}
