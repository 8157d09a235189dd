/*
 * Filters a TextBox after each edit: the handler subscribes to TextChanged and, by mode, keeps
 * only the inserted characters that pass a predicate, or turns full-width commas into ASCII
 * commas. It rebuilds the text from e.Changes, writes it back only when it differs, and moves the
 * caret to just after the last rewritten insertion.
 */
using System;
using System.Text;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    internal class TextBoxFilterHandler
    {
        /// <summary>
        /// The mode is fixed here; the subscription lasts until Detach, called when the box's
        /// Filter changes again.
        /// </summary>
        public TextBoxFilterHandler(TextBox textBox, FilterMode mode)
        {
            this._textBox = textBox;
            this._mode = mode;
            this._textBox.TextChanged += new TextChangedEventHandler(this._textBox_TextChanged);
        }
        public void Detach()
        {
            this._textBox.TextChanged -= new TextChangedEventHandler(this._textBox_TextChanged);
        }
        private void _textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            switch (this._mode)
            {
                case FilterMode.Number:
                    TextBoxFilterHandler.OnTextBoxTextChanged((TextBox)sender, e, (char c) => char.IsNumber(c));
                    return;
                case FilterMode.NoWhiteSpace:
                    TextBoxFilterHandler.OnTextBoxTextChanged((TextBox)sender, e, (char c) => !char.IsWhiteSpace(c));
                    return;
                case FilterMode.NoNumber:
                    TextBoxFilterHandler.OnTextBoxTextChanged((TextBox)sender, e, (char c) => !char.IsNumber(c));
                    return;
                case FilterMode.NoNumberAndNoWhiteSpace:
                    TextBoxFilterHandler.OnTextBoxTextChanged((TextBox)sender, e, (char c) => !char.IsNumber(c) && !char.IsWhiteSpace(c));
                    return;
                case FilterMode.NomalizedComma:
                    TextBoxFilterHandler.OnNomalizedComma((TextBox)sender, e);
                    return;
                default:
                    return;
            }
        }
        /// <summary>
        /// Only text inserted by this edit is checked; characters already in the box are kept. E.g.
        /// pasting "1 2" at offset 3 in NoWhiteSpace gives chunk "1 2" and buffer "12"; the lengths
        /// differ, so the text is spliced and the caret goes to 3+2=5.
        /// </summary>
        private static void OnTextBoxTextChanged(TextBox textBox, TextChangedEventArgs e, Func<char, bool> predicate)
        {
            if (predicate == null)
            {
                return;
            }
            var changes = e.Changes;
            StringBuilder buffer = new StringBuilder();
            string newText = textBox.Text;
            int newPos = 0;
            foreach (var change in changes)
            {
                string chunk = newText.Substring(change.Offset, change.AddedLength);
                foreach (char c in chunk)
                {
                    if (predicate(c))
                        buffer.Append(c);
                }
                // A chunk whose characters all pass leaves newText and newPos as they are, so the
                // caret moves only for changes that lost characters.
                if (chunk.Length != buffer.Length)
                {
                    newText = newText.Substring(0, change.Offset)
                                        + buffer.ToString()
                                        + newText.Substring(change.Offset + change.AddedLength);
                    newPos = change.Offset + buffer.Length;
                }
                buffer.Clear();
            }
            // Assigning Text raises TextChanged again, with the whole text as one insertion;
            // filtering a second time changes nothing, so the next pass finds equal text and stops
            // here.
            if (textBox.Text != newText)
            {
                textBox.Text = newText;
                textBox.CaretIndex = newPos;
            }
        }
        /// <summary>
        /// Unlike the predicate filter, this splices every change, so newPos always ends after the
        /// last change's insertion.
        /// </summary>
        private static void OnNomalizedComma(TextBox textBox, TextChangedEventArgs e)
        {
            var changes = e.Changes;
            StringBuilder buffer = new StringBuilder();
            string newText = textBox.Text;
            int newPos = 0;
            foreach (var change in changes)
            {
                string chunk = newText.Substring(change.Offset, change.AddedLength);
                foreach (char c in chunk)
                {
                    // One character becomes one character, so the length of the text and the caret
                    // offset stay the same; e.g. "a，b" becomes "a,b" with the caret at the end of
                    // the insertion.
                    if (c == '，')
                        buffer.Append(',');
                    else
                        buffer.Append(c);
                }
                newText = newText.Substring(0, change.Offset)
                                    + buffer.ToString()
                                    + newText.Substring(change.Offset + change.AddedLength);
                newPos = change.Offset + buffer.Length;
                buffer.Clear();
            }
            if (textBox.Text != newText)
            {
                textBox.Text = newText;
                textBox.CaretIndex = newPos;
            }
        }
        private TextBox _textBox;
        /// <summary>
        /// Read on every TextChanged to pick the filter.
        /// </summary>
        private FilterMode _mode;
    }
}
