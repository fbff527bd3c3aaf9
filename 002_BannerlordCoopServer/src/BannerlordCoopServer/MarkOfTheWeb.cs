using System.Runtime.InteropServices;

namespace BannerlordCoopServer;

/// <summary>
/// Removes the Windows "downloaded from the internet" mark from staged server files.
///
/// Windows tags every file extracted from a downloaded archive with an NTFS alternate data stream,
/// <c>Zone.Identifier</c>. The server game's native OpenCL module refuses to load while it carries
/// that mark:
///
///     Failed to load module 'opencl' from '.../Native/OpenCL.dll'
///     Failed to initialize native!
///
/// Every file under the server root is scrubbed, and so is the launcher's own executable when it
/// sits outside that root.
/// </summary>
internal static class MarkOfTheWeb
{
    // kernel32 import, only called on Windows.
    [DllImport("kernel32.dll", EntryPoint = "DeleteFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool DeleteFileW(string path);

    // A file with no mark at all. Counting it as a removal would make an already-scrubbed install
    // read as one it just repaired, but counting it as a failure would be worse: it is the state in
    // which the server already runs.
    private const int ErrorFileNotFound = 2;
    /// <summary>
    /// A missing path is also read as "no mark", so it is neither a removal nor a failure.
    /// </summary>
    private const int ErrorPathNotFound = 3;

    /// <summary>
    /// Strips the mark from every file under <paramref name="root"/>. Best effort and idempotent.
    /// Returns how many files actually had a mark removed and how many NTFS refused to return;
    /// both are 0 off Windows.
    /// </summary>
    internal static int Scrub(string root, out int failed)
    {
        // The kernel32 import must never be called off Windows, so return before any file is
        // touched.
        if (!OperatingSystem.IsWindows())
        {
            failed = 0;
            return 0;
        }

        var removed = 0;
        var failures = 0;
        void TryUnblock(string file)
        {
            // The \\?\ prefix lets the stream name be addressed on long paths.
            if (DeleteFileW("\\\\?\\" + file + ":Zone.Identifier"))
                removed++;
            else
            {
                // This is only valid because the import sets SetLastError and nothing runs between
                // the call and this read.
                var error = Marshal.GetLastWin32Error();
                if (error != ErrorFileNotFound && error != ErrorPathNotFound)
                    failures++;
            }
        }
        try
        {
            // Enumeration is lazy, so an error partway stops the scrub. The counts gathered up to
            // that point are still returned.
            foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                TryUnblock(file);

            // The launcher's own executable, when it lives outside the tree scrubbed above.
            var process = Environment.ProcessPath;
            // A case-insensitive prefix test on the raw strings decides whether the executable was
            // already covered by the tree walk.
            if (!string.IsNullOrEmpty(process)
                && !process.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                TryUnblock(process);
            }
        }
        catch
        {
            // A missing or unreadable tree must not keep the server from starting.
        }
        // Assigned after the try, so callers get the partial counts even when the walk threw.
        failed = failures;
        return removed;
    }
}
