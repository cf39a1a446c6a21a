// Stand-in for the WPF Toolkit's AutoCompleteBox (System.Windows.Controls.Input.Toolkit; the package
// is not served here): an editable ComboBox whose list is narrowed by ItemFilter as the user types.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    /// <summary>
    /// Imitates the toolkit box with an editable ComboBox that, on each text change, filters its
    /// own items by ItemFilter or by a case-insensitive prefix or substring match.
    /// </summary>
    public delegate bool AutoCompleteFilterPredicate<T>(string search, T item);

    public enum AutoCompleteFilterMode
    {
        None,
        StartsWith,
        Contains,
        Custom
    }

    public class AutoCompleteBox : ComboBox
    {
        public static readonly DependencyProperty ItemFilterProperty = DependencyProperty.Register(nameof(ItemFilter), typeof(AutoCompleteFilterPredicate<object>), typeof(AutoCompleteBox));
        public static readonly DependencyProperty FilterModeProperty = DependencyProperty.Register(nameof(FilterMode), typeof(AutoCompleteFilterMode), typeof(AutoCompleteBox), new PropertyMetadata(AutoCompleteFilterMode.StartsWith));
        public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register(nameof(ValueMemberPath), typeof(string), typeof(AutoCompleteBox),
            new PropertyMetadata(null, (d, e) => TextSearch.SetTextPath(d, (string)e.NewValue)));

        public AutoCompleteFilterPredicate<object> ItemFilter { get { return (AutoCompleteFilterPredicate<object>)GetValue(ItemFilterProperty); } set { SetValue(ItemFilterProperty, value); } }
        public AutoCompleteFilterMode FilterMode { get { return (AutoCompleteFilterMode)GetValue(FilterModeProperty); } set { SetValue(FilterModeProperty, value); } }
        public string ValueMemberPath { get { return (string)GetValue(ValueMemberPathProperty); } set { SetValue(ValueMemberPathProperty, value); } }

        public AutoCompleteBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
            StaysOpenOnEdit = true;
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = Text;
            var filter = ItemFilter;
            // ItemFilter is applied here in every mode but None, while the toolkit uses it only in
            // Custom mode.
            if (string.IsNullOrEmpty(text) || FilterMode == AutoCompleteFilterMode.None)
                Items.Filter = null;
            else if (filter != null)
                Items.Filter = item => filter(text, item);
            else
                Items.Filter = item => Matches(text, TextOf(item));
            if (IsKeyboardFocusWithin && !string.IsNullOrEmpty(text))
                IsDropDownOpen = !Items.IsEmpty;
        }

        private bool Matches(string text, string value)
        {
            if (value == null)
                return false;
            return FilterMode == AutoCompleteFilterMode.StartsWith
                ? value.StartsWith(text, StringComparison.CurrentCultureIgnoreCase)
                : value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private string TextOf(object item)
        {
            var path = ValueMemberPath ?? DisplayMemberPath;
            if (string.IsNullOrEmpty(path) || item == null)
                return item?.ToString();
            return item.GetType().GetProperty(path)?.GetValue(item)?.ToString();
        }
    }
}
