/*
 * Contract for the suggestion source behind a Jira input box. It extends ISuggestionProvider with
 * a default choice, JiraIconModel lists, validation and HTTP fetching. The control calls
 * Initialize before Default and Suggestions.
 */
using AutoCompleteTextBox.Editors;
using System.Collections.Generic;
using WatchdogLib.src.Windows.Models;
using System.Net.Http;

namespace WatchdogLib.src.Windows.Providers
{
    public interface IJiraProvider : ISuggestionProvider
    {
        public object Default();

        public List<JiraIconModel> Suggestions(string filter = null);

        public bool Validate(object model);

        public List<JiraIconModel> RequestSuggestions(HttpClient jira_client, string filter);

        public void Initialize(HttpClient c, bool iterative, JiraSharedKeys sharedKeys);

        public void EnsureSuggestions();
    }
} 
