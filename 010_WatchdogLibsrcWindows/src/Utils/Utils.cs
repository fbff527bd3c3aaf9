using System.IO;

namespace WatchdogLib.src.Utils
{
    public static class Utils
    {
        /// <summary>
        /// Copies a file into a directory under its own name, replacing a file of that name. The
        /// source is read with FileShare.ReadWrite, so a log another process still writes can be
        /// copied.
        /// </summary>
        public static void copy_file_to_dir(string src, string dir)
        {
            using var source = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var destination = new FileStream(Path.Combine(dir, Path.GetFileName(src)), FileMode.Create, FileAccess.Write);
            source.CopyTo(destination);
        }

        /// <summary>
        /// Copies the files of a directory into another, created when missing, replacing files of
        /// the same name; with recursive, its subdirectories too.
        /// </summary>
        public static void copy_directory(string src, string dest, bool recursive)
        {
            Directory.CreateDirectory(dest);
            foreach (string file in Directory.GetFiles(src))
                copy_file_to_dir(file, dest);

            if (!recursive)
                return;
            foreach (string dir in Directory.GetDirectories(src))
                copy_directory(dir, Path.Combine(dest, Path.GetFileName(dir)), true);
        }
    }
}
