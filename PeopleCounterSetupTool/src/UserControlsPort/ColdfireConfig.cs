using JaldeRix;
using PeopleCounterSetupTool.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Shapes;

namespace PeopleCounterSetupTool.UserControlsPort
{
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public class ColdfireConfig : UserControl, IComponentConnector
	{
		public delegate void DialogClosed();

		private enum ColdfireConfigState
		{
			OPENING,
			PROGRAMING
		}

		public bool modelOpen;

		private ColdfireConfigViewModel m_viewModel;

		private ProcessControlButton OKButton;

		private ProcessControlButton RetryButton;

		private ProcessControlButton CloseButton;

		private ColdfireConfig.ColdfireConfigState m_configState;

		internal Grid LayoutRoot;

		internal Grid IPConfig;

		internal Rectangle BkgndShadow_Copy;

		internal Rectangle BkgndTop_Copy;

		internal Path MiniHeaderSolid_Copy;

		internal Path MiniHeaderGlass_Copy;

		internal TextBlock MiniHeaderText_Copy;

		internal Path MiniHeaderLine_Copy;

		internal Button Program;

		internal Button Close;

		internal CheckBox UseDHCP;

		internal TextBox IP;

		internal TextBox Subnet;

		internal TextBox Gateway;

		internal PasswordControl passwordControl;

		internal Canvas modal;

		internal ProcessControl ProcessControl;

		private bool _contentLoaded;

		public event ColdfireConfig.DialogClosed DialogClosedEvent;

		internal ColdfireConfigViewModel ViewModel
		{
			get
			{
				return this.m_viewModel;
			}
			set
			{
				this.m_viewModel = value;
				base.DataContext = this.m_viewModel;
				this.m_viewModel.GetColdfireSettingsCompleteEvent += new ColdfireConfigViewModel.GetColdfireSettingsCompleteDeletegate(this.GetColdfireSettingsComplete);
				this.m_viewModel.GetColdfireSettingsProgressEvent += new ColdfireConfigViewModel.GetColdfireSettingsProgressDelegate(this.GetColdfireSettingsProgress);
				this.m_viewModel.SetColdfireSettingsCompleteEvent += new ColdfireConfigViewModel.SetColdfireSettingsCompleteDeletegate(this.SetColdfireSettingsComplete);
				this.m_viewModel.SetColdfireSettingsProgressEvent += new ColdfireConfigViewModel.SetColdfireSettingsProgressDelegate(this.SetColdfireSettingsProgress);
			}
		}

		public ColdfireConfig()
		{
			this.InitializeComponent();
			this.OKButton = new ProcessControlButton();
			this.OKButton.ButtonText = "OK";
			this.OKButton.ProcessControlButtonEvent += delegate
			{
			};
			this.OKButton.CloseOnClick = true;
			this.RetryButton = new ProcessControlButton();
			this.RetryButton.ButtonText = "Retry";
			this.RetryButton.ProcessControlButtonEvent += delegate
			{
				this.ProcessRetry();
			};
			this.CloseButton = new ProcessControlButton();
			this.CloseButton.ButtonText = "Close";
			this.CloseButton.CloseOnClick = true;
			this.CloseButton.ProcessControlButtonEvent += delegate
			{
				this.ProcessClose();
			};
		}

		private void ProcessClose()
		{
			if (this.DialogClosedEvent != null)
			{
				this.DialogClosedEvent();
			}
		}

		private void ProcessRetry()
		{
			switch (this.m_configState)
			{
			case ColdfireConfig.ColdfireConfigState.OPENING:
				this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
				this.m_viewModel.GetColdfireSettings();
				break;
			case ColdfireConfig.ColdfireConfigState.PROGRAMING:
				this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
				this.m_viewModel.SetColdfireSettings();
				return;
			default:
				return;
			}
		}

		private void GetColdfireSettingsComplete(bool pass)
		{
			if (pass)
			{
				this.IPConfig.Visibility = Visibility.Visible;
				this.ProcessControl.EndProcess();
				return;
			}
			this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_OPENING_FAILED, this.RetryButton, this.CloseButton);
		}

		private void SetColdfireSettingsComplete(bool pass)
		{
			if (pass)
			{
				this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_PASSED, this.OKButton, null);
				this.modal.Visibility = Visibility.Collapsed;
				return;
			}
			this.ProcessControl.EndProcess(Translations.Resources.Translations.UPLOAD_PROGRAM_FAILED, this.RetryButton, this.CloseButton);
		}

		private void GetColdfireSettingsProgress(int percent)
		{
			this.ProcessControl.UpdateProgress(percent);
		}

		private void SetColdfireSettingsProgress(int percent)
		{
			this.ProcessControl.UpdateProgress(percent);
		}

		public void OpenColdfireConfigDialog()
		{
			this.Visibility = Visibility.Visible;
			this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_OPENING);
			this.m_configState = ColdfireConfig.ColdfireConfigState.OPENING;
			this.m_viewModel.GetColdfireSettings();
		}

		private void CloseClicked(object sender, RoutedEventArgs e)
		{
			string message = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_PROGRAM;
			string text = Translations.Resources.Translations.CONFIG_DIALOG_MESSAGEBOX_CLOSE;
			if (this.m_viewModel.NeedsProgramming)
			{
				this.ViewModel.ShowMessageBox(message + Environment.NewLine + Environment.NewLine + text, MessageBoxButton.OKCancel, false, delegate(object o, MessageBoxResult r)
				{
					if (r == MessageBoxResult.OK)
					{
						this.IPConfig.Visibility = Visibility.Collapsed;
						this.Visibility = Visibility.Collapsed;
						this.m_viewModel.ClearProgrammedFlag();
						if (this.DialogClosedEvent != null && this.Visibility == Visibility.Collapsed)
						{
							this.DialogClosedEvent();
						}
					}
				});
				return;
			}
			this.Visibility = Visibility.Collapsed;
			this.IPConfig.Visibility = Visibility.Collapsed;
			if (this.DialogClosedEvent != null && this.Visibility == Visibility.Collapsed)
			{
				this.DialogClosedEvent();
			}
		}

		private void ProgramClicked(object sender, RoutedEventArgs e)
		{
			bool? isChecked = this.UseDHCP.IsChecked;
			if (isChecked.GetValueOrDefault() && isChecked.HasValue)
			{
				this.m_viewModel.UseDHCP = new bool?(true);
				this.m_viewModel.NeedsProgramming = true;
				this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
				this.modal.Visibility = Visibility.Visible;
				this.m_configState = ColdfireConfig.ColdfireConfigState.PROGRAMING;
				this.m_viewModel.SetColdfireSettings();
				return;
			}
			if (this.passwordControl.ChangePassword())
			{
				this.m_viewModel.UseDHCP = new bool?(false);
				this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
				this.modal.Visibility = Visibility.Visible;
				this.m_configState = ColdfireConfig.ColdfireConfigState.PROGRAMING;
				this.m_viewModel.SetColdfireSettings();
				return;
			}
			this.ViewModel.ShowMessageBox("Passwords do not match!");
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri resourceLocator = new Uri("/PeopleCounterSetupTool;component/coldfireconfig.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			int num = connectionId;
			switch (num)
			{
			case 1:
				this.LayoutRoot = (Grid)target;
				return;
			case 2:
				this.IPConfig = (Grid)target;
				return;
			case 3:
				this.BkgndShadow_Copy = (Rectangle)target;
				return;
			case 4:
				this.BkgndTop_Copy = (Rectangle)target;
				return;
			case 5:
				this.MiniHeaderSolid_Copy = (Path)target;
				return;
			case 6:
				this.MiniHeaderGlass_Copy = (Path)target;
				return;
			case 7:
				this.MiniHeaderText_Copy = (TextBlock)target;
				return;
			case 8:
				this.MiniHeaderLine_Copy = (Path)target;
				return;
			case 9:
				this.Program = (Button)target;
				this.Program.Click += new RoutedEventHandler(this.ProgramClicked);
				return;
			case 10:
				this.Close = (Button)target;
				this.Close.Click += new RoutedEventHandler(this.CloseClicked);
				return;
			case 11:
				this.UseDHCP = (CheckBox)target;
				return;
			case 12:
				this.IP = (TextBox)target;
				return;
			case 13:
				this.Subnet = (TextBox)target;
				return;
			case 14:
				this.Gateway = (TextBox)target;
				return;
			case 15:
				this.passwordControl = (PasswordControl)target;
				return;
			case 16:
				this.modal = (Canvas)target;
				return;
			case 17:
				this.ProcessControl = (ProcessControl)target;
				return;
			}
			this._contentLoaded = true;
		}
	}
}
