/*
 * Searches Jira users by name, at most ten per request, and turns each active account into a
 * suggestion. Its text and Id are the user name and its tooltip is the display name. Nothing is
 * cached here, so every call sends a new request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using WatchdogLib.src.Windows.Models;
using WatchdogLib.src.Windows.Models.Jira;

namespace WatchdogLib.src.Windows.Providers;

public class PersonProvider : DefaultJiraProvider
{
    public PersonProvider() : base() { }

    public override object Default()
    {
        return null;
    }

    public override List<JiraIconModel> RequestSuggestions(HttpClient jira_client, string filter)
    {
        var suggestions = new List<JiraIconModel>();

        // Cannot perform search query on empty filter
        if (filter == null || filter == "" || filter == " ")
        {
            filter = "\"\"";
        }

        Task.Run(async () =>
        {
            using HttpResponseMessage response = await jira_client.GetAsync("user/search?username=" + Uri.EscapeDataString(filter) + "&maxResults=10");
            // On a failed status the list comes back empty.
            if (!response.IsSuccessStatusCode)
                return;

            string content = await response.Content.ReadAsStringAsync();
            List<Person> people = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Person>>(content);

            foreach (var person in people)
            {
                if (person.active == false)
                    continue;

                suggestions.Add(new JiraIconModel
                {
                    IconValue = "",
                    TextValue = person.name,
                    TooltipValue = person.displayName,
                    Id = person.name
                });
            }

        })
        .Wait();

        return suggestions;
    }
}
