using System.Runtime.InteropServices;
using App.Localization;

namespace DedicatedServer
{
    /// <summary>
    /// The process's stop signals (Ctrl+C, SIGTERM) stop the server as the console's stop command
    /// does, saving first, instead of ending the process at once.
    /// </summary>
    internal static class HostHooks
    {
        private static readonly List<PosixSignalRegistration> Registrations = new();

        internal static void Install()
        {
            if (Registrations.Count > 0)
            {
                return;
            }
            foreach (PosixSignal signal in new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM })
            {
                Registrations.Add(PosixSignalRegistration.Create(signal, context =>
                {
                    context.Cancel = true;
                    ServerConsole.Enqueue(StringTable.CachedString485());
                }));
            }
        }
    }
}
