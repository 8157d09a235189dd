using System;

namespace Xceed.Wpf.Toolkit
{
    public class PageChangedEventArgs : EventArgs
    {
    }
}
