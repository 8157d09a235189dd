/*
 * Places the nine dots from the markup on a circle when the control loads, then turns the whole
 * canvas with a dispatcher timer while the control is visible. Visibility changes start or stop
 * the timer, and unloading stops it; Start and Stop attach and detach the tick handler together.
 * The size properties resize only the Viewbox, which scales the fixed 120-unit canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Shapes;

namespace LandaNix {
	/// <summary>
	/// 自定义WPF等待控件类,继承自Border以具备边框效果
	/// </summary>
	public partial class LoadingWait: Border {
		// 定时器 用于驱动旋转动画
		private readonly DispatcherTimer animationTimer;

		// 加载图标的尺寸
		private int _loadingWidth = 100;
		private int _loadingHeight = 100;

		/// <summary>
		/// 初始化等待控件,并设置动画定时器
		/// </summary>
		public LoadingWait() {
			// The timer ticks every 90 ms at ContextIdle priority, and each tick turns the canvas
			// 36 degrees, so ten ticks make one full turn in 900 ms.
			InitializeComponent();
			// 创建定时器实例,设置定时间隔和分发优先级
			this.animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher) {
				Interval = new TimeSpan(0, 0, 0, 0, 90)
			};
		}

		/// <summary>
		/// 启动动画定时器
		/// </summary>
		private void Start() {
			// 添加定时器事件,并启动定时器
			this.animationTimer.Tick += new EventHandler(this.HandleAnimationTick);
			this.animationTimer.Start();
		}

		/// <summary>
		/// 停止动画定时器
		/// </summary>
		private void Stop() {
			// 停止定时器,并移除事件
			this.animationTimer.Stop();
			// Removing a handler that is not attached does nothing, so calling Stop a second time
			// is harmless.
			this.animationTimer.Tick -= new EventHandler(this.HandleAnimationTick);
		}

		/// <summary>
		/// 动画定时器事件
		/// </summary>
		private void HandleAnimationTick(object sender, EventArgs e) {
			// 更新动画角度属性
			this.SpinnerRotate.Angle = (this.SpinnerRotate.Angle + 36) % 360;
		}

		/// <summary>
		/// 页面加载完成时的事件
		/// </summary>
		private void HandleLoaded(object sender, RoutedEventArgs e) {
			// 设置各圆点的坐标
			this.SetPosition(this.C0, Math.PI, 0, .2 * Math.PI);
			// The dots sit 0.2 pi (36 degrees) apart, the same as one tick, so each tick moves
			// every dot into its neighbour's place and the tenth slot stays empty.
			this.SetPosition(this.C1, Math.PI, 1, .2 * Math.PI);
			this.SetPosition(this.C2, Math.PI, 2, .2 * Math.PI);
			this.SetPosition(this.C3, Math.PI, 3, .2 * Math.PI);
			this.SetPosition(this.C4, Math.PI, 4, .2 * Math.PI);
			this.SetPosition(this.C5, Math.PI, 5, .2 * Math.PI);
			this.SetPosition(this.C6, Math.PI, 6, .2 * Math.PI);
			this.SetPosition(this.C7, Math.PI, 7, .2 * Math.PI);
			this.SetPosition(this.C8, Math.PI, 8, .2 * Math.PI);
		}

		/// <summary>
		/// 设置圆点的坐标
		/// </summary>
		private void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step) {
			// 控件坐标一半的半径是50
			ellipse.SetValue(Canvas.LeftProperty, (50 + Math.Sin(offset + posOffSet * step) * 50));
			ellipse.SetValue(Canvas.TopProperty, (50 + Math.Cos(offset + posOffSet * step) * 50));
		}

		/// <summary>
		/// 页面卸载完成时执行
		/// </summary>
		private void HandleUnloaded(object sender, RoutedEventArgs e) {
			this.Stop();
		}

		/// <summary>
		/// 控件是否显示的修改的事件
		/// </summary>
		private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// 在控件显示时开始动画,隐藏时停止动画
			if ((bool)e.NewValue) {
				this.Start();
			}
			else {
				this.Stop();
			}
		}
		#region 加载图标尺寸,设置时同步修改ViewBoxLoading的大小
		/// <summary>
		/// 加载图标宽度
		/// </summary>
		public int LoadingWidth {
			set {
				// The dots need no new positions here because the Viewbox scales the canvas.
				this.ViewBoxLoading.Width = value;
				this._loadingWidth = value;
			}
			get {
				// Starts at 100, matching the Viewbox width in the markup.
				return this._loadingWidth;
			}
		}
		/// <summary>
		/// 加载图标高度
		/// </summary>
		public int LoadingHeight {
			set {
				this.ViewBoxLoading.Height = value;
				this._loadingHeight = value;
			}
			get {
				return this._loadingHeight;
			}
		}
		#endregion
	}
}
