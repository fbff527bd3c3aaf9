/*
 * Offers a Yes/No choice backed by issue type ids. It reads the shared project's issue types and
 * keeps only "Crash" and "Sub-task", showing Crash as "No" and Sub-task as "Yes". The Crash entry
 * also becomes the default, which Default returns once the background fetch is done, or null if
 * the project has no such type.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using WatchdogLib.src.Windows.Models;
using WatchdogLib.src.Windows.Models.Jira;

namespace WatchdogLib.src.Windows.Providers;

public class WatchdogIssueTypeProvider : DefaultJiraProvider
{
    public WatchdogIssueTypeProvider() : base() { }

    public override object Default()
    {
        this.EnsureSuggestions();
        return this.default_model;
    }

    JiraIconModel default_model = null;
    public override List<JiraIconModel> RequestSuggestions(HttpClient jira_client, string filter)
    {

        if (last_suggestions is not null)
            return last_suggestions;

        List<JiraIconModel> suggestions = new();
        // Blocks until the request ends. A failed status leaves an empty list and no default.
        Task.Run(async () =>
        {
            using HttpResponseMessage response = await jira_client.GetAsync("project/" + shared_keys.project);
            if (!response.IsSuccessStatusCode)
                return;

            string content = await response.Content.ReadAsStringAsync();
            Project project_object = Newtonsoft.Json.JsonConvert.DeserializeObject<Project>(content);
            foreach (var issue_type in project_object.issueTypes)
            {
                if (!(issue_type.name == "Crash" || issue_type.name == "Sub-task"))
                    continue;

                JiraIconModel to_add = new()
                {
                    IconValue = "",
                    TextValue = issue_type.name,
                    TooltipValue = issue_type.description,
                    Id = issue_type.id
                };

                // Only the label changes. Id keeps the real issue type id, so picking "Yes" yields
                // the Sub-task type's id.
                if (issue_type.name == "Crash")
                {
                    to_add.TextValue = "No";
                    this.default_model = to_add;
                }
                else if (issue_type.name == "Sub-task")
                {
                    to_add.TextValue = "Yes";
                }

                suggestions.Add(to_add);

            }
        })
        .Wait();

        return suggestions;
    }
}
