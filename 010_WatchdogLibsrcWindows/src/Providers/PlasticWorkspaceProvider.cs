/*
 * Suggests workspaces for the cm command-line tool. It first runs a status query in the current
 * directory; if that succeeds and prints a line, the single result is the current directory, with
 * its id taken from the output. Otherwise it lists every workspace path, runs a status query on
 * each, and keeps those whose project key matches the configured Jira project key, ignoring case.
 * Default waits for the list and returns its first item, or null when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using WatchdogLib.src.Windows.Models;
using WatchdogLib.src.Windows.Models.Jira;

namespace WatchdogLib.src.Windows.Providers;

public class PlasticWorkspaceProvider : DefaultJiraProvider
{
    public PlasticWorkspaceProvider() : base() { }

    public override object Default()
    {
        this.EnsureSuggestions();
        object default_value = null;
        if (last_suggestions.Count > 0)
            default_value = last_suggestions[0];

        return default_value;
    }

    /// <summary>
    /// Reads all standard output before WaitForExit, since waiting first could block once the
    /// output pipe fills. The callback sees the trimmed lines only when the exit code is zero, so a
    /// failed command contributes nothing, and the return value reports that success.
    /// </summary>
    private bool read_process_by_lines(Process p, Action<string> line_callback)
    {
        p.Start();
        List<string> lines = new List<string>();
        while (p.StandardOutput.EndOfStream == false)
        {
            lines.Add(p.StandardOutput.ReadLine().Trim());
        }
        p.WaitForExit();

        if (p.ExitCode == 0)
        {
            foreach (var line in lines)
            {
                line_callback(line);
            }
        }
        return p.ExitCode == 0;
    }

    public override List<JiraIconModel> RequestSuggestions(HttpClient jira_client, string filter)
    {

        // Check if opened project belongs to project key
        using Process workspace_process = new();
        workspace_process.StartInfo.FileName = "cm";
        workspace_process.StartInfo.Arguments = "status --nochanges --machinereadable";
        workspace_process.StartInfo.UseShellExecute = false;
        workspace_process.StartInfo.CreateNoWindow = true;
        workspace_process.StartInfo.RedirectStandardOutput = true;

        List<JiraIconModel> current_workspace_result = null;
        // Each output line replaces the list, so the last line printed decides the result. Tokens
        // are split on whitespace, and the second token becomes the Id.
        read_process_by_lines(workspace_process, (string line) =>
        {
            string[] tokens = line.Split();
            current_workspace_result = new();
            current_workspace_result.Add(new JiraIconModel
            {
                IconValue = "",
                TextValue = Directory.GetCurrentDirectory(),
                Id = tokens[1],
                TooltipValue = Directory.GetCurrentDirectory()
            });
        });

        // Null here means the command failed or printed nothing, which leads to the full workspace
        // scan.
        if (current_workspace_result is not null)
            return current_workspace_result;

        using Process process = new();
        process.StartInfo.FileName = "cm";
        process.StartInfo.Arguments = "workspace list --format=\"{path}\"";
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.RedirectStandardOutput = true;
        List<string> workspaces = new();
        read_process_by_lines(process, (string line) =>
        {
            workspaces.Add(line);
        });

        // Now check if each workspace belongs to the project
        List<JiraIconModel> project_models = new();
        foreach (var wk in workspaces)
        {
            using Process status_process = new();
            status_process.StartInfo.FileName = "cm";
            // ArgumentList passes the path as a separate argument, so spaces in it need no
            // quoting.
            status_process.StartInfo.ArgumentList.Add("status");
            status_process.StartInfo.ArgumentList.Add(wk);
            status_process.StartInfo.ArgumentList.Add("--nochanges");
            status_process.StartInfo.ArgumentList.Add("--machinereadable");
            status_process.StartInfo.UseShellExecute = false;
            status_process.StartInfo.CreateNoWindow = true;
            status_process.StartInfo.RedirectStandardOutput = true;
            read_process_by_lines(status_process, (string line) =>
            {
                string[] tokens = line.Split();
                // The third whitespace-separated token is read as the project key and compared
                // with the configured one.
                string project_key = tokens[2];
                if (project_key.Equals(CrashDumper.Config.jira_project_key.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    project_models.Add(new JiraIconModel
                    {
                        IconValue = "",
                        TextValue = wk,
                        Id = tokens[1],
                        TooltipValue = wk
                    });
                }
            });
        }

        return project_models;
    }
}
