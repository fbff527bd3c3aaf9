// Stand-in for AutoCompleteTextBox's SelectionAdapter: keyboard and mouse choice in the suggestion list.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AutoCompleteTextBox.Editors
{
    public class SelectionAdapter
    {
        public enum EventCause
        {
            SelectValue,
            Cancel,
        }

        public class PreSelectionAdapterFinishArgs
        {
            public EventCause cause;
            /// <summary>
            /// Set by a handler to keep the list open and the focus where it is.
            /// </summary>
            public bool handled;
        }

        public Selector SelectorControl { get; }

        public event Action<EventCause> SelectionAdapterFinish;

        public SelectionAdapter(Selector selector)
        {
            SelectorControl = selector;
            // A click on an item takes it; clicks on the list's scroll bar do not.
            selector.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                if (ItemsControl.ContainerFromElement(selector, e.OriginalSource as DependencyObject) != null)
                    SelectionAdapterFinish?.Invoke(EventCause.SelectValue);
            };
        }

        /// <summary>
        /// Keys typed in the editor while the list is open: Up and Down move through the list, Enter
        /// takes the current item, Escape closes the list. A key used here is marked handled.
        /// </summary>
        public void HandleKey(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                    SelectorControl.SelectedIndex = Math.Min(SelectorControl.SelectedIndex + 1, SelectorControl.Items.Count - 1);
                    break;
                case Key.Up:
                    SelectorControl.SelectedIndex = Math.Max(SelectorControl.SelectedIndex - 1, 0);
                    break;
                case Key.Enter when SelectorControl.SelectedItem != null:
                    SelectionAdapterFinish?.Invoke(EventCause.SelectValue);
                    break;
                case Key.Escape:
                    SelectionAdapterFinish?.Invoke(EventCause.Cancel);
                    break;
                default:
                    return;
            }
            (SelectorControl as ListBox)?.ScrollIntoView(SelectorControl.SelectedItem);
            e.Handled = true;
        }
    }
}
