namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// TextBoxFilter 的过滤方式。
    /// </summary>
    public enum FilterMode
    {
        None,
        Number,
        NoWhiteSpace,
        NoNumber,
        NoNumberAndNoWhiteSpace,
        NomalizedComma
    }
}
