/*
 * A borderless modal window that hosts arbitrary content in ContentWrapper, plus static helpers
 * that let any element inside it find its host dialog through TreeHelper.FindParent. Through the
 * host, those helpers show messages, toggle the loading and dimming masks, or close the dialog.
 * When the element has no host dialog, the helpers fall back to MainWindow.Current, some of them
 * only when ShouldTakeMainWindow allows. The ShowDialog overloads all end in the ten-parameter
 * one, which configures a new dialog owned by the application main window and runs the content's
 * setup on the first Loaded event. It then shows the dialog modally, dimming the dialog or main
 * window beneath it and clearing that dimming afterwards. Dragging the title bar moves the window,
 * and moving the topmost owned window recentres the other owned windows and the main window on it.
 */
namespace LandaNix {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using Xceed.Wpf.Toolkit.Core.Utilities;

    /// <summary>
    /// ThirdLevelMenuButtonDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ThirdLevelMenuButtonDialog : Window {

        /// <summary>
        /// Default size used by ShowDialog and GetDialog when no size is given.
        /// </summary>
        public const int DialogWidthDefault = 1060;
        public const int DialogHeightDefault = 660;

        public ThirdLevelMenuButtonDialog() {
            InitializeComponent();            
        }

        /// <summary>
        /// Setting DialogResult on a modal window closes it, and its ShowDialog call returns false.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }

        /// <summary>
        /// True when the main window owns no windows, when its first owned window is not visible,
        /// or when that window is a DialogMessage. Only the first owned window is checked. Callers
        /// use the result to decide whether to toggle the main window's masks.
        /// </summary>
        static bool ShouldTakeMainWindow()
        {
            var count = MainWindow.Current.OwnedWindows.Count;
            if (count == 0 || MainWindow.Current.OwnedWindows[0].Visibility != Visibility.Visible || MainWindow.Current.OwnedWindows[0] is DialogMessage) return true;
            return false;
        }

        /// <summary>
        /// Each show pushes an entry and each hide pops one, so the mask stays up until hides match
        /// shows. Example: two shows and one hide leave it visible, and the second hide collapses
        /// it. A hide with an empty stack collapses it anyway.
        /// </summary>
        Stack<bool> _loadingMaskOperation = new Stack<bool>();
        public void SetLoadingMaskVisible(bool visible)
        {
            if (visible)
            {
                _loadingMaskOperation.Push(true);
                this.LoadingMask.Visibility = Visibility.Visible;
            }
            else
            {
                if (_loadingMaskOperation.Count > 0)
                {
                    _loadingMaskOperation.Pop();
                    if (_loadingMaskOperation.Count == 0)
                    {
                        this.LoadingMask.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.LoadingMask.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Uses the host dialog's own counter. With no host dialog it goes to the main window only
        /// when ShouldTakeMainWindow is true; otherwise nothing happens.
        /// </summary>
        public static void SetLoadingMaskVisible(UIElement content, bool visible) {
            var dialog = TreeHelper.FindParent<ThirdLevelMenuButtonDialog>(content);
            if (dialog != null) {
                dialog.SetLoadingMaskVisible(visible);
            }
            else if (ShouldTakeMainWindow()) {
                MainWindow.Current.SetLoadingMaskVisible(visible);
            }
        }

        /// <summary>
        /// Unlike the loading mask, this one is not counted, so a single hide clears it however
        /// many shows came before.
        /// </summary>
        public static void SetDialogMaskVisible(UIElement content, bool visible) {
            var dialog = TreeHelper.FindParent<ThirdLevelMenuButtonDialog>(content);
            if (dialog != null) {
                dialog.MessageMask.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (ShouldTakeMainWindow()) {
                MainWindow.Current.SetDialogMaskVisible(visible);
            }
        }

        /// <summary>
        /// Delegates to the two-line overload with an empty second line.
        /// </summary>
        public static void ShowMessage(UIElement content, string message, bool autoClose = false) {
            ShowMessage(content, message, "", autoClose);
        }

        /// <summary>
        /// The application decides by code whether to show anything. When it does, msg2 becomes the
        /// second line and the message does not close by itself.
        /// </summary>
        public static void ShowErrorMessage(UIElement content, int code, string msg, string msg2 = "") {
            if (App.Current.ShouldShowErrorMessage(code)) {
                ShowMessage(content, msg, msg2);
            }
        }

        /// <summary>
        /// Returns whatever the OK/Cancel message window's ShowDialog returns. Custom button labels
        /// replace the defaults only when they are non-empty. In the fallback branch, the main
        /// window's dim mask is set and cleared without checking ShouldTakeMainWindow.
        /// </summary>
        public static bool? ShowDialogMessage(UIElement content, string message, string message2 = "", string cancel = "", string ok = "") {
            var dialog = TreeHelper.FindParent<ThirdLevelMenuButtonDialog>(content);
            if (dialog != null) {
                var win = new DialogMessage(MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, message, message2);
                // Owner is assigned only when the host is visible, since WPF refuses an owner
                // window that has not been shown yet.
                if (dialog.IsVisible) {
                    win.Owner = dialog;
                }
                if (!string.IsNullOrEmpty(cancel)) {
                    win.BtnCancel.Content = cancel;
                }
                if (!string.IsNullOrEmpty(ok)) {
                    win.BtnOK.Content = ok;
                }
                // When the message window's root content is a Grid, its size is fixed at 400 by
                // 300.
                if (win.Content is Grid) {
                    win.Width = 400;
                    win.Height = 300;
                }
                dialog.MessageMask.Visibility = Visibility.Visible;
                // ShowDialog blocks until the message closes, so the host's mask is collapsed only
                // after the user dismisses it.
                var result = win.ShowDialog();
                dialog.MessageMask.Visibility = Visibility.Collapsed;
                return result;
            }
            else {
                MainWindow.Current.SetDialogMaskVisible(true);
                var result = MainWindow.Current.ShowDialog(message, message2, cancel, ok);
                MainWindow.Current.SetDialogMaskVisible(false);
                return result;
            }
        }
        /// <summary>
        /// Same flow as the OK/Cancel variant, but with an OK button only and no result. The
        /// fallback leaves any dimming to the main window's own ShowMessage.
        /// </summary>
        public static void ShowMessage(UIElement content, string message, string message2, bool autoClose = false) {
            var dialog = TreeHelper.FindParent<ThirdLevelMenuButtonDialog>(content);
            if (dialog != null) {
                var win = new DialogMessage(MessageBoxButton.OK, MessageBoxImage.Asterisk, message, message2, autoClose);
                if (dialog.IsVisible) {
                    win.Owner = dialog;
                }
                if (win.Content is Grid) {
                    win.Width = 400;
                    win.Height = 300;
                }
                dialog.MessageMask.Visibility = Visibility.Visible;
                win.ShowDialog();
                dialog.MessageMask.Visibility = Visibility.Collapsed;
            }
            else {
                MainWindow.Current.ShowMessage(message, message2, autoClose);
            }
        }
        /// <summary>
        /// Rich-text variant. It clears the inlines the empty strings produced, then adds the given
        /// runs; a null list leaves that line blank.
        /// </summary>
        public static void ShowMessage(UIElement content, List<Run> msg1, List<Run> msg2, bool autoClose = false) {
            ThirdLevelMenuButtonDialog dialog = TreeHelper.FindParent<ThirdLevelMenuButtonDialog>(content);
            if (dialog != null) {
                var win = new DialogMessage(MessageBoxButton.OK, MessageBoxImage.Asterisk, "", "", autoClose);
                win.TxtLine1.Inlines.Clear();
                win.TxtLine2.Inlines.Clear();
                if (msg1 != null) {
                    win.TxtLine1.Inlines.AddRange(msg1);
                }
                if (msg2 != null) {
                    win.TxtLine2.Inlines.AddRange(msg2);
                }
                if (dialog.IsVisible) {
                    win.Owner = dialog;
                }
                if (win.Content is Grid) {
                    win.Width = 400;
                    win.Height = 300;
                }
                dialog.MessageMask.Visibility = Visibility.Visible;
                win.ShowDialog();
                dialog.MessageMask.Visibility = Visibility.Collapsed;
            }
            else {
                MainWindow.Current.ShowMessage(msg1, msg2, autoClose);
            }
        }

        /// <summary>
        /// Builds one message with importedCount in bold green. When filteredCount is above zero,
        /// it adds a line break and filteredCount in bold red. Example: importedCount 5 and
        /// filteredCount 2 give a sentence with 5 in green, a break, then 2 in red. With
        /// filteredCount 0, the sentence ends after the imported count. The message closes by
        /// itself by default.
        /// </summary>
        public static void ShowItemsCount(UIElement content, string name, string action, int importedCount, int filteredCount, bool autoClose = true) {
            List<Run> msg1 = null;
            if (filteredCount > 0) {
                msg1 = new List<Run> {
                    new Run{ Text = "成功"+action+" "},
                    new Run{ Text = string.Format("{0}", importedCount), Foreground=Brushes.Green, FontWeight=FontWeights.Bold, FontSize=20 },
                    new Run{ Text = " 个"+name+"，\r\n已过滤 " },
                    new Run{ Text = string.Format("{0}", filteredCount), Foreground=Brushes.Red, FontWeight=FontWeights.Bold, FontSize=20 },
                    new Run{ Text = " 个"+name+"。" }
                };
            }
            else {
                msg1 = new List<Run> {
                    new Run{ Text = "成功"+action+" "},
                    new Run{ Text = string.Format("{0}", importedCount), Foreground=Brushes.Green, FontWeight=FontWeights.Bold, FontSize=20 },
                    new Run{ Text = " 个"+name }
                };
            }
            ThirdLevelMenuButtonDialog.ShowMessage(content, msg1, null, autoClose);
        }

        /// <summary>
        /// Starts with the imported count followed by a closing phrase. Each non-zero filtered
        /// count rewrites the last run's text so the sentence continues, then appends its own count
        /// and phrase. Example: current 2 and other 3 make the first branch replace the ending with
        /// a lead-in and add 2. Because hasText is then set, the second branch rewrites the phrase
        /// after 2 to end in a line break and adds 3. With only other 3, the second branch writes
        /// the lead-in itself.
        /// </summary>
        public static void ShowKeywordsItemsCount(UIElement content, string action, int importedCount, int currentFilteredCount, int otherFilteredCount, bool autoClose = true) {
            List<Run> msg1 = new List<Run> {
                new Run{ Text = "成功"+action+" "},
                new Run{ Text = string.Format("{0}", importedCount), Foreground=Brushes.Green, FontWeight=FontWeights.Bold, FontSize=20 },
                new Run{ Text = " 个关键词。" }
            };
            bool hasText = false;
            if (currentFilteredCount > 0) {
                msg1[msg1.Count - 1].Text = " 个关键词，\r\n已过滤 ";
                hasText = true;
                msg1.AddRange(new Run[]{
                        new Run{ Text = string.Format("{0}", currentFilteredCount), Foreground=Brushes.Red, FontWeight=FontWeights.Bold, FontSize=20 },
                        new Run{ Text = " 个当前产品存在的关键词。" }
                    });
            }
            if (otherFilteredCount > 0) {
                if (!hasText) {
                    msg1[msg1.Count - 1].Text = " 个关键词，\r\n已过滤 ";
                    hasText = true;
                }
                else {
                    msg1[msg1.Count - 1].Text = " 个当前产品存在的关键词，\r\n";
                }
                msg1.AddRange(new Run[]{
                        new Run{ Text = string.Format("{0}", otherFilteredCount), Foreground=Brushes.Red, FontWeight=FontWeights.Bold, FontSize=20 },
                        new Run{ Text = " 个其它产品存在的关键词。" }
                    });
            }
            ThirdLevelMenuButtonDialog.ShowMessage(content, msg1, null, autoClose);
        }

        /// <summary>
        /// autoClose keeps its default of false here, so the user must dismiss this message.
        /// </summary>
        public static void ShowImportedKeywordsMaxCount(UIElement content, int maxCount) {
            List<Run> msg1 = new List<Run> {
                new Run{ Text = "当前最多只能导入 "},
                new Run{ Text = string.Format("{0}", maxCount), Foreground=Brushes.Red, FontWeight=FontWeights.Bold, FontSize=20 },
                new Run{ Text = " 个关键词！" },
            };
            ThirdLevelMenuButtonDialog.ShowMessage(content, msg1, null);
        }

        /// <summary>
        /// Creates the content by type name from the executing assembly, so the name must be a full
        /// name including its namespace, and the type needs a public parameterless constructor. An
        /// unknown name makes Assembly.GetType return null, and CreateInstance then throws.
        /// </summary>
        public static bool? ShowDialog(string title, string contentClassName, Thickness? contentMargin = null, bool allowTransparency = true, object data = null,
            SizeToContent sizeToContent = SizeToContent.Manual, double width = DialogWidthDefault, double height = DialogHeightDefault, UIElement owner = null) {
            UIElement content = (UIElement)Activator.CreateInstance(Assembly.GetExecutingAssembly().GetType(contentClassName));
            return ShowDialog(title, content, contentMargin, allowTransparency, data, sizeToContent, width, height, owner, null);
        }

        public static bool? ShowDialog(string title, UIElement content, Thickness? contentMargin = null, bool allowTransparency = true, 
            SizeToContent sizeToContent = SizeToContent.Manual, double width = DialogWidthDefault, double height = DialogHeightDefault, UIElement owner = null) {
            return ShowDialog(title, content, contentMargin, allowTransparency, null, sizeToContent, width, height, owner, null);
        }
        public static bool? ShowDialog(string title, UIElement content, UIElement owner) {
            return ShowDialog(title, content, null, true, null, SizeToContent.Manual, DialogWidthDefault, DialogHeightDefault, owner, null);
        }
        public static bool? ShowDialog(string title, UIElement content, int width, int height, UIElement owner) {
            return ShowDialog(title, content, null, true, null, SizeToContent.Manual, width, height, owner, null);
        }
        public static bool? ShowDialog(string title, UIElement content, SizeToContent sizeToContent) {
            return ShowDialog(title, content, sizeToContent, null);
        }
        public static bool? ShowDialog(string title, UIElement content, SizeToContent sizeToContent, UIElement owner) {
            return ShowDialog(title, content, null, true, null, sizeToContent, DialogWidthDefault, DialogHeightDefault, owner, null);
        }
        public static bool? ShowDialog(string title, UIElement content, Action loadedCallback) {
            return ShowDialog(title, content, null, true, null, SizeToContent.Manual, DialogWidthDefault, DialogHeightDefault, null, loadedCallback);
        }
        public static bool? ShowDialog(string title, UIElement content, Thickness? contentMargin, bool allowTransparency, object data,
            SizeToContent sizeToContent, double width, double height, UIElement owner, Action loadedCallback) {
            // GetDialog already sets size and owner, and the size is set again here from this
            // overload's arguments.
            var dialog = GetDialog();
            dialog.SizeToContent = sizeToContent;
            dialog.Width = width;
            dialog.Height = height;
            if (contentMargin != null) {
                dialog.ContentWrapper.Margin = contentMargin.Value;
            }
            // Opaque mode uses a white background and square corners. AllowsTransparency can still
            // change here because the window has not been shown yet.
            if (!allowTransparency) {
                dialog.Background = Brushes.White;
                dialog.Border.CornerRadius = new CornerRadius(0);
                dialog.LoadingMask.CornerRadius = new CornerRadius(0);
                dialog.AllowsTransparency = false;
            }
            dialog.TxtTitle.Text = title;
            // A null or empty title hides the title bar and moves the content and close button up.
            if (string.IsNullOrEmpty(title)) {
                dialog.TitleWrapper.Visibility = Visibility.Collapsed;
                dialog.ContentWrapper.Margin = new Thickness(20, 26, 20, 10);
                dialog.BtnClose.Margin = new Thickness(0, 8, 8, 0);
            }
            else {
                dialog.TitleWrapper.Visibility = Visibility.Visible;
                dialog.ContentWrapper.Margin = new Thickness(20, 47, 20, 10);
                dialog.BtnClose.Margin = new Thickness(0, 18, 18, 0);
            }
            dialog.ContentWrapper.Content = content;
            // The flag makes Initialize, the callback and Refresh run once, even if Loaded fires
            // again. The order is fixed: Initialize(data) first, then loadedCallback, then
            // Refresh(null).
            bool isInitialized = false;
            dialog.Loaded += (sender, e) => {
                if (isInitialized) return;
                isInitialized = true;
                if (content is IInitializable) {
                    (content as IInitializable).Initialize(data);
                }
                if (loadedCallback != null)
                {
                    loadedCallback();
                }
                if (content is IRefreshable) {
                    (content as IRefreshable).Refresh(null);
                }
            };

            return ShowDialog(dialog, owner);
        }
        /// <summary>
        /// Owner is the application main window, which keeps the dialog above it.
        /// </summary>
        static ThirdLevelMenuButtonDialog GetDialog(SizeToContent sizeToContent = SizeToContent.Manual, 
            double width = DialogWidthDefault, double height = DialogHeightDefault, bool showMinimize = false) {
            var dialog = new ThirdLevelMenuButtonDialog {
                Owner = Application.Current.MainWindow,
                SizeToContent = sizeToContent,
                Width = width,
                Height = height
            };
            return dialog;
        }
        /// <summary>
        /// Picks the window to dim under the new dialog. With an owner element, that is its host
        /// dialog. Otherwise it scans the main window's owned windows backwards, starting one
        /// before the end, where the new dialog sits once its Owner is set, and takes the first
        /// visible ThirdLevelMenuButtonDialog. If none is found, the main window's mask is used
        /// when ShouldTakeMainWindow allows.
        /// </summary>
        static bool? ShowDialog(ThirdLevelMenuButtonDialog dialog, UIElement owner = null) {
            ThirdLevelMenuButtonDialog lastDialog = null;
            if (owner != null) {
              lastDialog = TreeHelper.FindParent<ThirdLevelMenuButtonDialog>(owner);
            }
            else {
                var windows = MainWindow.Current.OwnedWindows;
                for (int i = windows.Count - 2; i >= 0; i--) {
                    var window = windows[i] as ThirdLevelMenuButtonDialog;
                    if (window == null || window.Visibility != Visibility.Visible) continue;
                    lastDialog = window;
                    break;
                }
            }
            if (lastDialog != null) {
                lastDialog.MessageMask.Visibility = Visibility.Visible;
            }
            else if (ShouldTakeMainWindow()) {
                MainWindow.Current.SetDialogMaskVisible(true);
            }
            // ShouldTakeMainWindow is evaluated again after the dialog closes, so the owned
            // windows may differ from the first check.
            var result = dialog.ShowDialog();
            if (lastDialog != null) {
                lastDialog.MessageMask.Visibility = Visibility.Collapsed;
            }
            else if (ShouldTakeMainWindow()) {
                MainWindow.Current.SetDialogMaskVisible(false);
            }
            return result;
        }
        /// <summary>
        /// Does nothing when the main window owns no windows or its first owned window is hidden.
        /// Otherwise it sets DialogResult on the host dialog, which closes it and becomes its
        /// ShowDialog result.
        /// </summary>
        public static void Close(UIElement content, bool dialogResult = false) {
            var count = MainWindow.Current.OwnedWindows.Count;
            if (count == 0 || MainWindow.Current.OwnedWindows[0].Visibility != Visibility.Visible) return;
            var dialog = TreeHelper.FindParent<ThirdLevelMenuButtonDialog>(content);
            if (dialog != null) {
                dialog.DialogResult = dialogResult;
            }
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e) {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Content that implements IClosable can react to closing and can cancel it through
        /// e.Cancel.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            IClosable closable = this.ContentWrapper.Content as IClosable;
            if (closable != null) {
                closable.Closing(e);
            }
        }

        /// <summary>
        /// Drag state for moving the window by hand; the start point is in TitleWrapper
        /// coordinates.
        /// </summary>
        bool _isDragStarted;
        Point _dragStartedPoint;
        private void TitleWrapper_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                _dragStartedPoint = Mouse.GetPosition(TitleWrapper);
                _isDragStarted = true;
                // Capturing the mouse keeps move and button-up events coming even when the pointer
                // leaves the title bar.
                TitleWrapper.CaptureMouse();
            }
        }

        private void TitleWrapper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            TitleWrapper.ReleaseMouseCapture();
            _isDragStarted = false;
        }

        /// <summary>
        /// TitleWrapper moves with the window, so the pointer's offset from the start point is
        /// exactly how far to shift. Example: start (100,10) and current (110,12) give Left += 10
        /// and Top += 2, after which the pointer is back at (100,10) relative to the title bar.
        /// </summary>
        private void TitleWrapper_MouseMove(object sender, MouseEventArgs e) {
            if (_isDragStarted) {
                var p = Mouse.GetPosition(TitleWrapper);
                if (p.X != _dragStartedPoint.X) {
                    this.Left += p.X - _dragStartedPoint.X;
                }
                if (p.Y != _dragStartedPoint.Y) {
                    this.Top += p.Y - _dragStartedPoint.Y;
                }
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e) {
            if (MainWindow.Current != null) {
                var windows = MainWindow.Current.OwnedWindows;
                //只拖动最顶层的窗口时，才会自动调整较底下的窗口位置
                if (windows[windows.Count - 1] != this) return;
                // Centres each other owned window on this one. Example: this window at Left 200
                // and 1060 wide, with another 400 wide, gives dx (1060 - 400) / 2 = 330, so the
                // other window's Left becomes 530.
                foreach (Window window in windows) {
                    if (window == this) continue;
                    var dx = (this.Width - window.Width) / 2;
                    var dy = (this.Height - window.Height) / 2;
                    window.Left = this.Left + dx;
                    window.Top = this.Top + dy;
                }
                // The main window is recentred the same way, but only when it is visible and this
                // window has a positive size.
                if (MainWindow.Current.Visibility == Visibility.Visible && this.Width > 0 && this.Height > 0) {
                    var dx = (this.Width - MainWindow.Current.Width) / 2;
                    var dy = (this.Height - MainWindow.Current.Height) / 2;
                    MainWindow.Current.Left = this.Left + dx;
                    MainWindow.Current.Top = this.Top + dy;
                }
            }
        }
    }
}
