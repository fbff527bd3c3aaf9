using App.Localization;

namespace App;

/// <summary>
///     Moves an existing file aside to a backup path before it is replaced.
/// </summary>
internal static class FileBackup
{
  internal static string ToBackupPath(string path)
  {
    // Path.ChangeExtension replaces the current extension, so files that differ only in extension
    // share one backup path.
    return Path.ChangeExtension(path, StringTable.CachedString616());
  }

  internal static bool TryBackupAndNotify(string path, Action<string> onBackedUp, out Exception error)
  {
    if (!TryBackupAndDelete(path, out error)) return false;
    // Also runs when no file existed, because a missing file counts as success.
    onBackedUp(path);
    return true;
  }

  /// <summary>
  ///     Replaces any previous backup with <paramref name="path" />. A missing file counts as success.
  /// </summary>
  internal static bool TryBackupAndDelete(string path, out Exception error)
  {
    error = null;
    try
    {
      if (!File.Exists(path)) return true;
      var backup = ToBackupPath(path);
      // File.Move fails when the destination exists, so any previous backup is deleted first.
      // File.Delete does not throw when the backup is absent.
      File.Delete(backup);
      File.Move(path, backup);
      return true;
    }
    catch (Exception ex)
    {
      error = ex;
      return false;
    }
  }
}
