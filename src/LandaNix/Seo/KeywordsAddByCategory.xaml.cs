using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LandaNix.Seo
{
    /// <summary>
    /// 批量生成关键词：按勾选的规则把地区、前缀、主关键词、后缀组合成关键词。
    /// </summary>
    public partial class KeywordsAddByCategory : Grid
    {
        private readonly List<string> _existingKeywords;

        public KeywordsAddByCategory(string productName, List<string> keywords)
        {
            InitializeComponent();
            this._existingKeywords = keywords ?? new List<string>();
            this.ViewModel = new KeywordsAddByCategoryViewModel();
            foreach (var item in new[] { productName }.Concat(this._existingKeywords).Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                this.ViewModel.PrimaryKeywords.Add(new TitleItem { Name = item, IsSelected = true });
            }
            this.DataContext = this.ViewModel;
            this.Keywords = new List<string>();
        }

        public int MaxKeywordsCount { get; set; }

        public int MaxGeneratedKeywordsCount { get; set; }

        public KeywordsAddByCategoryViewModel ViewModel { get; private set; }

        public List<string> Keywords { get; private set; }

        private void BtnAddRegions_Click(object sender, RoutedEventArgs e)
        {
            this.AddItems(this.ViewModel.Regions, true, "请输入地区，每行一个");
        }

        private void BtnAddPrefixes_Click(object sender, RoutedEventArgs e)
        {
            this.AddItems(this.ViewModel.Prefixes, false, "请输入前缀，每行一个");
        }

        private void BtnAddPrimaryKeywords_Click(object sender, RoutedEventArgs e)
        {
            this.AddItems(this.ViewModel.PrimaryKeywords, false, "请输入主关键词，每行一个");
        }

        private void BtnAddSuffixes_Click(object sender, RoutedEventArgs e)
        {
            this.AddItems(this.ViewModel.Suffixes, false, "请输入后缀，每行一个");
        }

        private void AddItems(SingleSelectableCollection<TitleItem> items, bool showSelectRegion, string hint)
        {
            var content = new KeywordsEdit(showSelectRegion, false, hint, null);
            if (ThirdLevelMenuButtonDialog.ShowDialog("", content, 600, 400, this) == true && content.Words != null)
            {
                foreach (var word in content.Words.Where(p => !items.Any(q => string.Equals(q.Name, p, StringComparison.OrdinalIgnoreCase))))
                {
                    items.Add(new TitleItem { Name = word, IsSelected = true });
                }
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ThirdLevelMenuButtonDialog.Close(this, false);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            var keywords = new List<string>();
            foreach (var rule in this.GenerationRulesWrapper.Children.OfType<CheckBox>().Where(p => p.IsChecked == true).Select(p => (string)p.Tag))
            {
                IEnumerable<string> combined = new[] { "" };
                foreach (char part in rule)
                {
                    var words = this.GetSelectedWords(part);
                    combined = combined.SelectMany(p => words, (p, q) => p + q).ToList();
                }
                keywords.AddRange(combined);
            }
            keywords = keywords.Distinct(StringComparer.OrdinalIgnoreCase).Except(this._existingKeywords, StringComparer.OrdinalIgnoreCase).ToList();
            if (keywords.Count == 0)
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "请勾选生成规则及组合用的词！", false);
                return;
            }
            if (keywords.Count > this.MaxGeneratedKeywordsCount)
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, string.Format("最多只能生成 {0} 个关键词，当前为 {1} 个！", this.MaxGeneratedKeywordsCount, keywords.Count), false);
                return;
            }
            if (this._existingKeywords.Count + keywords.Count > this.MaxKeywordsCount)
            {
                ThirdLevelMenuButtonDialog.ShowImportedKeywordsMaxCount(this, this.MaxKeywordsCount);
                return;
            }
            this.Keywords = keywords;
            ThirdLevelMenuButtonDialog.Close(this, true);
        }

        private List<string> GetSelectedWords(char part)
        {
            SingleSelectableCollection<TitleItem> items =
                part == 'R' ? this.ViewModel.Regions :
                part == 'F' ? this.ViewModel.Prefixes :
                part == 'S' ? this.ViewModel.Suffixes : this.ViewModel.PrimaryKeywords;
            return items.Where(p => p.IsSelected).Select(p => p.Name).ToList();
        }
    }

    public class KeywordsAddByCategoryViewModel : ViewModelBase
    {
        public KeywordsAddByCategoryViewModel()
        {
            this.Regions = new SingleSelectableCollection<TitleItem>();
            this.Prefixes = new SingleSelectableCollection<TitleItem>();
            this.PrimaryKeywords = new SingleSelectableCollection<TitleItem>();
            this.Suffixes = new SingleSelectableCollection<TitleItem>();
        }

        public SingleSelectableCollection<TitleItem> Regions { get; private set; }

        public SingleSelectableCollection<TitleItem> Prefixes { get; private set; }

        public SingleSelectableCollection<TitleItem> PrimaryKeywords { get; private set; }

        public SingleSelectableCollection<TitleItem> Suffixes { get; private set; }
    }
}
