/*
 * Shows download progress by converting a finished-item count into a percentage on a progress bar
 * inside a grid, and lets the host window read or set the size of that grid.
 */
using System.Windows.Controls;

namespace LandaNix
{
    /// <summary>
    /// Interaction logic for DownloadProgress.xaml
    /// </summary>
    public partial class DownloadProgress : UserControl
    {
        public DownloadProgress()
        {
            InitializeComponent();
        }

        public void UpdateProgress(int current, int total)
        {
            // The cast to double makes the division floating-point, so 3 of 8 gives 37.5 rather
            // than 37; this percentage scale matches the bar's default Maximum of 100.
            ProgressIndicator.Value = (current * 100) / (double) total;
        }

        public double IndicatorWrapperWidth
        {
            get { return IndicatorWrapper.Width; }
            set { IndicatorWrapper.Width = value; }
        }

        public double IndicatorWrapperHeight
        {
            get { return IndicatorWrapper.Height; }
            set { IndicatorWrapper.Height = value; }
        }
    }
}
