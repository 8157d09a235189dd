/*
 * Code-behind for the borderless sign-in window. It switches between the login, registration and
 * password-reset panels, checks input, and sends login, register and reset requests through
 * ServiceLogin on CustomTaskScheduler.Current, then handles their results back on the UI thread.
 * Credentials saved in ConfigManager seed the _saved fields. The provider selector and the
 * user-name handler use those fields to refill the form, putting ten characters of value 65535 in
 * the password box and sending the saved password instead. Update runs at Initialize, on Relogin
 * and hourly from a timer; it calls the bootstrap service, compares client versions and hands off
 * to UpdateHelper.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LandaNix.Model;
namespace LandaNix
{
	public partial class Login
	{
		/// <summary>
		/// One row of the provider selector. The XAML template binds Name, Icon, IconWidth and
		/// IconHeight. Id is the tp value passed to ServiceLogin.Login and stored in
		/// ConfigManager.Tp.
		/// </summary>
		public class TpSelectItemModel
		{
			public int Id { get; set; }

			public string Name { get; set; }

			public string Icon { get; set; }

			public int IconWidth { get; set; }

			public int IconHeight { get; set; }
		}

		/// <summary>
		/// Chooses which panel SetLoginMode shows. The Enter-key handler only triggers login while
		/// the mode is Login.
		/// </summary>
		public enum LoginWindowMode
		{
			Login,
			Register,
			ForgotPassword
		}

		/// <summary>
		/// Created on the first successful code request and reused afterwards; the null check means
		/// each timer gets exactly one Tick handler.
		/// </summary>
		private DispatcherTimer _timerForgotPasswordRequestCode;
		private DispatcherTimer _timerRegisterRequestCode;
		/// <summary>
		/// Seconds left before another code can be requested. Set to 60 when a code is sent and
		/// lowered by one on each tick.
		/// </summary>
		private int _counterForgotPassword;
		private int _counterRegister;
		private LoginWindowMode _mode;
		/// <summary>
		/// True during the resend cooldown; the send handlers ignore clicks until the tick handler
		/// clears it.
		/// </summary>
		private bool _isForgotPasswordRequestCodeSended;
		private bool _isRegisterRequestCodeSended;
		/// <summary>
		/// Set only by Relogin. A successful login then calls Launcher.ShowMainWindowCallback
		/// instead of ShowMainWindowAndRunApp.
		/// </summary>
		private bool _isRelogin;
		/// <summary>
		/// One-shot guards: set just before a programmatic change, so the matching change handler
		/// skips that one event and resets the flag.
		/// </summary>
		private bool _preventPasswordChanged;
		private bool _preventUserNameChanged;
		/// <summary>
		/// Provider, user name and password loaded from ConfigManager or from the last successful
		/// login. They refill the form whenever the same provider is selected.
		/// </summary>
		private int _savedTp;
		private string _savedUserName;
		private string _savedPassword;
		/// <summary>
		/// Length of the filler written to the password box when the saved password is offered. Any
		/// character of value 65535 in the box counts as filler.
		/// </summary>
		private const int _PasswordAutoSetCharCount = 10;
		/// <summary>
		/// Fires the hourly background update check.
		/// </summary>
		private Timer _updateCheckTimer;

		//
		// Summary:
		//     获取或设置一个值，该值指示登录界面显示的用户名密码是否是已保存的自动登录密码。
		public bool IsPasswordAutoSet { get; set; }

		private bool _isLoaded = true;
		//
		// Summary:
		//     初始化一个 Login 类的新实例。
		public Login()
		{
			InitializeComponent();
			Icon = Launcher.IconImageSource;
			Title = SysParam.ProductName + " - 登录";
			var comboBoxItemList = new TpSelectItemModel[]
			{
				new TpSelectItemModel { Id = 0, Name = "优站官方", Icon = "/LandaNix;component/Images/icon_tool.png", IconWidth = 20, IconHeight = 20 },
				new TpSelectItemModel { Id = 1, Name = "八方资源网", Icon = "/LandaNix;component/Images/icon_b2b168.png", IconWidth = 34, IconHeight = 20 }
			}.ToList();
			// ItemsSource is set before SelectedItem below so the items returned by Find can be
			// selected.
			ComboBoxLoginTP.ItemsSource = comboBoxItemList;
			if (ConfigManager.IsAutoLogin)
			{
				CheckBoxAutoLogin.IsChecked = true;
			}
			else
			{
				CheckBoxAutoLogin.IsChecked = false;
			}

			// The window has no system chrome, so a left-button press anywhere on it drags the
			// window.
			Mouse.AddMouseDownHandler(this, delegate (object sender, MouseButtonEventArgs e)
			{
				if(e.LeftButton == MouseButtonState.Pressed)
					DragMove();
			});

			// Enter submits only on the login panel. It passes null sender and args, which
			// BtnLogin_Click never reads.
			Keyboard.AddKeyDownHandler(this, delegate (object sender, KeyEventArgs e)
			{
				if(e.Key == Key.Return && _mode == LoginWindowMode.Login)
					BtnLogin_Click(this, null);
			});

			// The _saved fields are filled before SelectedItem is set. Setting it raises
			// ComboBoxLoginTP_SelectionChanged, which copies the saved name and password into the
			// boxes when the ids match. With no saved pair, selecting Id 0 clears both boxes.
			if(!string.IsNullOrEmpty(ConfigManager.Password) && !string.IsNullOrEmpty(ConfigManager.UserName))
			{
				_savedPassword = ConfigManager.Password;
				TxtUserName.Text = _savedUserName = ConfigManager.UserName;
				_savedTp = ConfigManager.Tp;
				ComboBoxLoginTP.SelectedItem = comboBoxItemList.Find(p => p.Id == ConfigManager.Tp);
			}
			else
			{
				ComboBoxLoginTP.SelectedItem = comboBoxItemList.Find(p => p.Id == 0);
			}

			TxtUserName.Focus();

			// Timer callbacks run on a pool thread, so the check is posted to the Dispatcher,
			// because CheckUpdateAsync touches the loading mask. 3600000 ms delays the first run
			// by one hour and then repeats hourly. Passing false keeps the CanUpdate gate in
			// Update.
			_updateCheckTimer = new Timer(delegate (object s)
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					CheckUpdateAsync(false);
				}));
			}, null, 3600000, 3600000);
		}

		/// <summary>
		/// Initialize clears _isLoaded; the next Loaded event sets it again.
		/// </summary>
		private void Login_Loaded(object sender, RoutedEventArgs e)
		{
			if(!_isLoaded)
			{
				_isLoaded = true;
			}
		}

		//
		// Summary:
		//     设置登录窗口模式
		public void SetLoginMode(LoginWindowMode mode)
		{
			// All three panels are collapsed first so only the chosen one ends up visible.
			// Register and reset fields are cleared each time their panel opens, while login
			// fields are kept.
			GridLogin.Visibility = Visibility.Collapsed;
			GridRegister.Visibility = Visibility.Collapsed;
			GridForgotPassword.Visibility = Visibility.Collapsed;
			switch(mode)
			{
				case LoginWindowMode.Login:
				GridLogin.Visibility = Visibility.Visible;
				GridRegister.Visibility = Visibility.Collapsed;
				_mode = mode;
				TxtUserName.Focus();
				break;
				case LoginWindowMode.Register:
				GridLogin.Visibility = Visibility.Collapsed;
				GridRegister.Visibility = Visibility.Visible;
				_mode = LoginWindowMode.Register;
				TxtRegisterUserName.Text = "";
				TxtRegisterCode.Text = "";
				TxtRegisterPassword.Password = "";
				TxtRegisterUserName.Focus();
				break;
				case LoginWindowMode.ForgotPassword:
				GridLogin.Visibility = Visibility.Collapsed;
				GridForgotPassword.Visibility = Visibility.Visible;
				_mode = LoginWindowMode.ForgotPassword;
				TxtForgotPasswordUserName.Text = "";
				TxtForgotPasswordCode.Text = "";
				TxtForgotPasswordPassword.Password = "";
				TxtForgotPasswordUserName.Focus();
				break;
			}
		}

		//
		// Summary:
		//     显示消息框
		public void ShowMessage(string message1, string message2 = "", bool autoClose = false)
		{
			// When this window is visible, it owns the dialog and a dark mask covers the form
			// until the modal dialog closes. When it is not visible, the dialog stands alone:
			// centred, topmost, in the taskbar, and with a border added.
			var dialogMessage = new DialogMessage(MessageBoxButton.OK, MessageBoxImage.Asterisk, message1, message2, autoClose);
			if(Visibility == Visibility.Visible)
			{
				dialogMessage.Owner = this;
				MessageMask.Visibility = Visibility.Visible;
				dialogMessage.ShowDialog();
				MessageMask.Visibility = Visibility.Collapsed;
			}
			else
			{
				dialogMessage.Border.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
				dialogMessage.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				dialogMessage.Topmost = true;
				dialogMessage.ShowInTaskbar = true;
				dialogMessage.ShowDialog();
			}
		}

		private void BtnMinimize_Click(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Hyperlink_ForgotPassword_Click(object sender, RoutedEventArgs e)
		{
			SetLoginMode(LoginWindowMode.ForgotPassword);
		}

		private void Hyperlink_RegisterBackToLogin_Click(object sender, RoutedEventArgs e)
		{
			SetLoginMode(LoginWindowMode.Login);
		}

		private void Hyperlink_Register_Click(object sender, RoutedEventArgs e)
		{
			SetLoginMode(LoginWindowMode.Register);
		}
		private void Hyperlink_SendCodeRegister_Click(object sender, RoutedEventArgs e)
		{
			// Clicks during the 60-second cooldown do nothing.
			if(!_isRegisterRequestCodeSended)
			{
				string userName = TxtRegisterUserName.Text;
				string message;
				// CheckMobile returns false and puts the message to show in its out argument.
				if(!BusinessHelperLogin.CheckMobile(userName, false, out message))
				{
					ShowMessage(message, "", false);
				}
				else
				{
					if(_timerRegisterRequestCode == null)
					{
						_timerRegisterRequestCode = new DispatcherTimer
						{
							Interval = TimeSpan.FromSeconds(1.0)
						};
						_timerRegisterRequestCode.Tick += delegate (object s, EventArgs re)
						{
							if(--_counterRegister <= 0)
							{
								TextBlockRegister.Visibility = Visibility.Visible;
								TextBlockRegisterCounter.Visibility = Visibility.Collapsed;
								_timerRegisterRequestCode.Stop();
								_isRegisterRequestCodeSended = false;
								return;
							}
							TextBlockRegisterCounter.Text = string.Format("{0} 秒", _counterRegister);
						};
					}
					// The request runs directly on the UI thread. If it fails, the flag stays
					// false and no cooldown starts, so the link can be clicked again at once.
					BaseModel<object> baseModel = ServiceLogin.SendRegisterCheckCode(userName);
					if(baseModel.IsSuccess)
					{
						_isRegisterRequestCodeSended = true;
					}
					else
					{
						Launcher.ShowErrorMessage(baseModel.Code, baseModel.Msg, "");
						return;
					}
					// Cooldown trace: the counter shows "60 秒", and each one-second tick lowers
					// it. The tick that brings it to 0 stops the timer, shows the link again and
					// clears the sent flag, about 60 seconds later.
					_counterRegister = Const.CheckCodeTimeoutDefault;
					TextBlockRegister.Visibility = Visibility.Collapsed;
					TextBlockRegisterCounter.Visibility = Visibility.Visible;
					TextBlockRegisterCounter.Text = string.Format("{0} 秒", _counterRegister);
					_timerRegisterRequestCode.Start();
					TxtRegisterCode.Focus();
				}
			}
		}

		private void Hyperlink_SendCodeForgotPassword_Click(object sender, RoutedEventArgs e)
		{
			// Same flow as the registration code request, but with the reset-password service and
			// its own timer, counter and flag.
			if(!_isForgotPasswordRequestCodeSended)
			{
				string userName = TxtForgotPasswordUserName.Text;
				string message;
				if(!BusinessHelperLogin.CheckMobile(userName, false, out message))
				{
					ShowMessage(message, "", false);
				}
				else
				{
					if(_timerForgotPasswordRequestCode == null)
					{
						_timerForgotPasswordRequestCode = new DispatcherTimer
						{
							Interval = TimeSpan.FromSeconds(1.0)
						};
						_timerForgotPasswordRequestCode.Tick += delegate (object s, EventArgs re)
						{
							if(--_counterForgotPassword <= 0)
							{
								TextBlockForgotPassword.Visibility = Visibility.Visible;
								TextBlockForgotPasswordCounter.Visibility = Visibility.Collapsed;
								_timerForgotPasswordRequestCode.Stop();
								_isForgotPasswordRequestCodeSended = false;
								return;
							}
							TextBlockForgotPasswordCounter.Text = string.Format("{0} 秒", _counterForgotPassword);
						};
					}
					BaseModel<object> baseModel = ServiceLogin.SendResetPwdCheckCode(userName);
					if(baseModel.IsSuccess)
					{
						_isForgotPasswordRequestCodeSended = true;
					}
					else
					{
						Launcher.ShowErrorMessage(baseModel.Code, baseModel.Msg, "");
						return;
					}
					_counterForgotPassword = Const.CheckCodeTimeoutDefault;
					TextBlockForgotPassword.Visibility = Visibility.Collapsed;
					TextBlockForgotPasswordCounter.Visibility = Visibility.Visible;
					TextBlockForgotPasswordCounter.Text = string.Format("{0} 秒", _counterForgotPassword);
					_timerForgotPasswordRequestCode.Start();
					TxtForgotPasswordCode.Focus();
				}
			}
		}

		private void Hyperlink_ViewPolicy_Click(object sender, RoutedEventArgs e)
		{
			var dialogPolicy = new DialogPolicy
			{
				Owner = this
			};
			// Accepting the policy dialog ticks the agreement box; any other result leaves the box
			// as it was.
			if(dialogPolicy.ShowDialog() == true)
			{
				CheckBoxPolicy.IsChecked = true;
			}
		}

		/// <summary>
		/// Closing is always cancelled and Launcher.Hide(true) is called instead, so the close
		/// button and Close() never close this window.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			Launcher.Hide(true);
			e.Cancel = true;
		}

		/// <summary>
		/// Completes the user name from _savedUserName while the user types under the saved
		/// provider.
		/// </summary>
		private void TxtUserName_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(!_preventUserNameChanged)
			{
				var item = ComboBoxLoginTP.SelectedItem as TpSelectItemModel;
				if(item != null)
				{
					if(item.Id == _savedTp)
					{
						var textChange = e.Changes.FirstOrDefault();
						if(textChange != null && !string.IsNullOrEmpty(_savedUserName))
						{
							string textBoxText = TxtUserName.Text;
							// Example: saved "13800000000", typed "138" with characters added. The
							// box becomes the full name with the last 8 characters selected, so
							// further typing replaces them. The password box gets ten filler
							// characters and IsPasswordAutoSet becomes true, so login sends
							// _savedPassword. Deleting text, or typing something that is not a
							// prefix, clears the password and drops the saved one.
							if(_savedUserName.StartsWith(textBoxText) && textChange.AddedLength > 0)
							{
								TxtUserName.Text = _savedUserName;
								TxtUserName.SelectionStart = textBoxText.Length;
								TxtUserName.SelectionLength = _savedUserName.Length - textBoxText.Length;
								IsPasswordAutoSet = true;
								// Set before each password assignment so
								// TxtPassword_PasswordChanged ignores it.
								_preventPasswordChanged = true;
								TxtPassword.Password = new string(char.MaxValue, _PasswordAutoSetCharCount);
								TxtPassword.SetSelection(_PasswordAutoSetCharCount, 1);
								return;
							}
							IsPasswordAutoSet = false;
							_preventPasswordChanged = true;
							TxtPassword.Password = "";
						}
					}
				}
			}
			else
			{
				_preventUserNameChanged = false;
			}
		}

		/// <summary>
		/// When the user edits an auto-filled password, only what they typed is kept.
		/// </summary>
		private void TxtPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if(!_preventPasswordChanged)
			{
				if(IsPasswordAutoSet)
				{
					string s = TxtPassword.Password;
					int index = -1;
					int length = 0;
					// Finds the first non-filler character and counts all non-filler characters.
					// Example: ten filler characters followed by a typed "a" give index 10 and
					// length 1, so the password becomes "a". If only filler remains, index stays
					// -1 and the box is cleared.
					for(int i = 0; i < s.Length; i++)
					{
						if(s[i] != char.MaxValue)
						{
							if(index == -1)
								index = i;
							length++;
						}
					}

					// Cleared before the password is reassigned, so the PasswordChanged event
					// raised by that assignment passes through without doing anything.
					IsPasswordAutoSet = false;
					if(index != -1)
					{
						TxtPassword.Password = s.Substring(index, length);
						TxtPassword.SetSelection(length, 1);
					}
					else
					{
						TxtPassword.Password = "";
					}
				}
			}
			else
			{
				_preventPasswordChanged = false;
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Runs the startup update check behind the loading mask. It then logs in automatically
		/// when auto-login is enabled and ConfigManager holds both a user name and a password. The
		/// continuation runs on the caller's synchronization context, so this must be called on the
		/// UI thread.
		/// </summary>
		public void Initialize()
		{
			_isLoaded = false;
			LoadingMask.Visibility = Visibility.Visible;
			Task.Factory.StartNew(delegate ()
			{
				// Passing isStartup and force as true skips the CanUpdate gate.
				Update(true, true);
			}, CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current).ContinueWith(delegate (Task t)
			{
				LoadingMask.Visibility = Visibility.Collapsed;
				if(t.Exception?.InnerException != null)
				{
					ShowMessage("更新失败！", "错误：" + t.Exception.InnerException.Message, false);
					Launcher.Shutdown();
				}
				if(ConfigManager.IsAutoLogin && !string.IsNullOrEmpty(ConfigManager.UserName) && !string.IsNullOrEmpty(ConfigManager.Password))
				{
					BtnLogin_Click(null, null);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		//
		// Summary:
		//     使用之前的登录的用户名和密码重新登录
		public void Relogin()
		{
			// Copies the saved credentials and form state from Launcher.LoginWindow into this
			// window, then forces an update check.
			_isRelogin = true;
			_savedTp = Launcher.LoginWindow._savedTp;
			_savedUserName = Launcher.LoginWindow._savedUserName;
			_savedPassword = Launcher.LoginWindow._savedPassword;
			IsPasswordAutoSet = Launcher.LoginWindow.IsPasswordAutoSet;
			// The guards make the two assignments below skip name completion and filler stripping.
			_preventUserNameChanged = true;
			TxtUserName.Text = Launcher.LoginWindow.TxtUserName.Text;
			int length = (TxtUserName.Text?.Length).GetValueOrDefault();
			TxtUserName.Select(length, 1);
			_preventPasswordChanged = true;
			TxtPassword.Password = Launcher.LoginWindow.TxtPassword.Password;
			CheckBoxAutoLogin.IsChecked = Launcher.LoginWindow.CheckBoxAutoLogin.IsChecked;
			CheckBoxPolicy.IsChecked = Launcher.LoginWindow.CheckBoxPolicy.IsChecked;
			CheckUpdateAsync(true);
		}

		/// <summary>
		/// Runs Update on CustomTaskScheduler.Current behind the loading mask; force true skips the
		/// CanUpdate gate. Any exception thrown by Update shows an error and shuts the launcher
		/// down.
		/// </summary>
		internal void CheckUpdateAsync(bool force)
		{
			LoadingMask.Visibility = Visibility.Visible;
			Task.Factory.StartNew(delegate ()
			{
				Update(false, force);
			}, CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current).ContinueWith(delegate (Task t)
			{
				LoadingMask.Visibility = Visibility.Collapsed;
				if(t.Exception?.InnerException != null)
				{
					ShowMessage("更新失败！", "错误：" + t.Exception.InnerException.Message, false);
					Launcher.Shutdown();
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void Update(bool isStartup, bool force)
		{
			// Only timer runs are gated: a startup or forced check always continues, while any
			// other check needs CanUpdate.
			if(!isStartup && !force && !CanUpdate())
			{
				Logger.Log("Update return.", true);
				return;
			}
			Logger.Log("Start Bootstrap.", true);
			// If bootstrap fails, the method returns before the update service is started.
			BaseModel<BootstrapModel> baseModel = ServiceLogin.Bootstrap();
			if(baseModel.IsSuccess)
			{
				BootstrapModel data = baseModel.Data;
				string clientVersion = data.ClientVersion;
				if(!string.IsNullOrEmpty(clientVersion))
				{
					Launcher.ClientVersionFromServer = new Version(clientVersion);
					Logger.Log("ClientVersionFromServer: " + clientVersion, true);
				}
				// ShouldStartUpdateService is set only when the server allows auto start and the
				// local version is not newer than the server's.
				if(data.ClientAutoStart && Launcher.ClientVersion <= Launcher.ClientVersionFromServer)
				{
					Launcher.ShouldStartUpdateService = true;
				}
				Logger.Log("End Bootstrap Succeed.", true);
			}
			else
			{
				Logger.Log("End Bootstrap Failed.", true);
				return;
			}
			Logger.Log(string.Format("Launcher.ClientVersion: {0}", Launcher.ClientVersion), true);
			// Equal versions also take the update path. Only a local version newer than the
			// server's goes straight to starting the update service.
			if(Launcher.ClientVersion <= Launcher.ClientVersionFromServer)
			{
				// When ReadFipsPolicy reports the policy as set: if the process is not running as
				// Administrator it calls Launcher.Restart(true). Otherwise the policy is written
				// as 0 and read again, and the launcher shuts down if it is still set or restarts
				// if it is not.
				if(LauncherUtil.ReadFipsPolicy())
				{
					Logger.Log("CheckFipsPolicy。", true);
					if(!new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
					{
						Launcher.Restart(true);
					}
					LauncherUtil.SetFipsPolicy(0);
					Logger.Log("Restart after set fips policy。", true);
					if(LauncherUtil.ReadFipsPolicy())
					{
						Logger.Log("Shutdown after set fips policy。", true);
						Launcher.Shutdown();
					}
					Launcher.Restart();
				}
				// UpdateHelper receives CanUpdate, a completion callback that hides the progress
				// view and starts the update service, and a progress callback. Both callbacks post
				// to the Dispatcher because they change controls.
				UpdateHelper.Update(isStartup, force, new Func<bool>(Login.CanUpdate), delegate ()
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						DownloadProgress.Visibility = Visibility.Collapsed;
						Launcher.CheckUpdateServiceStarted();
						Launcher.SendMessageToUpdateServiceAsync("Start");
					}));
				}, delegate (int index, int total)
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						MessageMask.Visibility = Visibility.Collapsed;
						DownloadProgress.UpdateProgress(index, total);
						DownloadProgress.Visibility = Visibility.Visible;
					}));
				});
				return;
			}
			// Reached only when the local version is newer than the server's.
			Launcher.CheckUpdateServiceStarted();
			Launcher.SendMessageToUpdateServiceAsync("Start");
		}

		private static bool CanUpdate()
		{
			// Returns true only when Launcher.CurrentWindow exists and is Hidden. A null window,
			// or one that is Visible or Collapsed, gives false, so background updates wait until
			// the current window is hidden.
			Logger.Log(string.Format("Launcher.CurrentWindow?.Visibility: {0}", Launcher.CurrentWindow?.Visibility), true);
			Window currentWindow = Launcher.CurrentWindow;
			return currentWindow != null && currentWindow.Visibility == Visibility.Hidden;
		}

		public static void StartBrowser(string url)
		{
			// Opens the url with the shell's default handler and falls back to IExplore.exe. If
			// that also fails, the exception is logged and reported, not rethrown.
			try
			{
				Process.Start(url);
			}
			catch(Exception)
			{
				try
				{
					Process.Start("IExplore.exe", url);
				}
				catch(Exception ex)
				{
					string exceptionDetails = Logger.GetExceptionDetails(ex);
					Logger.Log(exceptionDetails, true);
					Report.ReportExceptionAsync(exceptionDetails);
				}
			}
		}

		private void BtnLogin_Click(object sender, RoutedEventArgs e)
		{
			// Uses tp 0 when no provider is selected.
			int tp = (ComboBoxLoginTP.SelectedItem as TpSelectItemModel)?.Id ?? 0;
			string userName = TxtUserName.Text;
			string password = TxtPassword.Password;
			string message = "";
			bool isLandaNix;
			var item = ComboBoxLoginTP.SelectedItem as TpSelectItemModel;
			// The Id 0 provider signs in by mobile number, so only it asks for a phone number and
			// runs CheckMobile. Other providers need only a non-blank user name.
			isLandaNix = item != null && item.Id == 0;
			if(string.IsNullOrWhiteSpace(userName))
			{
				if(isLandaNix)
				{
					ShowMessage("请输入手机号码！", "", false);
					return;
				}
				ShowMessage("请输入用户名！", "", false);
				return;
			}
			else if(isLandaNix && !BusinessHelperLogin.CheckMobile(userName, false, out message))
			{
				ShowMessage(message, "", false);
				return;
			}
			else
			{
				// While the filler password is showing, the saved password is sent and the
				// password rules are skipped.
				if(IsPasswordAutoSet)
				{
					password = _savedPassword;
				}
				else if(!BusinessHelperLogin.CheckPassword(password, false, false, out message))
				{
					ShowMessage(message, "", false);
					return;
				}
				// Launcher.HasLogout is reset to 0 with a volatile write before the request is
				// sent.
				Thread.VolatileWrite(ref Launcher.HasLogout, 0);
				LoadingMask.Visibility = Visibility.Visible;
				Task.Factory.StartNew(() => ServiceLogin.Login(tp, userName, password), CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current).ContinueWith(delegate (Task<BaseModel<object>> t)
				{
					LoadingMask.Visibility = Visibility.Collapsed;
					BaseModel<object> baseModel = t.Result;
					if(baseModel.IsSuccess)
					{
						// On success, the auto-login choice, provider, user name and password are
						// stored in the _saved fields and in ConfigManager, which is then saved.
						// This lets the next start refill the form and log in automatically.
						bool isChecked = CheckBoxAutoLogin.IsChecked == true;
						if(isChecked)
						{
							ConfigManager.IsAutoLogin = true;
						}
						else
						{
							ConfigManager.IsAutoLogin = false;
						}
						_savedTp = tp;
						_savedUserName = userName;
						_savedPassword = password;
						ConfigManager.Tp = tp;
						ConfigManager.UserName = userName;
						ConfigManager.Password = password;
						ConfigManager.Save();
						Launcher.SetReportTimer(0);
						if(_isRelogin)
						{
							Launcher.ShowMainWindowCallback();
							return;
						}
						Launcher.ShowMainWindowAndRunApp();
						return;
					}
					Launcher.ShowErrorMessage(baseModel.Code, baseModel.Msg, "");
					return;
				}, TaskScheduler.FromCurrentSynchronizationContext());
				return;
			}
		}

		private void BtnRegister_Click(object sender, RoutedEventArgs e)
		{
			string userName = TxtRegisterUserName.Text;
			string password = TxtRegisterPassword.Password;
			string checkCode = TxtRegisterCode.Text;
			string invitationCode = TxtInvitationCode.Text;
			string message = "";
			// Checks run in order: mobile number, non-blank code, password (CheckPassword's second
			// argument is true here, unlike login), then the policy box. The first failure shows
			// its message and stops.
			if(!BusinessHelperLogin.CheckMobile(userName, false, out message))
			{
				ShowMessage(message, "", false);
				return;
			}
			if(string.IsNullOrWhiteSpace(checkCode))
			{
				ShowMessage("请输入验证码！", "", false);
				return;
			}
			if(!BusinessHelperLogin.CheckPassword(password, true, false, out message))
			{
				ShowMessage(message, "", false);
				return;
			}
			// Only an explicit false blocks; a null value passes.
			if(CheckBoxPolicy.IsChecked == false)
			{
				ShowMessage("请阅读平台协议！", "", false);
				return;
			}
			LoadingMask.Visibility = Visibility.Visible;
			Task.Factory.StartNew(() => ServiceLogin.Register(userName, checkCode, password, invitationCode), CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current).ContinueWith(delegate (Task<BaseModel<object>> t)
			{
				LoadingMask.Visibility = Visibility.Collapsed;
				var baseModel = t.Result;
				// After registration succeeds, the new credentials are copied into the login boxes
				// and login runs at once with them.
				if(baseModel.IsSuccess)
				{
					_isRegisterRequestCodeSended = false;
					ShowMessage("注册成功！", "", true);
					TxtUserName.Text = userName;
					TxtPassword.Password = password;
					SetLoginMode(LoginWindowMode.Login);
					BtnLogin_Click(null, null);
					return;
				}
				Launcher.ShowErrorMessage(baseModel.Code, baseModel.Msg, "");
				return;
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}
		private void BtnForgotPassword_Click(object sender, RoutedEventArgs e)
		{
			string userName = TxtForgotPasswordUserName.Text;
			string password = TxtForgotPasswordPassword.Password;
			string checkCode = TxtForgotPasswordCode.Text;
			string message = "";
			// Same checks as registration without the policy box. On success, the login panel is
			// shown with empty fields.
			if(!BusinessHelperLogin.CheckMobile(userName, false, out message))
			{
				ShowMessage(message, "", false);
				return;
			}
			if(string.IsNullOrWhiteSpace(checkCode))
			{
				ShowMessage("请输入验证码！", "", false);
				return;
			}
			if(!BusinessHelperLogin.CheckPassword(password, true, false, out message))
			{
				ShowMessage(message, "", false);
				return;
			}
			LoadingMask.Visibility = Visibility.Visible;
			Task.Factory.StartNew(() => ServiceLogin.ResetPassword(userName, checkCode, password), CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current).ContinueWith(delegate (Task<BaseModel<object>> t)
			{
				LoadingMask.Visibility = Visibility.Collapsed;
				BaseModel<object> baseModel = t.Result;
				if(baseModel.IsSuccess)
				{
					_isForgotPasswordRequestCodeSended = false;
					ShowMessage("密码重置成功！", "", true);
					SetLoginMode(LoginWindowMode.Login);
					TxtUserName.Text = "";
					TxtPassword.Password = "";
					return;
				}
				Launcher.ShowErrorMessage(baseModel.Code, baseModel.Msg, "");
				return;
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void Hyperlink_ForgotPasswordBackToLogin_Click(object sender, RoutedEventArgs e)
		{
			SetLoginMode(LoginWindowMode.Login);
		}

		private void ComboBoxLoginTP_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var tpSelectItemModel = ComboBoxLoginTP.SelectedItem as TpSelectItemModel;
			if(tpSelectItemModel != null)
			{
				// Saved credentials are refilled only when the selected provider matches the one
				// they were saved under; any other provider clears both boxes.
				if(tpSelectItemModel.Id == _savedTp && !string.IsNullOrEmpty(_savedUserName))
				{
					TxtUserName.Text = _savedUserName;
					TxtPassword.Password = _savedPassword;
				}
				else
				{
					ClearUserNameAndPassword();
				}
				// The Id 0 provider asks for a mobile number; the others ask for a user name.
				SetWatermark(tpSelectItemModel.Id == 0);
				TxtUserName.Focus();
				TxtUserName.Select((TxtUserName.Text?.Length).GetValueOrDefault(), 1);
				return;
			}
			ClearUserNameAndPassword();
		}

		private void SetWatermark(bool isLandaNix)
		{
			if(isLandaNix)
			{
				TxtUserName.Watermark = "请输入手机号码";
				return;
			}
			TxtUserName.Watermark = "请输入用户名";
		}

		private void ClearUserNameAndPassword()
		{
			TxtUserName.Text = "";
			TxtPassword.Password = "";
		}

	}
}
