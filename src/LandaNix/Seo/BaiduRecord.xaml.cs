/*
 * Takes URLs typed into TxtUrl, normalizes and de-duplicates them, keeps a live count, and saves
 * them through the service. A one-shot thread-pool timer debounces the count. BtnSave hands the
 * outcome to SaveCompleteCallback, whose owner decides what happens to the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading.Tasks;
using LandaNix.Model;
using System.Data;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit.Core.Utilities;
namespace LandaNix.Seo
{
    /// <summary>
    /// BaiduRecord.xaml 的交互逻辑
    /// </summary>
    public partial class BaiduRecord : ScrollViewer
    {
        /// <summary>
        /// Created without a due time, so it fires only after SyncUrlCount schedules it. Its
        /// callback runs on a pool thread and moves to the dispatcher before reading TxtUrl.
        /// </summary>
        private System.Threading.Timer _updateUrlCountTimer;
        /// <summary>
        /// Invoked with true after a successful save and with false from the draft button.
        /// </summary>
        public Action<bool> SaveCompleteCallback { get; internal set; }
        public BaiduRecord()
        {
            InitializeComponent();
            this.Loaded += (sender, e) =>
            {
                this.TxtUrl.Focus();
            };
            _updateUrlCountTimer = new System.Threading.Timer(s =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var urlCount = GetUrlList().Count;
                        this.TxtUrlCount.Text = urlCount.ToString();
                    }
                    ));
            });
        }

        public void Closing(CancelEventArgs e)
        {
            
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var model = GetModel();
            if (model == null)
            {
                return;
            }
            ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, true);
            Task.Factory.StartNew(() =>
            {
                return Service.EditKeywordBaiduRecordUrl(model);
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current)
                .ContinueWith(t =>
                {
                    ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, false);
                    var retObj = t.Result;
                    if (retObj.IsSuccess)
                    {
                        var result = retObj.Data;
                        // Reports how many URLs were saved and how many were skipped before
                        // notifying the owner.
                        ThirdLevelMenuButtonDialog.ShowItemsCount(this, "任务", "保存", result.SuccessCount, result.SkipCount, true);
                        this.SaveCompleteCallback?.Invoke(true);
                    }
                    else
                    {
                        ThirdLevelMenuButtonDialog.ShowErrorMessage(this, retObj.Code, retObj.Msg, "");
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void BtnSaveDraft_Click(object sender, RoutedEventArgs e)
        {
            this.SaveCompleteCallback?.Invoke(false);
        }

        internal BaiduRecordModel GetModel()
        {
            // Only a blank box is rejected here; the list itself is built afterwards.
            if (string.IsNullOrEmpty(this.TxtUrl.Text?.Trim()))
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "请输入网址！", false);
                return null;
            }
            BaiduRecordModel retObj = new BaiduRecordModel()
            {
                UrlList = this.GetUrlList(),
            };
            return retObj;
        }

        private List<string> GetUrlList()
        {
            var urlList = BusinessHelper.GetKeywordList(this.TxtUrl.Text);

            for (int i = 0; i < urlList.Count; i++)
            {
                urlList[i] = urlList[i]?.Trim().TrimEnd('/').Replace("https://", "").Replace("http://", "");
            }

            urlList = urlList.Where(p => !string.IsNullOrEmpty(p)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            return urlList;
        }

        private void TxtUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SyncUrlCount();
        }

        private void SyncUrlCount()
        {
            // Each change pushes the single shot 0.5 s ahead, and the -1 ms period disables
            // repeats, so the count updates once typing pauses.
            _updateUrlCountTimer.Change(TimeSpan.FromSeconds(0.5), TimeSpan.FromMilliseconds(-1));
        }
    }
}
