/*
 * Builds user suggestions from the Windows domain instead of Jira. It enumerates each user
 * principal the domain searcher returns, skips names that begin with an underscore, and sorts the
 * rest. Each item's Id joins the current user's domain name to the account name with a backslash,
 * as in DOMAIN\account.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Net.Http;
using WatchdogLib.src.Windows.Models;

namespace WatchdogLib.src.Windows.Providers;

public class DomainUserProvider : DefaultJiraProvider
{
    public override object Default()
    {
        return null;
    }

    public override List<JiraIconModel> RequestSuggestions(HttpClient jira_client, string filter)
    {
        List<JiraIconModel> suggestions = new();

        // Cannot perform search query on empty filter
        if (filter == null || filter == "" || filter == " ")
        {
            filter = "\"\"";
        }

        using PrincipalContext context = new(ContextType.Domain);
        using PrincipalSearcher searcher = new(new UserPrincipal(context));

        using PrincipalSearchResult<Principal> users = searcher.FindAll();

        foreach (var user_principal in users)
        {
            if (user_principal is not null)
            {
                string name = user_principal.Name.Trim();
                if (!name.StartsWith("_"))
                {
                    suggestions.Add(new JiraIconModel()
                    {
                        IconValue = "",
                        TextValue = user_principal.Name.Trim(),
                        Id = Environment.UserDomainName + "\\" + user_principal.SamAccountName
                    });
                }
            }
        }

        // Sort uses JiraIconModel.CompareTo, so the order follows TextValue.
        suggestions.Sort();
        return suggestions;

    }
}
