/*
 * Plain field classes that Newtonsoft.Json maps to and from Jira REST payloads. IssueRequest wraps
 * IssueFields as the body that creates an issue, and SuccessCreateIssue and FailureCreateIssue
 * hold the two reply shapes. Search and SearchIssue hold paged search results. Project, IssueType,
 * Priority and IssueMetadata hold the project and create-metadata lookups that the providers read.
 * Field names match the JSON keys unless a JsonProperty attribute renames them.
 */
using System.Collections.Generic;

namespace WatchdogLib.src.Windows.Models.Jira;


/// <summary>
/// Wraps a single id so it serializes as {"id": "..."}. This form is used for project, issue type,
/// priority and parent references.
/// </summary>
public class Id
{
    public string id;
}

/// <summary>
/// Wraps a single name so a user reference serializes as {"name": "..."}.
/// </summary>
public class Name
{
    public string name;
}

public class IssueFields
{
    public Id project;
    public string summary;
    public Id issuetype;
    public string description;
    /// <summary>
    /// Ignore leaves a field out of the JSON when it is null, so unset optional fields are not sent
    /// at all.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
    public Id priority;
    [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
    public Name assignee;
    [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
    public Name reporter;
    /// <summary>
    /// The JSON key is the custom field id, and the C# member gives it a readable name.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("customfield_12200", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
    public Name qa_tester;
    [Newtonsoft.Json.JsonProperty("customfield_11700", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
    public string changeset;
    [Newtonsoft.Json.JsonProperty("parent", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
    public Id parent;
}

public class SuccessCreateIssue
{
    public string id;
    public string key;
    public string self;
}

public class FailureCreateIssue
{
    public List<string> errorMessages;
}

public class IssueRequest
{
    public IssueFields fields;
}

public class Issue
{
    public string expand;
    public string id;
    public string self;
    public string key;
}

// https://developer.atlassian.com/cloud/jira/platform/rest/v2/api-group-issue-search/#api-rest-api-2-search-post
// ---- search ----

public class SearchIssueFields
{
    [Newtonsoft.Json.JsonProperty("summary", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
    public string summary;
    [Newtonsoft.Json.JsonProperty("issuetype", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
    public IssueType issuetype;
    [Newtonsoft.Json.JsonProperty("assignee", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
    public Person assignee;
}

public class SearchIssue
{
    public string expand;
    public string id;
    public string self;
    public string key;
    public SearchIssueFields fields;
}
public class Search
{
    public string expand;
    /// <summary>
    /// startAt, maxResults and total drive paging: IssueProvider advances startAt until it reaches
    /// total.
    /// </summary>
    public int startAt;
    public int maxResults;
    public int total;
    public List<SearchIssue> issues;
}
// ---- ---- ----
public class Project
{
    public string id;
    public string description;
    public List<IssueType> issueTypes;
    public AvatarUrls avatarUrls;
    public string name;
    public string key;

}

public class FieldValue
{
    public string self;
    public string iconUrl;
    public string name;
    public string id;
}

/// <summary>
/// Create-metadata for the priority field of one issue type. PriorityProvider turns allowedValues
/// into the choices and uses defaultValue as the preselected one.
/// </summary>
public class Priority
{
    public bool required;
    public string name;
    public string fieldId;
    public string id;
    public string hasDefaultValue;
    public List<FieldValue> allowedValues;
    public FieldValue defaultValue;
}

public class Fields
{
    public Priority priority;
}

public class IssueType
{
    public string iconUrl;
    public bool subtask;
    public string description;
    public string id;
    public string name;
    public Fields fields;

}

public class AvatarUrls
{
    /// <summary>
    /// The avatar map's keys are pixel sizes, which are not valid C# names, so each one is renamed.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("16x16")]
    public string small;
    [Newtonsoft.Json.JsonProperty("24x24")]
    public string medium;
    [Newtonsoft.Json.JsonProperty("32x32")]
    public string large;
    [Newtonsoft.Json.JsonProperty("48x48")]
    public string big;
}

public class IssueMetadata
{
    public List<Project> projects;
}

public class Person
{
    public string name;
    public string key;
    public string displayName;
    public bool active;
    public AvatarUrls avatarUrls;
}
