/*
 * Shows keywords as buttons on a Canvas with four 190-wide columns and 33-high rows, where a
 * keyword longer than 20 GB2312 bytes spans two columns. SyncPosition lays the sorted list out
 * into _keywordPositionList, one string list per row. SyncPresenter then creates or reuses
 * KeywordPresenter controls only for the rows inside the scroll viewport. Presenters for rows that
 * scroll out are detached and pooled in _presenterBackupList, so scrolling reassigns existing
 * controls instead of building new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace LandaNix.Seo
{
    /// <summary>
    /// KeywordsView.xaml 的交互逻辑
    /// </summary>
    public partial class KeywordsView : UserControl
    {
        public List<string> KeywordList
        {
            get
            {
                return _keywordList;
            }
            set
            {
                // Sorting by byte count puts the short single-column keywords ahead of the long
                // ones, then orders equal lengths by the default string comparison; a null value
                // throws in OrderBy.
                _keywordList = value.OrderBy(p => GetBytesCount(p)).ThenBy(p => p).ToList();
                Sync();
            }
        }

        public Boolean IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                // Presenters are re-enabled or disabled only when the value actually changes.
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    SyncPresenter();
                }
            }
        }

        /// <summary>
        /// Runs after a presenter's delete click has removed its keyword and re-laid out the view.
        /// </summary>
        public Action<KeywordPresenter> DeleteCallback { get; set; }

        private List<string> _keywordList = new List<string>();

        private int _rowHeight = 33;
        private int _columnWidth = 190;
        /// <summary>
        /// The threshold above which a keyword takes two columns: a CJK character counts 2 bytes in
        /// GB2312, so this is about 10 Chinese characters or 20 ASCII letters.
        /// </summary>
        private int _quarterMaxWordBytesCount = 20;
        private const int ColumnCount = 4;
        private static Encoding _EncodingGb2312 = Encoding.GetEncoding("GB2312");          // 对应GB2312编码


        /// <summary>
        /// The row lists are reused between layouts and cleared when a row's first keyword is
        /// placed.
        /// </summary>
        private List<List<string>> _keywordPositionList = new List<List<string>>();
        private List<KeywordPresenter> _presenterList = new List<KeywordPresenter>();
        /// <summary>
        /// A pool of detached presenters waiting to be reassigned to another keyword.
        /// </summary>
        private List<KeywordPresenter> _presenterBackupList = new List<KeywordPresenter>();
        private Boolean _isReadOnly = false;

        public KeywordsView()
        {
            InitializeComponent();
        }

        public void Clear()
        {
            _keywordList.Clear();
            Sync();
        }

        public void Sync()
        {
            SyncPosition();
            SyncPresenter();
        }

        private void SyncPosition()
        {
            Int32 currentRow = 0;
            Int32 currentColumn = 0;
            Int32 lastRow = 0;
            Int32 lastColumn = 0;
            foreach (string keyword in KeywordList)
            {
                // lastRow and lastColumn hold the cell this keyword goes into; currentRow and
                // currentColumn then advance to the next free cell.
                lastRow = currentRow;
                lastColumn = currentColumn;
                if (GetBytesCount(keyword) > _quarterMaxWordBytesCount)
                {
                    // A long keyword at column 0 or 1 fills that column and the next; at column 2
                    // it fills 2 and 3, and the next keyword starts a new row.
                    if (currentColumn == 0 || currentColumn == 1)
                    {
                        currentColumn = currentColumn + 2;
                    }
                    else if (currentColumn == 2)
                    {
                        currentColumn = 0;
                        currentRow++;
                    }
                    else if (currentColumn == 3)
                    {
                        // A long keyword cannot start at column 3, so it moves to column 0 of the
                        // next row, and the next keyword goes to column 2 there.
                        currentColumn = 2;

                        currentRow++;
                        lastRow = currentRow;
                        lastColumn = 0;
                    }
                }
                else
                {
                    currentColumn++;
                    if (currentColumn >= ColumnCount)
                    {
                        currentRow++;
                        currentColumn = 0;
                    }
                }
                List<string> lastRowKeywordList = null;
                if (_keywordPositionList.Count <= lastRow)
                {
                    lastRowKeywordList = new List<string>();
                    _keywordPositionList.Add(lastRowKeywordList);
                }
                else
                {
                    lastRowKeywordList = _keywordPositionList[lastRow];
                }
                // Every row starts with a keyword at column 0, so this clears the stale entries
                // from the previous layout exactly once per row.
                if (lastColumn == 0)
                {
                    lastRowKeywordList.Clear();
                }
                lastRowKeywordList.Add(keyword);
            }
            // A partly filled last row is counted too; for example, 5 short keywords give
            // currentRow 1 and column 1, so 2 rows remain.
            if (currentColumn > 0)
            {
                currentRow++;
            }
            if (_keywordPositionList.Count > currentRow)
            {
                // Rows left over from a longer earlier list are dropped; an empty list removes all
                // of them.
                _keywordPositionList.RemoveRange(currentRow, _keywordPositionList.Count - currentRow);
            }
        }

        private void SyncPresenter()
        {
            Int32 totalHeight = _rowHeight * _keywordPositionList.Count;
            KeywordsWrapper.Height = totalHeight;

            Double viewportHeight = ScrollViewer.ViewportHeight;
            Double offset = ScrollViewer.VerticalOffset;

            // Two extra rows cover rows cut off at the top and bottom; for example, a 330-high
            // viewport at offset 100 gives 12 rows starting at row 3, clamped to 7 if only 10 rows
            // exist.
            Int32 viewportRowCount = (Int32)(viewportHeight / _rowHeight + 2);
            Int32 startRow = (Int32)(offset / _rowHeight);
            if (viewportRowCount + startRow > _keywordPositionList.Count)
            {
                viewportRowCount = _keywordPositionList.Count - startRow;
            }
            // Presenters still in this copy when the loop ends did not belong to any visible row
            // and are detached below.
            List<KeywordPresenter> tempList = _presenterList.ToList();
            for (Int32 i = 0; i < viewportRowCount; i++)
            {
                Int32 row = startRow + i;
                List<string> rowKeywords = _keywordPositionList[row];
                Int32 column = 0;
                for (Int32 c = 0; c < rowKeywords.Count; c++)
                {
                    string keyword = rowKeywords[c];
                    // Matching uses string identity, not equality, so a new list with equal but
                    // different string instances leads to presenters being reassigned.
                    KeywordPresenter presenter = _presenterList.Where(p => Object.ReferenceEquals(p.Keyword, keyword)).FirstOrDefault();
                    if (presenter == null)
                    {
                        if (_presenterBackupList.Count > 0)
                        {
                            presenter = _presenterBackupList[_presenterBackupList.Count - 1];
                            _presenterBackupList.RemoveAt(_presenterBackupList.Count - 1);
                            presenter.Keyword = keyword;
                        }
                        else
                        {
                            // A delete removes the first equal keyword from the list and re-lays
                            // out the view before notifying DeleteCallback.
                            presenter = new KeywordPresenter(keyword, p =>
                            {
                                _keywordList.Remove(p.Keyword);
                                Sync();
                                DeleteCallback?.Invoke(p);
                            });
                        }
                        _presenterList.Add(presenter);
                        KeywordsWrapper.Children.Add(presenter);
                    }
                    else
                    {
                        tempList.Remove(presenter);
                    }
                    presenter.IsEnabled = !_isReadOnly;
                    Canvas.SetTop(presenter, row * _rowHeight);
                    Int32 lastColumn = column;
                    // Recomputes the column by the same rules as SyncPosition; a long keyword
                    // never starts at column 3 here because SyncPosition already moved it to the
                    // next row.
                    if (GetBytesCount(keyword) > _quarterMaxWordBytesCount)
                    {
                        if (column == 0 || column == 1)
                        {
                            column = column + 2;
                        }
                    }
                    else
                    {
                        column++;
                    }
                    Canvas.SetLeft(presenter, lastColumn * _columnWidth);
                }
            }
            // Pooled presenters keep their old Keyword until they are reassigned.
            foreach (KeywordPresenter presenter in tempList)
            {
                _presenterList.Remove(presenter);
                KeywordsWrapper.Children.Remove(presenter);
                _presenterBackupList.Add(presenter);
            }
        }

        private static int GetBytesCount(string source)
        {
            return _EncodingGb2312.GetByteCount(source);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            SyncPresenter();
        }
    }
}
