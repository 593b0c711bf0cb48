using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace ObdaFen.Common.Controls
{
    /// <summary>
    /// A text box that completes the typed text with the first of its AutoCompleteItems that starts with it.
    /// </summary>
    public class AutoCompleteTextBox : TextBox
    {
        private bool mCompleting;

        public ObservableCollection<string> AutoCompleteItems { get; } = new ObservableCollection<string>();

        public void Add(IEnumerable<string> items)
        {
            if (items == null)
                return;

            foreach (var item in items.Where(i => !string.IsNullOrEmpty(i) && !AutoCompleteItems.Contains(i)))
                AutoCompleteItems.Add(item);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Only text that grew is completed, so deleting characters is not undone.
            if (mCompleting || string.IsNullOrEmpty(Text) || !e.Changes.Any(c => c.AddedLength > 0))
                return;

            var typed = Text;
            var match = AutoCompleteItems.FirstOrDefault(i => i.Length > typed.Length && i.StartsWith(typed, System.StringComparison.OrdinalIgnoreCase));
            if (match == null)
                return;

            mCompleting = true;
            Text = typed + match.Substring(typed.Length);
            Select(typed.Length, match.Length - typed.Length);
            mCompleting = false;
        }
    }
}
