/*
 * Reads priority choices from Jira's create-metadata for the shared project, with issue type
 * fields expanded. It picks the issue type whose id equals the shared issue_type key and turns
 * that type's allowed priority values into suggestions with icon URL, id and name. The same
 * response supplies the default priority. Default returns it as a new item once the list is ready,
 * or null when none was found.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using WatchdogLib.src.Windows.Models;
using WatchdogLib.src.Windows.Models.Jira;

namespace WatchdogLib.src.Windows.Providers;

public class PriorityProvider : DefaultJiraProvider
{
    public PriorityProvider() : base() { }
    public override object Default()
    {
        this.EnsureSuggestions();
        if (this.default_value is null)
            return this.default_value;

        return new JiraIconModel()
        {
            IconValue = this.default_value.iconUrl,
            Id = this.default_value.id,
            TextValue = this.default_value.name
        };
    }
    /// <summary>
    /// Set inside RequestSuggestions, so it is only meaningful after EnsureSuggestions has waited
    /// for the background fetch.
    /// </summary>
    private FieldValue default_value = null;
    public override List<JiraIconModel> RequestSuggestions(HttpClient jira_client, string filter)
    {

        if (this.last_suggestions is not null)
            return this.last_suggestions;

        List<JiraIconModel> suggestions = new();
        Task.Run(async () =>
        {
            using HttpResponseMessage response = await jira_client.GetAsync("issue/createmeta" +
                "?projectKeys=" + this.shared_keys.project +
                "&expand=projects.issuetypes.fields");
            if (!response.IsSuccessStatusCode)
                return;

            string content = await response.Content.ReadAsStringAsync();
            IssueMetadata metadata = Newtonsoft.Json.JsonConvert.DeserializeObject<IssueMetadata>(content);

            Project project = null;
            foreach (var p in metadata.projects)
            {
                if (p.key == this.shared_keys.project)
                {
                    project = p;
                    break;
                }
            }

            // A failed request, or a project or issue type that does not match the shared keys,
            // leaves the list empty and the default null.
            if (project is null)
                return;

            IssueType it = null;
            // The loop has no break, so if ids repeat, the last match is kept.
            foreach (var p in project.issueTypes)
            {
                if (p.id == this.shared_keys.issue_type)
                    it = p;
            }

            if (it is null)
                return;

            this.default_value = it.fields.priority.defaultValue;
            foreach (var f in it.fields.priority.allowedValues)
            {
                suggestions.Add(new JiraIconModel()
                {
                    IconValue = f.iconUrl,
                    Id = f.id,
                    TextValue = f.name
                });
            }


        })
        .Wait();

        return suggestions;
    }
}
