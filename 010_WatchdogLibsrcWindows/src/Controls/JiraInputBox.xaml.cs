/*
 * A WPF input control for Jira values that wraps an autocomplete box named act and shows an icon
 * beside the current selection. OnApplyTemplate does the wiring: it takes the expander button and
 * editor from act's template and copies the editor settings onto them. It then initializes act's
 * provider with jira_client, Iterative and shared_keys, preselects the provider default and
 * finally runs m_ready_callback. Those three fields must be set before the template is applied.
 * OnSelectionChange keeps the icon and the error mark in step with the chosen item, and Value,
 * Valid and Validate turn the selection or free text into a result and an error flag.
 */
using AutoCompleteTextBox.Editors;
using SharpVectors.Converters;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WatchdogLib.src.Windows.Models;
using WatchdogLib.src.Windows.Providers;

namespace WatchdogLib.src.Windows.Controls
{
    /// <summary>
    /// Interaction logic for JiraInputBox.xaml
    /// </summary>

    public partial class JiraInputBox : UserControl
    {
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(JiraInputBox));

        public static readonly DependencyProperty InfoProperty =
            DependencyProperty.Register("Info", typeof(string), typeof(JiraInputBox));

        public static readonly DependencyProperty RequiredProperty =
            DependencyProperty.Register("Required", typeof(bool), typeof(JiraInputBox));

        /// <summary>
        /// Set by Validate to mirror the result of Valid, and cleared by OnSelectionChange whenever
        /// a new non-null item is chosen.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(JiraInputBox));

        /// <summary>
        /// The default is a model with empty icon and text, which OnSelectionChange would treat as
        /// no icon. The change callback updates the icon and clears HasError.
        /// </summary>
        public static readonly DependencyProperty SelectedIconModelProperty =
        DependencyProperty.Register("SelectedIconModel", typeof(JiraIconModel), typeof(JiraInputBox),
        new FrameworkPropertyMetadata { BindsTwoWayByDefault = false, Inherits = false, DefaultValue = new JiraIconModel { IconValue = "", TextValue = "" },
                                        PropertyChangedCallback = new PropertyChangedCallback(OnSelectionChange) } );

        public static readonly DependencyProperty ProviderProperty =
            DependencyProperty.Register("Provider", typeof(IJiraProvider), typeof(JiraInputBox));

        /// <summary>
        /// NaN means unset; OnApplyTemplate turns it into an auto-sized editor with no width limit.
        /// </summary>
        public static readonly DependencyProperty EditorWidthProperty =
        DependencyProperty.Register("EditorWidth", typeof(double), typeof(JiraInputBox),
        new FrameworkPropertyMetadata { BindsTwoWayByDefault = false, Inherits = false, DefaultValue = double.NaN });

        public static readonly DependencyProperty EditorMinWidthProperty =
            DependencyProperty.Register("EditorMinWidth", typeof(double), typeof(JiraInputBox),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = false, Inherits = false, DefaultValue = double.NaN });

        public static readonly DependencyProperty EditorMaxWidthProperty =
            DependencyProperty.Register("EditorMaxWidth", typeof(double), typeof(JiraInputBox),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = false, Inherits = false, DefaultValue = double.NaN });

        public static readonly DependencyProperty EditorHeightProperty =
            DependencyProperty.Register("EditorHeight", typeof(double), typeof(JiraInputBox),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = false, Inherits = false, DefaultValue = double.NaN });

        public static readonly DependencyProperty EditorMinHeightProperty =
            DependencyProperty.Register("EditorMinHeight", typeof(double), typeof(JiraInputBox),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = false, Inherits = false, DefaultValue = double.NaN });

        public static readonly DependencyProperty EditorMaxHeightProperty =
            DependencyProperty.Register("EditorMaxHeight", typeof(double), typeof(JiraInputBox),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = false, Inherits = false, DefaultValue = double.NaN });

        /// <summary>
        /// Width given to the icon when a selection has one; an empty or missing icon gets width 0
        /// instead.
        /// </summary>
        public static readonly DependencyProperty IconLengthProperty =
            DependencyProperty.Register("IconLength", typeof(double), typeof(JiraInputBox),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = false, Inherits = false, DefaultValue = (double)20.0 });

        /// <summary>
        /// This property and the two after it are copied into the editor only in OnApplyTemplate,
        /// so the shown code applies no later change to them.
        /// </summary>
        public static readonly DependencyProperty EditorWrappingProperty =
            DependencyProperty.Register("EditorWrapping", typeof(TextWrapping), typeof(JiraInputBox),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = false, Inherits = false, DefaultValue = TextWrapping.NoWrap });

        public static readonly DependencyProperty EditorVerticalAlignmentProperty =
            DependencyProperty.Register("EditorVerticalAlignment", typeof(VerticalAlignment), typeof(JiraInputBox),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = false, Inherits = false, DefaultValue = VerticalAlignment.Center });

        public static readonly DependencyProperty EditorAcceptsReturnProperty =
        DependencyProperty.Register("EditorAcceptsReturn", typeof(bool), typeof(JiraInputBox) );

        /// <summary>
        /// Only passed on to the provider's Initialize call.
        /// </summary>
        public static readonly DependencyProperty IterativeProperty =
        DependencyProperty.Register("Iterative", typeof(bool), typeof(JiraInputBox));

        /// <summary>
        /// Copied to the editor's IsReadOnly once, in OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.Register("ReadOnly", typeof(bool), typeof(JiraInputBox));

        /// <summary>
        /// Handed to the provider in OnApplyTemplate, so it has to be assigned before the template
        /// is applied.
        /// </summary>
        public HttpClient jira_client;

        public JiraSharedKeys shared_keys;

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public bool Iterative
        {
            get { return (bool)GetValue(IterativeProperty); }
            set { SetValue(IterativeProperty, value); }
        }

        public bool EditorAcceptsReturn
        {
            get { return (bool)GetValue(EditorAcceptsReturnProperty); }
            set { SetValue(EditorAcceptsReturnProperty, value); }
        }

        public VerticalAlignment EditorVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(EditorVerticalAlignmentProperty); }
            set { SetValue(EditorVerticalAlignmentProperty, value); }
        }

        public TextWrapping EditorWrapping
        {
            get { return (TextWrapping)GetValue(EditorWrappingProperty); }
            set { SetValue(EditorWrappingProperty, value); }
        }

        public double IconLength
        {
            get { return (double)GetValue(IconLengthProperty); }
            set { SetValue(IconLengthProperty, value); }
        }

        public double EditorWidth
        {
            get { return (double)GetValue(EditorWidthProperty); }
            set { SetValue(EditorWidthProperty, value); }
        }

        public double EditorMinWidth
        {
            get { return (double)GetValue(EditorMinWidthProperty); }
            set { SetValue(EditorMinWidthProperty, value); }
        }

        public double EditorMaxWidth
        {
            get { return (double)GetValue(EditorMaxWidthProperty); }
            set { SetValue(EditorMaxWidthProperty, value); }
        }

        public double EditorHeight
        {
            get { return (double)GetValue(EditorHeightProperty); }
            set { SetValue(EditorHeightProperty, value); }
        }

        public double EditorMinHeight
        {
            get { return (double)GetValue(EditorMinHeightProperty); }
            set { SetValue(EditorMinHeightProperty, value); }
        }

        public double EditorMaxHeight
        {
            get { return (double)GetValue(EditorMaxHeightProperty); }
            set { SetValue(EditorMaxHeightProperty, value); }
        }

        public string Info
        {
            get { return (string)GetValue(InfoProperty); }
            set { SetValue(InfoProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public bool Required
        {
            get { return (bool)GetValue(RequiredProperty); }
            set { SetValue(RequiredProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        public JiraIconModel SelectedIconModel
        {
            get { return (JiraIconModel)GetValue(SelectedIconModelProperty); }
            set { SetValue(SelectedIconModelProperty, value); }
        }

        public IJiraProvider Provider
        {
            get { return (IJiraProvider)GetValue(ProviderProperty); }
            set { SetValue(ProviderProperty, value); }
        }

        /// <summary>
        /// Both parts stay null until OnApplyTemplate has run; the mouse-down handler, Value and
        /// Valid all rely on m_editor having been found by then.
        /// </summary>
        public Button m_expander = null;

        public TextBox m_editor = null;

        /// <summary>
        /// Invoked at the end of OnApplyTemplate, after the provider has been initialized and any
        /// default item selected.
        /// </summary>
        public Action m_ready_callback = null;

        public JiraInputBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every change of SelectedIconModel. A null new value leaves the icon and the
        /// error flag untouched.
        /// </summary>
        public static void OnSelectionChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            JiraInputBox jira_box = (JiraInputBox)d;

            if (e.NewValue != null)
            {
                JiraIconModel selection = (JiraIconModel)e.NewValue;

                switch (selection.IconValue)
                {
                    // A selection without an icon collapses the icon to width 0, so the editor
                    // keeps the space; hiding it alone would keep its width.
                    case "":
                    case null:

                        jira_box.SelectedIcon.Visibility = Visibility.Hidden;
                        jira_box.SelectedIcon.Width = 0;

                        break;

                    default:

                        // Builds the icon source from IconValue and sizes the icon to IconLength,
                        // 20 by default.
                        jira_box.SelectedIcon.Source = new(selection.IconValue);
                        jira_box.SelectedIcon.Width = jira_box.IconLength;
                        jira_box.SelectedIcon.Visibility = Visibility.Visible;

                        break;
                }

                // Choosing any value counts as a correction, so an error mark set by an earlier
                // Validate is cleared.
                if (jira_box.HasError)
                {
                    jira_box.HasError = false;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The inner template is applied first so that FindName can locate the named parts
            // inside act.
            act.ApplyTemplate();

            m_expander = act.Template.FindName("PART_Expander", act) as Button;
            // These handlers are crossed on purpose: entering the expander shows the arrow,
            // leaving it shows the I-beam again. The control itself shows the I-beam while the
            // mouse is inside it.
            m_expander.MouseEnter += JiraInputBox_MouseLeave;
            m_expander.MouseLeave += JiraInputBox_MouseEnter;

            m_editor = act.Template.FindName("PART_Editor", act) as TextBox;
            m_editor.TextWrapping = EditorWrapping;
            m_editor.VerticalAlignment = EditorVerticalAlignment;
            m_editor.AcceptsReturn = EditorAcceptsReturn;
            // NaN minus any width stays NaN, so the default EditorWidth leaves the editor
            // auto-sized, with no bound on its width (MaxWidth takes no NaN); with EditorWidth 300
            // and a 20-wide expander the editor gets 280.
            m_editor.Width = EditorWidth - m_expander.ActualWidth;
            m_editor.MaxWidth = double.IsNaN(EditorWidth) ? double.PositiveInfinity : EditorWidth;
            m_editor.IsReadOnly = ReadOnly;

            this.MouseDown += JiraInputBox_MouseDown;
            this.MouseEnter += JiraInputBox_MouseEnter;
            this.MouseLeave += JiraInputBox_MouseLeave;

            if (Required)
            {
                // Required fields are marked by a trailing asterisk on the description text.
                DescriptionBlock.Text += '*';
            }

            // The provider is read from act, not from this control's Provider property. Without
            // one, the expander and the icon are hidden and no suggestions are offered.
            IJiraProvider provider = (IJiraProvider)act.Provider;

            if (provider is null)
            {
                m_expander.Visibility = Visibility.Hidden;
                SelectedIcon.Width = 0;
            }
            else
            {
                provider.Initialize( jira_client, Iterative, shared_keys );

                m_expander.Click += (object sender, RoutedEventArgs e) =>
                {
                    // For an empty editor, a single space is set and TextChanged is raised by
                    // hand. When the text is already " ", the assignment changes nothing and would
                    // raise no event of its own, so the autocomplete box is made to react anyway.
                    if (act.Editor.Text.Length == 0 || act.Editor.Text == " ")
                    {
                        act.Editor.Text = " ";

                        act.Editor.RaiseEvent(new TextChangedEventArgs(TextBoxBase.TextChangedEvent, UndoAction.None));

                        return;
                    }

                    // First the suggestions filtered by the current text are loaded.
                    act.ItemsSelector.ItemsSource = provider.Suggestions(act.Editor.Text);

                    JiraIconModel first_item = null;

                    System.Collections.IEnumerator enumerator = act.ItemsSelector.ItemsSource.GetEnumerator();

                    if (enumerator.MoveNext()) {
                        first_item = enumerator.Current as JiraIconModel;
                    }

                    // If the first filtered suggestion matches the text exactly, the value is
                    // taken to be already chosen, and the full unfiltered list is shown instead.
                    // For example, with the text "Bug" and the first hit "Bug", the drop-down
                    // lists every choice rather than just that one.
                    if (first_item is not null && first_item.TextValue == act.Editor.Text)
                    {
                        act.ItemsSelector.ItemsSource = provider.Suggestions();
                    }

                    act.IsDropDownOpen = true;

                    return;
                };
                // The provider's default, if any, becomes act's selected item; with no default,
                // the icon is collapsed to width 0.
                JiraIconModel selection = (JiraIconModel)provider.Default();
                if (selection != null)
                {
                    act.SelectedItem = selection;
                }
                else {
                    SelectedIcon.Width = 0;
                }
            }

            if (m_ready_callback is not null) {
                m_ready_callback();
            }
            // Forces a layout pass so the editor width and icon changes take effect right away.
            this.UpdateLayout();
        }

        private void JiraInputBox_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void JiraInputBox_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.IBeam;
        }

        /// <summary>
        /// Clicking anywhere on the control moves keyboard focus to the editor.
        /// </summary>
        private void JiraInputBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_editor.Focus();
        }

        /// <summary>
        /// Returns the selected item. When nothing is selected but the editor has non-blank text,
        /// it returns a new model holding that text untrimmed, with no icon. It returns null when
        /// there is neither.
        /// </summary>
        public JiraIconModel Value() {
            JiraIconModel ret = (JiraIconModel)act.SelectedItem;

            if (ret is null && m_editor.Text.Trim().Length > 0)
            {
                ret = new JiraIconModel { TextValue = m_editor.Text  };
            }

            return ret;
        }

        /// <summary>
        /// Rules, traced case by case: with a provider, non-blank text must pass the provider's
        /// Validate. Without a provider, a required field needs non-blank text. A field that is not
        /// required is valid without a provider, or with a provider when it is blank. A non-blank,
        /// not-required field whose text fails the provider check is invalid, as is a required
        /// field with a provider and no text.
        /// </summary>
        public bool Valid()
        {
            JiraIconModel selection = Value();

            bool has_text = selection is not null && selection.TextValue.Trim().Length > 0;

            if (act.Provider is not null &&
                has_text &&
                (act.Provider as IJiraProvider).Validate(selection))
            {
                return true;
            }

            if (!Required && (act.Provider is null || !has_text))
            {
                return true;
            }

            // Reached only by required fields; true only when there is no provider and the text is
            // non-blank.
            return Required && act.Provider is null && has_text;
        }

        /// <summary>
        /// Stores the negated result of Valid in HasError, so bound error styling follows each
        /// call, and returns that result.
        /// </summary>
        public bool Validate()
        {
            if (!Valid())
            {
                HasError = true;

                return false;
            }

            HasError = false;

            return true;
        }
    };
} 
