/*
 * Refreshes the staged module under the engine root's Modules\Coop from a developer's module
 * checkout. Run first checks the source and target and fails with DevModuleSyncException before
 * anything is written. It then builds a skip set from the preserved names and the server-bin
 * assemblies that are at least as new. After that it mirrors the module root, clears the rest of
 * bin, and mirrors and purges the client bin into the server bin. Finally it writes a trimmed
 * descriptor and copies missing view and auxiliary DLLs from game bins beside the checkout. One
 * Counters instance totals every helper's work for the summary it returns.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Xml;

namespace BannerlordCoopServer;

/// <summary>Developer opt-in refresh of the staged multiplayer modules from a freshly
/// built client deployment.
///
/// It mirrors the module the way PowerShell -Force does: the target tree ends up
/// matching the source, and stale files are removed. Some files are never touched:
/// the preserved shipping files (0Harmony.dll, the Steam files) and any assembly that
/// the dedicated bin already holds at the same or a newer version. A slim dev
/// deployment is topped up from the game bins with the view/GauntletUI assemblies.</summary>
internal static class DevModuleSync
{
    /// <summary>
    /// Names the folder for both the dev build's bin and each game bin searched beside the
    /// checkout; the staged side is always the Win64_Shipping_Server folder, so client files land
    /// under a server-named folder.
    /// </summary>
    const string ClientDir = "Win64_Shipping_Client";

    // The view/GauntletUI assemblies only ship with a full client build, so a slim
    // dev deployment is topped up from the game bin in place.
    static readonly string[] ViewLayer =
    {
        "SandBox.View", "SandBox.GauntletUI", "SandBox.ViewModelCollection",
        "TaleWorlds.MountAndBlade.View", "TaleWorlds.MountAndBlade.GauntletUI",
        "TaleWorlds.MountAndBlade.GauntletUI.Widgets",
        "TaleWorlds.MountAndBlade.ViewModelCollection", "TaleWorlds.GauntletUI",
        "TaleWorlds.GauntletUI.Data", "TaleWorlds.GauntletUI.PrefabSystem",
        "TaleWorlds.GauntletUI.ExtraWidgets", "TaleWorlds.Engine.GauntletUI",
        "TaleWorlds.CampaignSystem.ViewModelCollection",
        "TaleWorlds.Core.ViewModelCollection",
    };

    // Staged files that the dev overlay never replaces or removes.
    static readonly string[] Preserved = { "0Harmony.dll", "Steamworks.NET.dll", "steam_api64.dll" };

    /// <summary>
    /// Names in this set are never copied into the staged bin, and PurgeTree deletes them there
    /// even when the source has them; matching is by file name, case-insensitively.
    /// </summary>
    static readonly string[] TpaUnified =
    {
        "System.Diagnostics.DiagnosticSource.dll", "System.Threading.Channels.dll",
        "System.Collections.Immutable.dll", "System.Text.Json.dll",
        "System.Reflection.Metadata.dll", "System.Text.Encoding.CodePages.dll",
        "System.IO.Pipelines.dll", "System.Text.Encodings.Web.dll",
        "Microsoft.Bcl.AsyncInterfaces.dll",
    };

    /// <summary>
    /// One instance is passed by reference through every mirror and purge helper, so the totals
    /// cover the whole run; Removed also counts each file inside a folder deleted whole.
    /// </summary>
    sealed class Counters { public int Copied, Removed, Unchanged; }

    /// <summary>
    /// Returns one line such as "12 copied, 3 removed, 40 unchanged, SubModule.xml updated, 2.4s";
    /// the descriptor and view-fill parts appear only when they happened. The precondition checks
    /// and the version scan only read, so a refused run changes no files.
    /// </summary>
    public static string Run(string devRoot, string engineRoot, string serverBin)
    {
        var clock = Stopwatch.StartNew();
        string devClient = Path.Combine(devRoot, "bin", ClientDir);
        string devXml = Path.Combine(devRoot, "SubModule.xml");
        string targetDir = Path.Combine(engineRoot, "Modules", "Coop");
        string targetBin = Path.Combine(targetDir, "bin", "Win64_Shipping_Server");
        string targetXml = Path.Combine(targetDir, "SubModule.xml");

        // The core assembly marks a built module; without it nothing else is checked.
        if (!File.Exists(Path.Combine(devClient, "Coop.Core.dll")))
        {
            throw new DevModuleSyncException("no Coop module at " + devRoot +
                " — expected bin\\" + ClientDir + "\\Coop.Core.dll (build the main BannerlordCoop repo; its DeployToGame target deploys into the game install's Modules\\Coop)");
        }
        if (!File.Exists(devXml))
        {
            throw new DevModuleSyncException("no SubModule.xml at " + devRoot);
        }
        // Rejects XmlName paths that escape ModuleData or name missing files, before the target is
        // inspected.
        ValidateModuleXmlData(devXml, devRoot);
        // The staged server bin must already exist from a full prepare; this routine refreshes a
        // deployment but does not create one.
        if (!Directory.Exists(targetBin))
        {
            throw new DevModuleSyncException("this deployment has no staged Modules\\Coop bin (" + targetBin + ") — run a full prepare (windows\\run-windows.ps1 -PrepareOnly) once first");
        }
        // Full paths of the two bin folders are compared case-insensitively, so two spellings of
        // the same module folder still match.
        if (string.Equals(Path.GetFullPath(Path.Combine(devRoot, "bin")), Path.GetFullPath(Path.Combine(targetDir, "bin")), StringComparison.OrdinalIgnoreCase))
        {
            throw new DevModuleSyncException("devModuleRoot points at this deployment's own staged module");
        }
        // 0Harmony.dll is in Preserved, so the mirror never supplies it; a staged bin without it
        // could not be completed here.
        if (!File.Exists(Path.Combine(targetBin, "0Harmony.dll")))
        {
            throw new DevModuleSyncException("the staged module has no 0Harmony.dll (net6) to preserve — the deployment looks incomplete; run a full prepare first");
        }

        // Game bins are looked for two levels up from the checkout and in sibling SandBox and
        // Native modules; for example devRoot C:\Game\Modules\Coop gives
        // C:\Game\bin\Win64_Shipping_Client and C:\Game\Modules\SandBox\bin\Win64_Shipping_Client.
        string gameBin = Path.GetFullPath(Path.Combine(devRoot, "..", "..", "bin", ClientDir));
        string[] gameBins =
        {
            gameBin,
            Path.GetFullPath(Path.Combine(devRoot, "..", "SandBox", "bin", ClientDir)),
            Path.GetFullPath(Path.Combine(devRoot, "..", "Native", "bin", ClientDir)),
        };
        // The probe view DLL may come from the dev bin, any game bin or the server bin; the run is
        // refused only when all of them lack it.
        if (!File.Exists(Path.Combine(devClient, "TaleWorlds.MountAndBlade.View.dll"))
            && FindIn(gameBins, "TaleWorlds.MountAndBlade.View.dll") == null
            && !File.Exists(Path.Combine(serverBin, "TaleWorlds.MountAndBlade.View.dll")))
        {
            throw new DevModuleSyncException("the module at " + devRoot + " is a slim deploy (no view/GauntletUI layer) and no game bins are reachable beside it — deploy a full client build, or place the module inside a game install");
        }
        // Names in skip are neither overwritten nor removed in the staged bin; SandBox.dll and the
        // preserved files start the set.
        var skip = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "SandBox.dll" };
        foreach (var name in Preserved) skip.Add(name);
        foreach (var devDll in Directory.GetFiles(serverBin, "*.dll"))
        {
            string fileName = Path.GetFileName(devDll);
            string stagedDll = Path.Combine(devClient, fileName);
            if (File.Exists(stagedDll))
            {
                try
                {
                    var devVersion = AssemblyName.GetAssemblyName(devDll).Version;
                    var stagedVersion = AssemblyName.GetAssemblyName(stagedDll).Version;
                    if (devVersion >= stagedVersion)
                    {
                        skip.Add(fileName);
                    }
                    else
                    {
                        Console.WriteLine("[BannerlordCoopServer]   dev module keeps " + fileName + " (" + stagedVersion + ", main bin has only " + devVersion + ")");
                    }
                }
                catch
                {
                    // A file whose assembly version can't be read, such as a native DLL, is
                    // skipped rather than overwritten.
                    skip.Add(fileName);
                }
            }
        }

        // The same set drives both directions: MirrorTree won't copy these names and PurgeTree
        // removes them.
        var banned = new HashSet<string>(TpaUnified, StringComparer.OrdinalIgnoreCase);
        var counters = new Counters();
        // The root mirror leaves bin alone, so bin is handled only by the next three calls: the
        // active bin's siblings are cleared, the client bin is copied in, then anything the client
        // bin lacks is removed apart from skipped names.
        MirrorModuleRoot(devRoot, targetDir, counters);
        PurgeSiblingBinContent(targetDir, targetBin, counters);
        MirrorTree(devClient, targetBin, skip, banned, counters);
        PurgeTree(devClient, targetBin, skip, banned, counters);
        // Reloads the descriptor validated above; the result tells whether the staged file was
        // rewritten.
        bool moduleXmlUpdated = StageSubModuleXml(devXml, targetXml);

        int filled = 0;
        var missing = new List<string>();
        // A view DLL is filled only when neither the staged bin nor the server bin has it;
        // gameBins are searched in order, so the game install's bin wins over SandBox and Native.
        foreach (var name in ViewLayer)
        {
            string fileName = name + ".dll";
            if (File.Exists(Path.Combine(targetBin, fileName)) || File.Exists(Path.Combine(serverBin, fileName)))
            {
                continue;
            }
            string? source = FindIn(gameBins, fileName);
            if (source != null)
            {
                CopyFile(source, Path.Combine(targetBin, fileName));
                filled++;
            }
            else
            {
                missing.Add(name);
            }
        }
        // Missing view DLLs only warn; the sync still returns a summary.
        if (missing.Count > 0)
        {
            Console.WriteLine("[BannerlordCoopServer] warning: view assemblies not found anywhere (the server may FileNotFound at PatchAll): " + string.Join(", ", missing));
        }
        // These names are in Preserved, so the mirror never brings them; they come only from the
        // game install's bin, not the sibling modules, and only when the staged bin lacks them.
        foreach (var auxName in new[] { "Steamworks.NET.dll", "steam_api64.dll" })
        {
            if (File.Exists(Path.Combine(targetBin, auxName)))
            {
                continue;
            }
            string gameAux = Path.Combine(gameBin, auxName);
            if (File.Exists(gameAux))
            {
                CopyFile(gameAux, Path.Combine(targetBin, auxName));
            }
            else
            {
                Console.WriteLine("[BannerlordCoopServer] warning: " + auxName + " absent from the staged module and the game bin — Steam discoverability will be inactive");
            }
        }

        string summary = counters.Copied + " copied, " + counters.Removed + " removed, " + counters.Unchanged + " unchanged";
        if (moduleXmlUpdated)
        {
            summary += ", SubModule.xml updated";
        }
        if (filled > 0)
        {
            summary += ", " + filled + " view dlls filled";
        }
        // Elapsed milliseconds become seconds with one decimal, e.g. 2431 ms gives 2.4.
        return summary + ", " + (clock.ElapsedMilliseconds / 1000.0).ToString("0.0") + "s";
    }

    /// <summary>
    /// Each XmlName path names a file under ModuleData without its extension: "Items/coop_items"
    /// must exist as ModuleData\Items\coop_items.xml. A path resolving outside, like
    /// "..\SubModule", is rejected, as is an empty one; a descriptor with no XmlName entries
    /// passes.
    /// </summary>
    static void ValidateModuleXmlData(string descriptorPath, string moduleRoot)
    {
        var document = new XmlDocument();
        try { document.Load(descriptorPath); }
        catch (Exception exception)
        {
            throw new DevModuleSyncException("unreadable SubModule.xml at " + descriptorPath + ": " + exception.Message);
        }
        if (document.SelectSingleNode("Module") == null)
        {
            throw new DevModuleSyncException("no <Module> root in " + descriptorPath);
        }

        string dataRoot = Path.GetFullPath(Path.Combine(moduleRoot, "ModuleData"));
        // The trailing separator keeps a sibling such as ModuleDataOld from passing the prefix
        // test.
        string dataRootPrefix = dataRoot.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        foreach (XmlNode node in document.SelectNodes("Module/Xmls/XmlNode/XmlName")!)
        {
            string? relativePath = (node as XmlElement)?.GetAttribute("path");
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                throw new DevModuleSyncException("SubModule.xml contains an empty XmlName path: " + descriptorPath);
            }

            // Both slash styles become the platform separator, so either spelling in the
            // descriptor resolves the same.
            relativePath = relativePath.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
            string expected = Path.GetFullPath(Path.Combine(dataRoot, relativePath + ".xml"));
            if (!expected.StartsWith(dataRootPrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new DevModuleSyncException("SubModule.xml contains an invalid XmlName path: " + relativePath);
            }
            if (!File.Exists(expected))
            {
                throw new DevModuleSyncException("module XML data declared by SubModule.xml was not found: " + expected);
            }
        }
    }

    // Module root: mirrored with PowerShell -Force semantics. SubModule.xml is staged
    // separately (StageSubModuleXml) and the bin is handled apart.
    static void MirrorModuleRoot(string sourceRoot, string destRoot, Counters counters)
    {
        Directory.CreateDirectory(destRoot);
        // One empty set serves as both skip and banned, so folders under the root are mirrored and
        // purged with no name exceptions.
        var banned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var source in Directory.GetFiles(sourceRoot))
        {
            string fileName = Path.GetFileName(source);
            if (fileName.Equals("SubModule.xml", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            string destination = Path.Combine(destRoot, fileName);
            FileInfo sourceInfo = new FileInfo(source);
            FileInfo destInfo = new FileInfo(destination);
            // Equality is decided by size and UTC last-write time only; contents are not read.
            if (destInfo.Exists && destInfo.Length == sourceInfo.Length && destInfo.LastWriteTimeUtc == sourceInfo.LastWriteTimeUtc)
            {
                counters.Unchanged++;
                continue;
            }
            CopyFile(source, destination);
            counters.Copied++;
        }
        foreach (var sourceDir in Directory.GetDirectories(sourceRoot))
        {
            string name = Path.GetFileName(sourceDir);
            // bin is left to Run's own steps, which apply the skip and banned sets.
            if (name.Equals("bin", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            MirrorTree(sourceDir, Path.Combine(destRoot, name), banned, banned, counters);
        }
        // Purge: staged files/dirs absent from the checkout (the bin is handled apart).
        foreach (var destFile in Directory.GetFiles(destRoot))
        {
            string fileName = Path.GetFileName(destFile);
            // The staged descriptor belongs to StageSubModuleXml and is never deleted here.
            if (fileName.Equals("SubModule.xml", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            if (!File.Exists(Path.Combine(sourceRoot, fileName)))
            {
                DeleteFile(destFile);
                counters.Removed++;
            }
        }
        foreach (var destDir in Directory.GetDirectories(destRoot))
        {
            string name = Path.GetFileName(destDir);
            if (name.Equals("bin", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            string sourceDir = Path.Combine(sourceRoot, name);
            if (Directory.Exists(sourceDir))
            {
                PurgeTree(sourceDir, destDir, banned, banned, counters);
                continue;
            }
            // A folder missing from the source goes whole and adds its file count, so an empty
            // stale folder adds nothing.
            counters.Removed += Directory.GetFiles(destDir, "*", SearchOption.AllDirectories).Length;
            Directory.Delete(destDir, true);
        }
    }

    // Everything in the staged Modules\Coop\bin beside the active server bin goes:
    // loose files and sibling folders left by earlier runs.
    static void PurgeSiblingBinContent(string moduleDir, string activeBin, Counters counters)
    {
        string binDir = Path.Combine(moduleDir, "bin");
        // Creating bin keeps the enumerations below from failing when it is absent.
        Directory.CreateDirectory(binDir);
        foreach (var file in Directory.GetFiles(binDir))
        {
            DeleteFile(file);
            counters.Removed++;
        }
        foreach (var dir in Directory.GetDirectories(binDir))
        {
            // Only the active server folder survives; full paths compare case-insensitively.
            if (string.Equals(Path.GetFullPath(dir), Path.GetFullPath(activeBin), StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            int count = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length;
            DeleteDirectory(dir);
            counters.Removed += count;
        }
    }

    /// <summary>
    /// Copies each file whose name is in neither set and whose size or UTC last-write time differs,
    /// recursing into every subfolder; the sets match names at any depth. It never deletes:
    /// PurgeTree does that.
    /// </summary>
    static void MirrorTree(string sourceDir, string destDir, HashSet<string> skip, HashSet<string> banned, Counters counters)
    {
        Directory.CreateDirectory(destDir);
        foreach (var source in Directory.GetFiles(sourceDir))
        {
            string fileName = Path.GetFileName(source);
            if (skip.Contains(fileName) || banned.Contains(fileName))
            {
                continue;
            }
            string destination = Path.Combine(destDir, fileName);
            FileInfo sourceInfo = new FileInfo(source);
            FileInfo destInfo = new FileInfo(destination);
            if (destInfo.Exists && destInfo.Length == sourceInfo.Length && destInfo.LastWriteTimeUtc == sourceInfo.LastWriteTimeUtc)
            {
                counters.Unchanged++;
                continue;
            }
            CopyFile(source, destination);
            counters.Copied++;
        }
        foreach (var sourceSub in Directory.GetDirectories(sourceDir))
        {
            MirrorTree(sourceSub, Path.Combine(destDir, Path.GetFileName(sourceSub)), skip, banned, counters);
        }
    }

    /// <summary>
    /// Walks the target side: only folders present on both sides are recursed into, and a
    /// target-only folder is deleted whole with its files counted.
    /// </summary>
    static void PurgeTree(string sourceDir, string destDir, HashSet<string> skip, HashSet<string> banned, Counters counters)
    {
        foreach (var destFile in Directory.GetFiles(destDir))
        {
            string fileName = Path.GetFileName(destFile);
            // banned is checked before skip, so a TpaUnified name that also entered skip through
            // the server-bin version check is still removed.
            if (banned.Contains(fileName))
            {
                DeleteFile(destFile);
                counters.Removed++;
                continue;
            }
            if (skip.Contains(fileName))
            {
                continue;
            }
            // Any other name the source lacks is stale and removed.
            if (!File.Exists(Path.Combine(sourceDir, fileName)))
            {
                DeleteFile(destFile);
                counters.Removed++;
            }
        }
        foreach (var destSub in Directory.GetDirectories(destDir))
        {
            string sourceSub = Path.Combine(sourceDir, Path.GetFileName(destSub));
            if (Directory.Exists(sourceSub))
            {
                PurgeTree(sourceSub, destSub, skip, banned, counters);
            }
            else
            {
                counters.Removed += Directory.GetFiles(destSub, "*", SearchOption.AllDirectories).Length;
                Directory.Delete(destSub, true);
            }
        }
    }

    // The staged SubModule.xml is the source descriptor without its ModuleCategory,
    // its DependedModules and its SubModule entries. It is rewritten only when the
    // rendered bytes differ from the staged file.
    static bool StageSubModuleXml(string sourcePath, string targetPath)
    {
        var document = new XmlDocument();
        try { document.Load(sourcePath); }
        catch (Exception exception)
        {
            throw new DevModuleSyncException("unreadable SubModule.xml at " + sourcePath + ": " + exception.Message);
        }

        XmlNode? module = document.SelectSingleNode("Module");
        if (module is null)
        {
            throw new DevModuleSyncException("no <Module> root in " + sourcePath);
        }
        RemoveChild(module, "ModuleCategory");
        RemoveChild(module, "DependedModules");

        // The dedicated copy is a zero-submodule descriptor.
        XmlNode? subModules = module.SelectSingleNode("SubModules");
        if (subModules is not null)
        {
            var children = new List<XmlNode>();
            // The nodes are gathered first so the removals don't alter the list being enumerated;
            // the empty SubModules element stays.
            foreach (XmlNode child in subModules.SelectNodes("SubModule")!) children.Add(child);
            foreach (XmlNode child in children) subModules.RemoveChild(child);
        }

        byte[] rendered;
        using (var memory = new MemoryStream())
        {
            // Rendering to memory lets the exact bytes be compared, so an identical staged file is
            // left untouched and false is returned.
            document.Save(memory);
            rendered = memory.ToArray();
        }
        if (File.Exists(targetPath))
        {
            byte[] current = File.ReadAllBytes(targetPath);
            if (current.Length == rendered.Length && current.AsSpan().SequenceEqual(rendered))
            {
                return false;
            }
        }
        File.WriteAllBytes(targetPath, rendered);
        return true;
    }

    /// <summary>
    /// Removes only the first matching child; a missing one is ignored.
    /// </summary>
    static void RemoveChild(XmlNode parent, string childName)
    {
        XmlNode? child = parent.SelectSingleNode(childName);
        if (child is not null) parent.RemoveChild(child);
    }

    /// <summary>
    /// Returns the first directory, in the given order, that holds the file, or null; order sets
    /// precedence.
    /// </summary>
    static string? FindIn(string[] directories, string fileName)
    {
        foreach (var dir in directories)
        {
            string candidate = Path.Combine(dir, fileName);
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }
        return null;
    }

    /// <summary>
    /// A denied copy clears the target's attributes and retries once; a failure of either attempt
    /// becomes a DevModuleSyncException naming the target.
    /// </summary>
    static void CopyFile(string sourceFile, string destFile)
    {
        try
        {
            try
            {
                File.Copy(sourceFile, destFile, true);
            }
            catch (UnauthorizedAccessException)
            {
                // PowerShell Copy-Item -Force overwrote read-only targets; match it.
                if (File.Exists(destFile))
                {
                    File.SetAttributes(destFile, FileAttributes.Normal);
                }
                File.Copy(sourceFile, destFile, true);
            }
        }
        catch (Exception exception)
        {
            throw new DevModuleSyncException("could not update " + destFile + " (" + exception.Message + ") — is a server already running from this deployment?");
        }
    }

    /// <summary>
    /// Same single retry as CopyFile after an access denial; any remaining failure is wrapped.
    /// </summary>
    static void DeleteFile(string path)
    {
        try
        {
            try
            {
                File.Delete(path);
            }
            catch (UnauthorizedAccessException)
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }
        catch (Exception exception)
        {
            throw new DevModuleSyncException("could not remove stale " + path + " (" + exception.Message + ") — is a server already running from this deployment?");
        }
    }

    /// <summary>
    /// Recursive delete with no attribute retry; a failure is wrapped like the file helpers.
    /// </summary>
    static void DeleteDirectory(string path)
    {
        try
        {
            Directory.Delete(path, true);
        }
        catch (Exception exception)
        {
            throw new DevModuleSyncException("could not remove stale " + path + " (" + exception.Message + ") — is a server already running from this deployment?");
        }
    }
}
