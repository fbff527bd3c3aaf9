// Stand-in for AutoCompleteTextBox's control: a text box that asks its provider for suggestions as the text changes.
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace AutoCompleteTextBox.Editors
{
    /// <summary>
    /// Template parts: PART_Editor (TextBox), PART_Expander (Button, wired by the host), PART_Selector
    /// (the list in the drop-down).
    /// </summary>
    [TemplatePart(Name = "PART_Editor", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Expander", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Selector", Type = typeof(Selector))]
    public class AutoCompleteTextBox : Control
    {
        public static readonly DependencyProperty ProviderProperty =
            DependencyProperty.Register("Provider", typeof(ISuggestionProvider), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(AutoCompleteTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((AutoCompleteTextBox)d).show_selected_item()));

        public static readonly DependencyProperty DisplayMemberProperty =
            DependencyProperty.Register("DisplayMember", typeof(string), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(object), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(AutoCompleteTextBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private SelectionAdapter m_adapter;
        private bool m_setting_text;

        static AutoCompleteTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompleteTextBox), new FrameworkPropertyMetadata(typeof(AutoCompleteTextBox)));
        }

        /// <summary>
        /// Raised when a choice in the list ends, after a picked item became SelectedItem and before
        /// the list closes.
        /// </summary>
        public event EventHandler<SelectionAdapter.PreSelectionAdapterFinishArgs> PreSelectionAdapterFinish;

        public ISuggestionProvider Provider
        {
            get { return (ISuggestionProvider)GetValue(ProviderProperty); }
            set { SetValue(ProviderProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// The item property shown as the editor's text; without it the item's ToString().
        /// </summary>
        public string DisplayMember
        {
            get { return (string)GetValue(DisplayMemberProperty); }
            set { SetValue(DisplayMemberProperty, value); }
        }

        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public TextBox Editor { get; private set; }

        public Selector ItemsSelector { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Editor = (TextBox)GetTemplateChild("PART_Editor");
            ItemsSelector = (Selector)GetTemplateChild("PART_Selector");
            m_adapter = new SelectionAdapter(ItemsSelector);
            m_adapter.SelectionAdapterFinish += finish;

            Editor.TextChanged += on_text_changed;
            Editor.PreviewKeyDown += (sender, e) =>
            {
                if (IsDropDownOpen)
                    m_adapter.HandleKey(e);
            };
            show_selected_item();
        }

        private string display_text(object item)
        {
            var member = DisplayMember == null ? null : item.GetType().GetProperty(DisplayMember);
            return (member != null ? member.GetValue(item) : item)?.ToString() ?? "";
        }

        /// <summary>
        /// A chosen item's text replaces the editor's without asking for suggestions. A cleared
        /// choice leaves the typed text alone.
        /// </summary>
        private void show_selected_item()
        {
            if (Editor == null || SelectedItem == null)
                return;

            m_setting_text = true;
            Editor.Text = display_text(SelectedItem);
            Editor.CaretIndex = Editor.Text.Length;
            m_setting_text = false;
        }

        /// <summary>
        /// This stub asks the provider on every text change with no wait, unlike the library's
        /// control, which waits for its Delay to pass after the last keystroke before it fetches
        /// suggestions.
        /// </summary>
        private async void on_text_changed(object sender, TextChangedEventArgs e)
        {
            if (m_setting_text)
                return;

            // Typing over a chosen item drops the choice; the text is then free text.
            if (SelectedItem != null && Editor.Text != display_text(SelectedItem))
                SelectedItem = null;

            var provider = Provider;
            if (provider == null)
                return;

            string filter = Editor.Text;
            IEnumerable suggestions = await Task.Run(() => provider.GetSuggestions(filter));
            // Suggestions for a text that has changed since are dropped.
            if (filter != Editor.Text)
                return;

            ItemsSelector.ItemsSource = suggestions;
            IsDropDownOpen = suggestions != null && suggestions.Cast<object>().Any();
        }

        private void finish(SelectionAdapter.EventCause cause)
        {
            if (cause == SelectionAdapter.EventCause.SelectValue && ItemsSelector.SelectedItem != null)
                SelectedItem = ItemsSelector.SelectedItem;

            var args = new SelectionAdapter.PreSelectionAdapterFinishArgs { cause = cause };
            PreSelectionAdapterFinish?.Invoke(this, args);
            if (args.handled)
                return;

            IsDropDownOpen = false;
            Editor.Focus();
        }
    }
}
