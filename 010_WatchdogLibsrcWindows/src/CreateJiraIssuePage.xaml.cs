/*
 * Drives a form page that files an issue through the issue tracker's REST API after a crash report
 * has been gathered. The constructor sets the auth header and gives every JiraInputBox in the
 * panel the shared HttpClient and key object. It then loads the project synchronously so its name
 * can be shown. On submit, the inputs are validated and the page is locked, and a callback
 * supplied by the caller produces a report directory that is copied to an upload path. Only then
 * is an IssueRequest built and posted. Success shows a link to the new issue and disables buttons
 * on the calling StatusReportPage, while any failure restores the controls and shows the message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Emoji.Wpf;
using WatchdogLib.src.Windows.Controls;
using WatchdogLib.src.Windows.Models;
using WatchdogLib.src.Windows.Models.Jira;
using WatchdogLib.src.Windows.Providers;
using Newtonsoft.Json;
using System.Text;

namespace WatchdogLib.src.Windows
{
    /// <summary>
    /// Interaction logic for CreateJiraIssuePage.xaml
    /// </summary>
    public partial class CreateJiraIssuePage : Page
    {
        /// <summary>
        /// Filled by the constructor's project lookup and left null if that request fails, in which
        /// case the title and the request's project id are both null.
        /// </summary>
        public Project project;
        /// <summary>
        /// One client is shared by this page and every input box, so the Authorization header set
        /// in the constructor applies to all of their requests, and relative paths such as "issue"
        /// resolve against the base address.
        /// </summary>
        public HttpClient jira_client = new HttpClient
        {
            BaseAddress = new Uri("https://jira.example/rest/api/2/"),
        };
        /// <summary>
        /// The same instance is handed to each input box, so the project key and issue type set in
        /// the constructor are visible to their lookups.
        /// </summary>
        public JiraSharedKeys shared_keys = new JiraSharedKeys();
        /// <summary>
        /// Invoked on a worker thread with a progress setter, it returns the local report
        /// directory, or null to signal that the dump failed.
        /// </summary>
        private Func<Action<string>, string> m_on_create_issue_callback;
        private StatusReportPage m_callee_page;

        /// <summary>
        /// Set by handle_plastic_workspace_input when zero or one workspace is found, and when
        /// non-null it replaces the workspace input's value as the changeset.
        /// </summary>
        private string default_plastic_workspace = null;

        public CreateJiraIssuePage(StatusReportPage callee_page, string project_key, Func<Action<string>, string> on_create_issue_callback)
        {
            InitializeComponent();
            m_callee_page = callee_page;
            m_on_create_issue_callback = on_create_issue_callback;
            shared_keys.project = project_key;
            shared_keys.issue_type = "10300";


            //-------------Auth----------------
            jira_client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.Default.GetBytes(CrashDumper.Config.jira_credentials)));
            // The boxes get the client and keys here, after the auth header is set, so their own
            // requests are authenticated.
            foreach (var input in InputFieldPanel.Children.OfType<JiraInputBox>())
            {
                input.jira_client = this.jira_client;
                input.shared_keys = this.shared_keys;
            }
            // Wait blocks the constructor until the project response is handled, so
            // ProjectNameBlock below sees the result, and a non-success status simply leaves
            // project null.
            Task.Run(async () =>
            {
                using var response = await jira_client.GetAsync($"project/{this.shared_keys.project}");
                if (!response.IsSuccessStatusCode)
                    return;
                var content = await response.Content.ReadAsStringAsync();
                project = JsonConvert.DeserializeObject<Project>(content);
            }).Wait();

            ProjectNameBlock.Text = project?.name;

            // The workspace input calls this once it is ready, and the handler may remove that
            // input from the panel.
            this.PlasticWorkspaceInput.m_ready_callback = handle_plastic_workspace_input;
            // Only a real value selection toggles the parent field, and other causes return early.
            // Choosing "Yes" shows the parent issue input and makes it required, while anything
            // else hides it and drops the requirement. The Required flag also decides whether
            // parent is sent in the request.
            IssueTypeInput.act.PreSelectionAdapterFinish += (o, args) =>
            {
                args.handled = false;
                if (args.cause != AutoCompleteTextBox.Editors.SelectionAdapter.EventCause.SelectValue)
                    return;
                if (IssueTypeInput.Value().TextValue == "Yes")
                {
                    ParentIssueInput.Visibility = System.Windows.Visibility.Visible;
                    ParentIssueInput.Required = true;
                }
                else
                {
                    ParentIssueInput.Visibility = System.Windows.Visibility.Collapsed;
                    ParentIssueInput.Required = false;
                }
            };
        }

        private async void OnSubmitClick(object sender, RoutedEventArgs e)
        {
            string report_directory = null;

            //validation
            bool has_invalid_input = false;
            foreach (var input in InputFieldPanel.Children.OfType<JiraInputBox>())
            {
                // The non-short-circuit |= calls Validate on every box instead of stopping at the
                // first invalid one.
                has_invalid_input |= !input.Validate();
            }
            if (has_invalid_input)
            {
                show_form_error();
                return;
            }
            SubmitValidationNotice.Visibility = Visibility.Collapsed;
            foreach (var input in InputFieldPanel.Children.OfType<JiraInputBox>())
            {
                input.IsEnabled = false;
            }

            string content = null;
            bool succeed = false;
            string failiuremsg = null;
            string progress_msg = "";

            // The worker thread writes progress_msg through this setter, and the polling loop
            // below reads it into the notice.
            Action<string> update_progress_msg = (msg) =>
            {
                progress_msg = msg;
            };
            ProgressIndicator.Visibility = Visibility.Visible;
            SubmitButton.IsEnabled = false;
            // The original brushes are kept so both failure paths can restore the buttons.
            Brush oldbg = SubmitButton.Background;
            SubmitButton.Background = new SolidColorBrush(Colors.LightGray);

            Brush goback_oldbg = GoBackButton.Background;
            GoBackButton.IsEnabled = false;
            GoBackButton.Background = new SolidColorBrush(Colors.LightGray);



            string report_upload_directory = null;
            // Runs the dump callback and the copy off the UI thread. Handled failures set
            // failiuremsg and return, leaving the task completed rather than faulted.
            var upload_full_dump_task = Task.Run(() =>
            {
                report_directory = this.m_on_create_issue_callback.Invoke(update_progress_msg);

                if (report_directory == null)
                {
                    failiuremsg = "Issue could not be created due to full dump failure.";
                    return;
                }

                report_upload_directory = System.IO.Path.Combine(CrashDumper.Config.dump_upload_path, System.IO.Path.GetFileName(System.Security.Principal.WindowsIdentity.GetCurrent().Name) ,System.IO.Path.GetFileName(report_directory));

                try
                {
                    Utils.Utils.copy_directory(report_directory, report_upload_directory, true);
                }
                catch (Exception ex)
                {
                    failiuremsg = "Issue could not be created due to report upload failure by: " + ex.Message + ".";
                    return;
                }
                
            });

            // Polls every 500 ms instead of a single await, so the notice keeps showing the latest
            // progress message.
            while (!upload_full_dump_task.IsCompleted)
            {
                show_notice($"Issue is being prepared.{progress_msg}");
                await Task.Delay(500);
            }
            // An exception thrown outside the inner try, such as from the callback, faults the
            // task, and the message of its first inner exception is reported.
            if (upload_full_dump_task.IsFaulted)
                failiuremsg = "Issue could not be created due to full dump failure by: " + upload_full_dump_task.Exception.InnerException.Message + ".";

            // On failure every control locked above is unlocked, so the user can correct the form
            // and submit again.
            if (failiuremsg != null)
            {
                GoBackButton.IsEnabled = true;
                GoBackButton.Background = goback_oldbg;
                ProgressIndicator.Visibility = Visibility.Collapsed;
                SubmitButton.IsEnabled = true;
                SubmitButton.Background = oldbg;
                foreach (var input in InputFieldPanel.Children.OfType<JiraInputBox>())
                {
                    input.IsEnabled = true;
                }
                show_submit_error(failiuremsg);
                return;
            }

            //request generate
            IssueRequest request = new IssueRequest
            {
                fields = new IssueFields
                {
                    project = new Id
                    {
                        id = this.project?.id?.Trim(),
                    },
                    summary = this.SummaryInput.Value().TextValue?.Trim(),
                    issuetype = new Id
                    {
                        id = this.IssueTypeInput.Value().Id,
                    },
                    description = (this.DescriptionInput.Value().TextValue + $"\n\nReport: file:///{report_upload_directory}")?.Trim(),
                    priority = fallback_to_null_if_empty(this.PriorityInput.Value().Id, new Id
                    {
                        id = this.PriorityInput.Value().Id?.Trim(),
                    }),
                    assignee = fallback_to_null_if_empty(this.AssigneeInput.Value().Id, new Name
                    {
                        name = this.AssigneeInput.Value().Id?.Trim(),
                    }),
                    reporter = fallback_to_null_if_empty(this.ReporterInput.Value().Id, new Name
                    {
                        name = this.ReporterInput.Value().Id?.Trim(),
                    }),
                    qa_tester = fallback_to_null_if_empty(this.QaTesterInput.Value().Id, new Name
                    {
                        name = this.QaTesterInput.Value().Id?.Trim(),
                    }),
                    changeset = (default_plastic_workspace != null) ? default_plastic_workspace : this.PlasticWorkspaceInput.Value().Id,
                    parent = ParentIssueInput.Required ? fallback_to_null_if_empty(this.ParentIssueInput.Value().Id, new Id
                    {
                        id = this.ParentIssueInput.Value().Id.Trim(),
                    }) : null
                }
            };
            // In the request above, blank priority, assignee, reporter and QA tester become null,
            // and parent is sent only while required. The description ends with a file link to the
            // uploaded report, and the changeset uses default_plastic_workspace when it is set.
            string request_body = JsonConvert.SerializeObject(request);

            //API call
            show_notice("Making a create request to Jira...");
            
            // An exception here sets failiuremsg and leaves succeed false, while an HTTP error
            // status leaves failiuremsg null but stores the response body in content.
            var response_task = Task.Run(async () =>
            {
                try
                {
                    using var body = new StringContent(request_body, Encoding.UTF8, "application/json");
                    using var response = await jira_client.PostAsync("issue", body);
                    content = await response.Content.ReadAsStringAsync();
                    succeed = response.IsSuccessStatusCode;
                }
                catch (Exception ex)
                {
                    failiuremsg = "Issue could not be created due to request failure by: " + ex.Message + ".";
                }
            });
            await response_task;
            // Reached only for an HTTP error status, it tries to read the tracker's error body and
            // shows its first errorMessages entry, or a generic message. A body that is not valid
            // JSON is ignored.
            if (!succeed && failiuremsg == null)
            {
                FailureCreateIssue failure_obj = null;
                try
                {
                    failure_obj = JsonConvert.DeserializeObject<FailureCreateIssue>(content);
                }
                catch (JsonException)
                {
                }
                failiuremsg = failure_obj?.errorMessages?.Count > 0 ? failure_obj.errorMessages[0] : "Issue could not be created due to unknown reasons.";
            }
            // These run on both the success and failure paths.
            GoBackButton.IsEnabled = true;
            GoBackButton.Background = goback_oldbg;
            ProgressIndicator.Visibility = Visibility.Collapsed;

            if (!succeed)
            {
                SubmitButton.IsEnabled = true;
                SubmitButton.Background = oldbg;
                foreach (var input in InputFieldPanel.Children.OfType<JiraInputBox>())
                {
                    input.IsEnabled = true;
                }
                show_submit_error(failiuremsg);
                return;
            }

            // From here on the issue exists, so the calling page's dump button is greyed out.
            m_callee_page.DumpFullMemoryButton.IsEnabled = false;
            m_callee_page.DumpFullMemoryButton.Background = new SolidColorBrush(Colors.LightGray);

            // The returned key builds both the browse link and the confirmation title.
            SuccessCreateIssue success_obj = JsonConvert.DeserializeObject<SuccessCreateIssue>(content);
            //success
            FormPanel.Visibility = Visibility.Collapsed;
            string url = "https://jira.example/browse/" + success_obj.key;
            IssueLink.NavigateUri = new Uri(url);
            CreationTitle.Text = "Issue " + success_obj.key + " is successfully created";

            SuccessPanel.Visibility = Visibility.Visible;

            m_callee_page.CreateJiraIssueButton.IsEnabled = false;
            m_callee_page.CreateJiraIssueButton.Background = new SolidColorBrush(Colors.LightGray);
            foreach (var input in InputFieldPanel.Children.OfType<JiraInputBox>())
            {
                input.IsEnabled = true;
            }
        }

        private void OnGoBackClick(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// Returns default(T), which is null for the reference types passed here, when text is null
        /// or only whitespace, and otherwise returns obj. For example, "  " gives null and " 3 "
        /// gives obj. The caller builds obj before the check in either case.
        /// </summary>
        private T fallback_to_null_if_empty<T>(string text, T obj)
        {
            if (text == null || text.Trim().Length == 0)
                return default(T);
            return obj;
        }

        /// <summary>
        /// show_notice, show_form_error and show_submit_error all write to the same notice block
        /// and differ only in colour and text.
        /// </summary>
        private void show_notice(string msg)
        {
            SubmitValidationNotice.Foreground = new SolidColorBrush(Colors.Black);
            SubmitValidationNotice.Text = msg;
            SubmitValidationNotice.Visibility = Visibility.Visible;
        }

        private void show_form_error()
        {
            SubmitValidationNotice.Foreground = new SolidColorBrush(Colors.Red);
            SubmitValidationNotice.Text = $"Please provide valid inputs for highlighted fields.";
            SubmitValidationNotice.Visibility = Visibility.Visible;
        }

        private void show_submit_error(string message)
        {
            SubmitValidationNotice.Foreground = new SolidColorBrush(Colors.Red);
            SubmitValidationNotice.Text = message;
            SubmitValidationNotice.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the link with the shell's default handler, and setting Handled keeps the page's
        /// own frame from navigating to it.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        /// <summary>
        /// Fetches suggestions off the UI thread. With exactly one workspace its Id becomes the
        /// default, and with none the default is "Unknown workspace". In both cases the input is
        /// removed from the panel, so the validation and enable loops over InputFieldPanel skip it.
        /// With several workspaces the user must pick one.
        /// </summary>
        private async void handle_plastic_workspace_input()
        {
            var provider = PlasticWorkspaceInput.Provider;
            List<JiraIconModel> workspaces = null;
            await Task.Run(() =>
            {
                workspaces = provider.Suggestions(null);
            });
            if (workspaces.Count == 1)
            {
                var ws = workspaces[0];
                default_plastic_workspace = ws.Id;
                InputFieldPanel.Children.Remove(PlasticWorkspaceInput);
            }
            else if (workspaces.Count == 0)
            {
                default_plastic_workspace = "Unknown workspace";
                InputFieldPanel.Children.Remove(PlasticWorkspaceInput);
            }
            // Forces a re-layout after the input may have been removed from the panel.
            UpdateLayout();
        }
    }
}
