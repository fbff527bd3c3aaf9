/*
 * Base for the suggestion sources behind the Jira form's autocomplete boxes. Initialize must run
 * first: it stores the HTTP client, the mode and the shared project and issue-type keys, and in
 * non-iterative mode it starts one background fetch of the full list. In that mode every later
 * query waits for the fetch and then filters the cached list locally with a loose, in-order,
 * case-insensitive pattern. In iterative mode each new filter calls the subclass's
 * RequestSuggestions again, and a repeat of the last filter reuses the cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AutoCompleteTextBox.Editors;
using WatchdogLib.src.Windows.Models;

namespace WatchdogLib.src.Windows.Providers;

public class JiraSharedKeys
{
    public string issue_type;
    public string project;
}

public static class JiraProviderUtils
{
    /// <summary>
    /// Puts ".*" around each escaped character, so "ab" becomes ".*a.*.*b.*" and matches any text
    /// with an a somewhere before a b, such as "Crab".
    /// </summary>
    public static string MakeFlexPattern(string input)
    {
        StringBuilder sb = new();
        for(int i = 0; i < input.Length; i++)
        {
            sb.Append(".*");
            sb.Append(Regex.Escape(input[i].ToString()));
            sb.Append(".*");
        }

        return sb.ToString();
    }

    public static bool Match(string input, string pattern)
    {
        return Regex.Match(input, pattern, RegexOptions.IgnoreCase).Success;
    }
}


public abstract class DefaultJiraProvider : IJiraProvider, ISuggestionProvider
{
    /// <summary>
    /// last_filter and last_suggestions cache the most recent query and its result. GetSuggestions
    /// compares against last_filter to skip a repeated request.
    /// </summary>
    public string last_filter;
    public List<JiraIconModel> last_suggestions;
    public bool iterative;
    public HttpClient jira_client;
    public JiraSharedKeys shared_keys;
    /// <summary>
    /// Background fetch started by Initialize in non-iterative mode; EnsureSuggestions blocks on
    /// it.
    /// </summary>
    public Task non_iterative_request;
    public abstract object Default();

    public abstract List<JiraIconModel> RequestSuggestions(HttpClient jira_client, string filter);

    public void Initialize(HttpClient c, bool iterative, JiraSharedKeys sharedKeys)
    {
        jira_client = c;
        this.iterative = iterative;
        this.shared_keys = sharedKeys;
        if (!this.iterative)
        {
            this.non_iterative_request = Task.Run(()
              =>
            {
                this.last_suggestions = RequestSuggestions(jira_client, null);
            });
        }
    }

    public bool Validate(object m)
    {        
        JiraIconModel model = (JiraIconModel)m;
        // Contains compares with JiraIconModel.Equals, so a match on display text alone is enough.
        if (model == null || !last_suggestions.Contains(model))
            return false;
        return true;
    }

    public List<JiraIconModel> Suggestions(string filter = null)
    {
        if (!this.iterative)
        {
            this.EnsureSuggestions();
        }

        return FilterResults(last_suggestions, filter);
    }

    public System.Collections.IEnumerable GetSuggestions(string filter)
    {
        if (this.iterative)
        {
            if (filter == this.last_filter)
            {
                // Already calculated
                return this.last_suggestions;
            }
            this.last_filter = filter;
            this.last_suggestions = RequestSuggestions(jira_client, filter);
            return this.last_suggestions;
        }
        else
        {
            this.last_filter = filter;
            this.EnsureSuggestions();
            return FilterResults(last_suggestions, filter);
        }
    }

    private List<JiraIconModel> FilterResults(List<JiraIconModel> results, string filter)
    {
        // A null, empty or single-space filter returns the whole cached list unfiltered.
        if (filter == null ||
           filter == "" ||
           filter == " ")
        {
            return this.last_suggestions;
        }

        string pattern = JiraProviderUtils.MakeFlexPattern(filter);

        return results.Where(x => JiraProviderUtils.Match(x.TextValue, pattern)).ToList();
    }

    /// <summary>
    /// Wait for the results to be available if we are not on iterative mode
    /// </summary>
    public void EnsureSuggestions()
    {
        if (!this.non_iterative_request.IsCompleted)
        {
            this.non_iterative_request.Wait();
        }
    }
}
