/*
 * An exception type that carries only a message and adds no state or behavior to the base
 * Exception.
 */
using System.IO.Compression;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Security.Cryptography;
using Terminal.Gui;

namespace BannerlordCoopServer;

internal sealed class DevModuleSyncException : Exception
{
    public DevModuleSyncException(string message)
        : base(message)
    {
    }
}
