/*
 * Edits a keyword list typed into a text box, one keyword per line or separated by half-width or
 * full-width commas, and reports the parsed list through Words. The constructor shapes the layout,
 * and the region button can merge region names chosen in a RegionSelector dialog into the text. OK
 * parses the text into _words, then runs the check callback on CustomTaskScheduler.Current with
 * the loading mask shown, and handles the outcome back on the UI context: a non-empty message
 * keeps the dialog open, an empty one closes it with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LandaNix.Seo
{
    /// <summary>
    /// KeywordsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class KeywordsEdit : Grid
    {
        /// <summary>
        /// Returns the list last parsed by OK or by a region merge; it stays null until one of
        /// those runs.
        /// </summary>
        public List<string> Words
        {
            get
            {
                return _words;
            }
        }

        /// <summary>
        /// Kept between region dialogs so each RegionSelector opens with the previous selection.
        /// </summary>
        private List<RegionSelectedInfo> _selectedRegions;
        private List<string> _words;
        /// <summary>
        /// Receives the parsed words and returns an error message, or null or empty to accept them.
        /// </summary>
        private Func<List<string>, string> _checkCallback;
        public KeywordsEdit(Boolean showSelectRegion, Boolean isEdit, Func<List<string>, string> checkCallback) : this(showSelectRegion, isEdit, "", checkCallback)
        {
        }

        public KeywordsEdit(Boolean showSelectRegion, Boolean isEdit, string hint, Func<List<string>, string> checkCallback)
        {
            InitializeComponent();
            _checkCallback = checkCallback;
            BtnSelectRegion.Visibility = showSelectRegion ? Visibility.Visible : Visibility.Collapsed;
            TxtContent.Watermark = hint;
            // Edit mode collapses the region button even when showSelectRegion is true, and
            // shrinks the box to one line that ignores Enter.
            if (isEdit)
            {
                Height = 100;
                TxtHint.Visibility = Visibility.Collapsed;
                TxtWarning.Visibility = Visibility.Collapsed;
                BtnSelectRegion.Visibility = Visibility.Collapsed;
                TxtContent.Height = 27;
                TxtContent.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                TxtContent.AcceptsReturn = false;
            }
            Loaded += (sender, e) =>
            {
                TxtContent.Focus();
                // Puts the selection start at the end of any preset text so typing continues after
                // it.
                if (!String.IsNullOrEmpty(TxtContent.Text))
                {
                    TxtContent.Select(TxtContent.Text.Length, 1);
                }
            };
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ThirdLevelMenuButtonDialog.Close(this, false);
        }

        private void BtnSelectRegion_Click(object sender, RoutedEventArgs e)
        {
            RegionSelector content = new RegionSelector(_selectedRegions);
            Boolean? result = ThirdLevelMenuButtonDialog.ShowDialog("", content, new Thickness(20, 20, 20, 10), true,
                SizeToContent.Manual, 1050, 650);
            // Only an accepted dialog changes anything; on cancel both the stored selection and
            // the text stay as they were.
            if (result == true)
            {
                _selectedRegions = content.SelectedList;
                List<string> selectedRegions = content.SelectedRegions;
                // An empty region choice leaves the text untouched, even though _selectedRegions
                // was already replaced.
                if (selectedRegions.Count > 0)
                {
                    string text = TxtContent.Text ?? "";
                    // The existing entries keep their order and the regions are appended, with
                    // case-insensitive duplicates dropped so the first spelling wins; for example,
                    // "a，B" plus regions ["b","d"] gives ["a","B","d"].
                    _words = text.Split(new[] { Environment.NewLine, "\r", "\n", "，", "," }, StringSplitOptions.RemoveEmptyEntries).Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()).Concat(selectedRegions).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    // The text is rewritten one keyword per line, so the commas the user typed
                    // become line breaks.
                    TxtContent.Text = String.Join(Environment.NewLine, _words);
                    if (!String.IsNullOrEmpty(TxtContent.Text))
                    {
                        TxtContent.Select(TxtContent.Text.Length, 1);
                    }
                }
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            string text = TxtContent.Text ?? "";
            // Same parsing as the region merge, without regions: the pieces are trimmed, blank
            // pieces are dropped and case-insensitive duplicates are removed.
            _words = text.Split(new[] { Environment.NewLine, "\r", "\n", "，", "," }, StringSplitOptions.RemoveEmptyEntries).Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

            ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, true);
            // A null callback yields an empty message, so the dialog closes without any check.
            Task.Factory.StartNew(() => _checkCallback == null ? "" : _checkCallback(_words), CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current).ContinueWith(t =>
              {
                  // The mask is hidden before t.Result is read, so if the callback threw, the
                  // rethrown exception does not leave the mask showing.
                  ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, false);
                  string msg = t.Result;

                  // A non-empty message is shown and the dialog stays open for correction; only an
                  // empty message closes it with true.
                  if (!String.IsNullOrEmpty(msg))
                  {
                      ThirdLevelMenuButtonDialog.ShowMessage(this, msg, false);
                  }
                  else
                  {
                      if (!String.IsNullOrEmpty(TxtContent.Text))
                      {
                          TxtContent.Select(TxtContent.Text.Length, 1);
                      }
                      ThirdLevelMenuButtonDialog.Close(this, true);
                  }
              }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
