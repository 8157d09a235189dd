/*
 * Builds combined titles from three user-entered lists (prefixes, keywords and suffixes) and shows
 * them one per line with a count. The constructor gathers the combination checkboxes from two
 * panels and the separator radio buttons from a third. BtnStart_Click reads the three lists
 * through BusinessHelper.GetKeywordList and appends, for every ticked ordering, all joins of the
 * chosen parts with the chosen separator. It then removes case-insensitive duplicates and hands
 * the list to SyncResult, which fills the result box and the counter. The select-all box and the
 * individual boxes keep each other in step, and copy, export and clear all work on the result box.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xceed.Wpf.Toolkit;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;

#endregion

namespace LandaNix.Keywords
{
    public partial class TitleGenerator
    {
        public TitleGenerator()
        {
            InitializeComponent();

            Loaded += delegate
            {
                TxtPrefix.Focus();
            };

            // Runs after InitializeComponent because the panels' children exist only once the XAML
            // is loaded; only CheckBox children are collected, so other controls in the panels are
            // ignored.
            this._selectorList =
                SelectWrapper1.Children.OfType<CheckBox>()
                    .Concat(SelectWrapper2.Children.OfType<CheckBox>())
                    .ToList();
            this._separatorList =
                this.SeparatorWrapper.Children.OfType<RadioButton>()
                    .ToList();

            // Click is raised by user clicks but not by setting IsChecked in code, so
            // CheckBoxSelectAll_Click can set every box without re-entering this handler.
            foreach (CheckBox checkBox in this._selectorList)
            {
                checkBox.Click += this.Selector_Click;
            }
        }

        #region 事件/回调

        #region CheckBox

        /// <summary>
        /// The select-all box is ticked only when no box is unticked; IsChecked is bool?, so an
        /// indeterminate (null) box counts as unticked, and an empty list leaves select-all ticked.
        /// </summary>
        private void Selector_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = true;
            if (this._selectorList.Any(p => p.IsChecked != true))
            {
                isChecked = false;
            }
            this.CheckBoxSelectAll.IsChecked = isChecked;
        }

        #endregion

        public void Closing(System.ComponentModel.CancelEventArgs e)
        {
        }

        #region Button

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            // If no radio button is checked the separator stays empty and the parts run together,
            // e.g. "red" and "shoe" give "redshoe".
            var separator = "";

            var keywordList = BusinessHelper.GetKeywordList(this.TxtKeyword.Text);
            var prefixList = BusinessHelper.GetKeywordList(this.TxtPrefix.Text);
            var suffixList = BusinessHelper.GetKeywordList(this.TxtSuffix.Text);

            // Reads the first four radio buttons in the panel's child order and needs at least
            // four of them; the first checked one wins.
            if (this._separatorList[0].IsChecked == true)
            {
                separator = "-";
            }
            else if (this._separatorList[1].IsChecked == true)
            {
                separator = "_";
            }
            else if (this._separatorList[2].IsChecked == true)
            {
                separator = "|";
            }
            else if (this._separatorList[3].IsChecked == true)
            {
                separator = " ";
            }

            // In the checkbox names A stands for prefix, B for keyword and C for suffix, matching
            // the order in which each block joins the parts. A two-part block adds the product of
            // the two list sizes, e.g. 2 prefixes and 3 keywords give 6 entries, and an empty list
            // makes its blocks add nothing.
            List<string> resultKeywordList = new List<string>();


            if (CheckBoxAB.IsChecked == true)
            {
                foreach (var prefix in prefixList)
                {
                    foreach (var keyword in keywordList)
                    {
                        resultKeywordList.Add(prefix + separator + keyword);
                    }
                }
            }

            if (CheckBoxBA.IsChecked == true)
            {
                foreach (var keyword in keywordList)
                {
                    foreach (var prefix in prefixList)
                    {
                        resultKeywordList.Add(keyword + separator + prefix);
                    }
                }
            }

            if (CheckBoxBC.IsChecked == true)
            {
                foreach (var keyword in keywordList)
                {
                    foreach (var suffix in suffixList)
                    {
                        resultKeywordList.Add(keyword + separator + suffix);
                    }
                }
            }

            if (CheckBoxCB.IsChecked == true)
            {
                foreach (var suffix in suffixList)
                {
                    foreach (var keyword in keywordList)
                    {
                        resultKeywordList.Add(suffix + separator + keyword);
                    }
                }
            }

            if (CheckBoxAC.IsChecked == true)
            {
                foreach (var prefix in prefixList)
                {
                    foreach (var suffix in suffixList)
                    {
                        resultKeywordList.Add(prefix + separator + suffix);
                    }
                }
            }

            if (CheckBoxCA.IsChecked == true)
            {
                foreach (var suffix in suffixList)
                {
                    foreach (var prefix in prefixList)
                    {
                        resultKeywordList.Add(suffix + separator + prefix);
                    }
                }
            }

            // Three-part blocks put the separator between each pair of parts and add the product
            // of all three list sizes, e.g. 2×3×2 = 12 entries.
            if (CheckBoxABC.IsChecked == true)
            {
                foreach (var prefix in prefixList)
                {
                    foreach (var keyword in keywordList)
                    {
                        foreach (var suffix in suffixList)
                        {
                            resultKeywordList.Add(prefix + separator + keyword + separator + suffix);
                        }
                    }
                }
            }

            if (CheckBoxACB.IsChecked == true)
            {
                foreach (var prefix in prefixList)
                {
                    foreach (var suffix in suffixList)
                    {
                        foreach (var keyword in keywordList)
                        {
                            resultKeywordList.Add(prefix + separator + suffix + separator + keyword);
                        }
                    }
                }
            }

            if (CheckBoxBAC.IsChecked == true)
            {
                foreach (var keyword in keywordList)
                {
                    foreach (var prefix in prefixList)
                    {
                        foreach (var suffix in suffixList)
                        {
                            resultKeywordList.Add(keyword + separator + prefix + separator + suffix);
                        }
                    }
                }
            }

            if (CheckBoxBCA.IsChecked == true)
            {
                foreach (var keyword in keywordList)
                {
                    foreach (var suffix in suffixList)
                    {
                        foreach (var prefix in prefixList)
                        {
                            resultKeywordList.Add(keyword + separator + suffix + separator + prefix);
                        }
                    }
                }
            }

            if (CheckBoxCAB.IsChecked == true)
            {
                foreach (var suffix in suffixList)
                {
                    foreach (var prefix in prefixList)
                    {
                        foreach (var keyword in keywordList)
                        {
                            resultKeywordList.Add(suffix + separator + prefix + separator + keyword);
                        }
                    }
                }
            }

            if (CheckBoxCBA.IsChecked == true)
            {
                foreach (var suffix in suffixList)
                {
                    foreach (var keyword in keywordList)
                    {
                        foreach (var prefix in prefixList)
                        {
                            resultKeywordList.Add(suffix + separator + keyword + separator + prefix);
                        }
                    }
                }
            }

            // Different orderings can give the same text, for example when a word appears in two
            // lists or the separator is empty. Entries that differ only in letter case are also
            // treated as duplicates, so the count shown is taken after this step.
            resultKeywordList = resultKeywordList.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

            this.SyncResult(resultKeywordList);
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Clipboard.SetText rejects null, so a null result text is replaced by an empty
            // string.
            Clipboard.SetText(this.TxtResult.Text ?? "");
            ThirdLevelMenuButtonDialog.ShowMessage(this, "已复制", true);
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The default file name carries a timestamp down to hundredths of a second, so
            // repeated exports suggest different names.
            SaveFileDialog saveDlg = new SaveFileDialog
            {
                Filter = "文本文件(*.txt)|*.txt",
                FileName = $"标题{DateTime.Now:yyyyMMddHHmmssff}.txt"
            };

            // ShowDialog returns bool?, and the file is written only on an explicit true, not on
            // cancel (false) or null.
            if (saveDlg.ShowDialog() == true)
            {
                // Any write error is caught and reported in a message instead of being thrown to
                // the caller.
                try
                {
                    File.WriteAllText(saveDlg.FileName, this.TxtResult.Text);
                }
                catch (Exception)
                {
                    ThirdLevelMenuButtonDialog.ShowMessage(this, "标题导出失败！", false);
                }
            }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // Passing null makes SyncResult blank the result box and set the count to 0.
            this.SyncResult(null);
        }

        #endregion

        #endregion

        #region 方法

        private readonly List<RadioButton> _separatorList;
        private readonly List<CheckBox> _selectorList;

        /// <summary>
        /// Replaces rather than appends: the result box gets the list joined by new lines and the
        /// counter gets the list's item count.
        /// </summary>
        private void SyncResult(List<string> list)
        {
            var result = "";
            var count = 0;

            if (list != null)
            {
                result = string.Join(Environment.NewLine, list);
                count = list.Count;
            }

            this.TxtResult.Text = result;
            this.TxtCount.Text = count.ToString();
        }

        /// <summary>
        /// Merges the entries already in the box with resultList. Existing text is split on CRLF,
        /// CR, LF and on full-width and ASCII commas, blank pieces are dropped and the rest
        /// trimmed, while resultList items are taken as they are. Duplicates are removed without
        /// regard to case, with the existing entries coming first; e.g. existing "a，B\r\nc" plus
        /// ["b","d"] gives a, B, c, d.
        /// </summary>
        private void ConcatResult(WatermarkTextBox dest, List<string> resultList)
        {
            List<string> destKeywords = (dest.Text ?? "").Split(new[]
                    {
                        Environment.NewLine, "\r", "\n",
                        "，", ","
                    }, StringSplitOptions.RemoveEmptyEntries)
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => p.Trim())
                .Concat(resultList).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

            dest.Text = string.Join(Environment.NewLine, destKeywords);

            if (!string.IsNullOrEmpty(dest.Text))
            {
                // Moves the caret to the end of the merged text, and only when there is text to
                // place it after.
                dest.Select(dest.Text.Length, 1);
            }
        }

        #endregion

        private void CheckBoxSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) select-all state counts as unticked, so every box is then
            // cleared.
            var isChecked = CheckBoxSelectAll.IsChecked == true;
            foreach (CheckBox checkBox in _selectorList)
            {
                checkBox.IsChecked = isChecked;
            }
        }
    }
}
