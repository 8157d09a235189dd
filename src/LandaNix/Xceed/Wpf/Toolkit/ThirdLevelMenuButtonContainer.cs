using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// 三级菜单的按钮容器：每个按钮打开一个工具。
    /// </summary>
    public class ThirdLevelMenuButtonContainer : WrapPanel
    {
        public ThirdLevelMenuButtonContainer()
        {
            this.Margin = new Thickness(20);
        }

        public Button AddButton(string title, Action click)
        {
            Button button = new Button
            {
                Content = title,
                Width = 140,
                Height = 40,
                Margin = new Thickness(0, 0, 15, 15)
            };
            button.Click += (sender, e) => click();
            this.Children.Add(button);
            return button;
        }
    }
}
