/*
 * Lists the shared project's non-subtask issue types, read from the Jira project endpoint, as
 * suggestions with each type's name, its description as tooltip, and its id. Default waits for the
 * list and returns the entry named "Crash", or null if there is none. Once a list is cached, it is
 * returned without another request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using WatchdogLib.src.Windows.Models;
using WatchdogLib.src.Windows.Models.Jira;

namespace WatchdogLib.src.Windows.Providers;

public class IssueTypeProvider : DefaultJiraProvider
{
    public IssueTypeProvider() : base() { }

    public override object Default()
    {
        this.EnsureSuggestions();
        // Crash is the default
        foreach (var suggestion in last_suggestions)
        {
            if (suggestion.TextValue == "Crash")
                return suggestion;
        }

        return null;
    }

    public override List<JiraIconModel> RequestSuggestions(HttpClient jira_client, string filter)
    {
        if (last_suggestions != null)
            return last_suggestions;

        List<JiraIconModel> suggestions = new();
        // The request runs on the thread pool and Wait blocks until it ends. A failed status
        // leaves the list empty.
        Task.Run(async () =>
        {
            using HttpResponseMessage response = await jira_client.GetAsync("project/" + shared_keys.project);
            if (!response.IsSuccessStatusCode)
                return;

            string content = await response.Content.ReadAsStringAsync();
            Project project_object = Newtonsoft.Json.JsonConvert.DeserializeObject<Project>(content);

            foreach (var issue_type in project_object.issueTypes)
            {
                if (issue_type.subtask == true)
                    continue;

                // An icon URL ending in "png" is replaced by an empty string; any other URL is
                // kept, trimmed.
                string icon_value = issue_type.iconUrl.Trim().EndsWith("png") ? "" : issue_type.iconUrl.Trim();
                suggestions.Add(new JiraIconModel()
                {
                    IconValue = icon_value,
                    TextValue = issue_type.name,
                    TooltipValue = issue_type.description,
                    Id = issue_type.id
                });

            }
        })
        .Wait();

        return suggestions;
    }
}
