using System.Linq;

namespace WatchdogLib.src.Windows.Models.Jira;

/// <summary>
/// Data read from the form that will get combined with type info in Account.cs to make a Jira issue.
/// </summary>
public class IssueTemplate
{
    /// <summary>
    /// Every field, including free text such as summary, is carried as a JiraIconModel.
    /// </summary>
    public JiraIconModel reporter;
    public JiraIconModel issuetype;
    public JiraIconModel summary;
    public JiraIconModel description;
    public JiraIconModel priority;
    public JiraIconModel assignee;
    public JiraIconModel qa_tester;
}
