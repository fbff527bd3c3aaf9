/*
 * Implements IValidator twice to decide whether a path names an existing regular file;
 * PlatformFactory picks LinuxFileChecker on Linux x64 and GenericFileChecker elsewhere. Both
 * return false for null or empty paths and for any exception rather than throwing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using App.Checks;

namespace App.Platform;

// Accepts only regular files, without following symbolic links (lstat).
internal sealed class LinuxFileChecker : IValidator
{
    /// <summary>
    /// These sizes and offsets are read straight from the raw stat buffer, so this checker is only
    /// created for Linux x64.
    /// </summary>
    private const int StatBufferSize = 144;
    private const int ModeOffset = 24;
    private const uint FileTypeMask = 0xF000u;
    private const uint RegularFileType = 0x8000u;
    private const int StatVersion = 1;

    [DllImport("libc", EntryPoint = "lstat", SetLastError = true)]
    private static extern int Lstat(string path, byte[] buffer);

    [DllImport("libc", EntryPoint = "__lxstat", SetLastError = true)]
    private static extern int LegacyLstat(int version, string path, byte[] buffer);

    public bool Validate(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        byte[] buffer = new byte[StatBufferSize];
        try
        {
            if (Stat(path, buffer) != 0)
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }

        // Masks the mode to its file-type bits and requires the regular-file type, so directories,
        // devices and the links themselves are rejected.
        return (BitConverter.ToUInt32(buffer, ModeOffset) & FileTypeMask) == RegularFileType;
    }

    private static int Stat(string path, byte[] buffer)
    {
        try
        {
            return Lstat(path, buffer);
        }
        catch (EntryPointNotFoundException)
        {
            // When libc exports no lstat entry point, the versioned __lxstat form is called with
            // StatVersion instead.
            return LegacyLstat(StatVersion, path, buffer);
        }
    }
}

internal sealed class GenericFileChecker : IValidator
{
    public bool Validate(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        try
        {
            FileInfo info = new FileInfo(path);
            if (!info.Exists)
            {
                return false;
            }

            // Directories, devices and reparse points are refused outright.
            if ((info.Attributes & (FileAttributes.Directory | FileAttributes.Device | FileAttributes.ReparsePoint)) != 0)
            {
                return false;
            }

            // A non-null link target means the path is a symbolic link, which is also refused.
            return info.LinkTarget == null;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
