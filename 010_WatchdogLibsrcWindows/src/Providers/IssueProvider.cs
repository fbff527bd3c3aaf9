/*
 * Loads every non-subtask issue of the shared project as a suggestion, reading the Jira search
 * endpoint in pages of 500 sorted by key. Each item shows the key and summary, for example "ABC-12
 * Login fails", with the issue type name as tooltip and the issue id as Id. When the base class
 * already holds a list, that list is returned without a request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using WatchdogLib.src.Windows.Models;
using WatchdogLib.src.Windows.Models.Jira;

namespace WatchdogLib.src.Windows.Providers;

public class IssueProvider : DefaultJiraProvider
{
    public IssueProvider() : base() { }

    public override object Default()
    {
        return null;
    }

    public override List<JiraIconModel> RequestSuggestions(HttpClient jira_client, string filter)
    {
        if (this.last_suggestions is not null)
            return this.last_suggestions;

        List<JiraIconModel> suggestions = new();

        int readCountAtOnce = 500;
        int startAt = 0;
        int total_count = -1;

        do
        {          
            // The outer task runs the async lambda on this thread and yields the inner task.
            // Result.Result blocks until that inner request finishes and gives back the reported
            // total.
            Task<Task<int>> task = new(async () =>
            {
                using HttpResponseMessage response = await this.jira_client.GetAsync("search" +
                    $"?fields=summary,issuetype&startAt={startAt}&maxResults={readCountAtOnce}&jql=project={this.shared_keys.project}+order+by+key+asc");
                // Returning -1 ends the loop, because startAt is never below -1. Items from
                // earlier pages are kept.
                if (!response.IsSuccessStatusCode)
                    return -1;

                string content = await response.Content.ReadAsStringAsync();
                Search search_result = Newtonsoft.Json.JsonConvert.DeserializeObject<Search>(content);
                foreach (var item in search_result.issues)
                {
                    // Don't allow watchdog to select a bug we just generated as the parent of itself
                    if (item.fields.issuetype.subtask == true)
                        continue;

                    JiraIconModel icon_model = new()
                    {
                        IconValue = "",
                        TextValue = item.key + " " + item.fields.summary,
                        TooltipValue = item.fields.issuetype.name,
                        Id = item.id
                    };

                    suggestions.Add(icon_model);
                }

                return search_result.total;
            });
            task.RunSynchronously();
            total_count = task.Result.Result;
            // With a total of 1200, the loop reads from 0, 500 and 1000, then stops because 1500
            // is not below 1200.
            startAt += readCountAtOnce;
        } while (startAt < total_count);
       

        return suggestions;
    }
}
