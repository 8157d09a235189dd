namespace LandaNix.Seo
{
    /// <summary>
    /// 批量生成关键词时可勾选的一个词。
    /// </summary>
    public class TitleItem : ViewModelBase
    {
        private string _name;
        private bool _isSelected;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
