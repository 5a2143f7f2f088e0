using JaldeRix;
using PeopleCounterSetupTool.Converters;
using PeopleCounterSetupTool.UserControls;
using PeopleCounterSetupTool.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace PeopleCounterSetupTool.UserControlsPort
{
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public class Advanced : UserControl, IComponentConnector, IStyleConnector
	{
		private bool advancedOpen;

		private bool m_wizardOpen;

		private AdvancedViewModel m_viewModel;

		internal Grid gridAdvanced;

		internal Border canvasBackground;

		internal TextBlock textboxPathMap;

		internal CheckBox checkboxPathMap;

		internal TextBlock textboxGrouping;

		internal Slider GroupingSlider;

		internal TextBlock textboxCoupleCounting;

		internal CheckBox checkboxCoupleCounting;

		internal TextBlock textboxSuperMarket;

		internal CheckBox checkboxSuperMarket;

		internal CountModeControl countModeControl;

		internal TextBlock textboxAntiGhost;

		internal CheckBox checkboxAntiGhost;

		internal ProcessControl ProcessControl;

		internal Button buttonAdvanced;

		private bool _contentLoaded;

		public bool WizardOpen
		{
			get
			{
				return this.m_wizardOpen;
			}
			set
			{
				this.m_wizardOpen = value;
			}
		}

		internal AdvancedViewModel ViewModel
		{
			get
			{
				return this.m_viewModel;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Advanced ViewModel");
				}
				this.m_viewModel = value;
				base.DataContext = this.m_viewModel;
				this.m_viewModel.SetSettingsCompleteEvent += delegate(bool b)
				{
					this.ProcessControl.EndProcess();
				};
				this.m_viewModel.SetSettingsProgressEvent += delegate(int percent)
				{
					this.ProcessControl.UpdateProgress(percent);
				};
			}
		}

		public Advanced()
		{
			this.InitializeComponent();
			this.countModeControl.CountModeChangedEvent += delegate
			{
				this.WriteData();
			};
		}

		private void btnResetPathMap_Click(object sender, RoutedEventArgs e)
		{
			this.m_viewModel.ResetPathMap();
		}

		private void buttonAdvanced_Click(object sender, RoutedEventArgs e)
		{
			this.ViewModel.Opening();
			this.ProcessControl.EndProcess();
			if (!this.advancedOpen)
			{
				((Storyboard)base.Resources["openAdvanced"]).Begin();
				this.advancedOpen = true;
				return;
			}
			((Storyboard)base.Resources["closeAdvanced"]).Begin();
			this.advancedOpen = false;
		}

		public void ForceDialogClose()
		{
			if (this.advancedOpen)
			{
				this.ViewModel.Opening();
				this.ProcessControl.EndProcess();
				((Storyboard)base.Resources["closeAdvanced"]).Begin();
				this.advancedOpen = false;
			}
		}

		private void WriteData()
		{
			if (!this.WizardOpen && this.advancedOpen)
			{
				this.ProcessControl.StartProcess(Translations.Resources.Translations.UPLOAD_PROGRAM);
				this.ViewModel.SetSettings();
			}
		}

		private void HorizontalTrackLargeChangeDecreaseRepeatButton_Click(object sender, RoutedEventArgs e)
		{
			this.WriteData();
		}

		private void HorizontalTrackLargeChangeIncreaseRepeatButton_Click(object sender, RoutedEventArgs e)
		{
			this.WriteData();
		}

		private void checkboxAntiGhost_Click(object sender, RoutedEventArgs e)
		{
			this.WriteData();
		}

		private void checkboxCoupleCounting_Click(object sender, RoutedEventArgs e)
		{
			this.WriteData();
		}

		private void checkboxSuperMarket_Click(object sender, RoutedEventArgs e)
		{
			this.WriteData();
		}

		private void OnDragComplete(object sender, DragCompletedEventArgs e)
		{
			this.WriteData();
		}

		public void checkDiscriminationSlider()
		{
			if (this.ViewModel != null)
			{
				if (this.ViewModel.DiscPreset == 0)
				{
					this.GroupingSlider.IsEnabled = false;
					return;
				}
				this.GroupingSlider.IsEnabled = true;
			}
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri resourceLocator = new Uri("/PeopleCounterSetupTool;component/advanced.xaml", UriKind.Relative);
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
			case 4:
				this.gridAdvanced = (Grid)target;
				return;
			case 5:
				this.canvasBackground = (Border)target;
				return;
			case 6:
				this.textboxPathMap = (TextBlock)target;
				return;
			case 7:
				this.checkboxPathMap = (CheckBox)target;
				return;
			case 8:
				this.textboxGrouping = (TextBlock)target;
				return;
			case 9:
				this.GroupingSlider = (Slider)target;
				return;
			case 10:
				this.textboxCoupleCounting = (TextBlock)target;
				return;
			case 11:
				this.checkboxCoupleCounting = (CheckBox)target;
				this.checkboxCoupleCounting.Click += new RoutedEventHandler(this.checkboxCoupleCounting_Click);
				return;
			case 12:
				this.textboxSuperMarket = (TextBlock)target;
				return;
			case 13:
				this.checkboxSuperMarket = (CheckBox)target;
				this.checkboxSuperMarket.Click += new RoutedEventHandler(this.checkboxSuperMarket_Click);
				return;
			case 14:
				this.countModeControl = (CountModeControl)target;
				return;
			case 15:
				this.textboxAntiGhost = (TextBlock)target;
				return;
			case 16:
				this.checkboxAntiGhost = (CheckBox)target;
				this.checkboxAntiGhost.Click += new RoutedEventHandler(this.checkboxAntiGhost_Click);
				return;
			case 17:
				((Button)target).Click += new RoutedEventHandler(this.btnResetPathMap_Click);
				return;
			case 18:
				this.ProcessControl = (ProcessControl)target;
				return;
			case 19:
				this.buttonAdvanced = (Button)target;
				this.buttonAdvanced.Click += new RoutedEventHandler(this.buttonAdvanced_Click);
				return;
			}
			this._contentLoaded = true;
		}

		[DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
		void IStyleConnector.Connect(int connectionId, object target)
		{
			int num = connectionId;
			switch (num)
			{
			case 1:
				((RepeatButton)target).Click += new RoutedEventHandler(this.HorizontalTrackLargeChangeDecreaseRepeatButton_Click);
				return;
			case 2:
				((RepeatButton)target).Click += new RoutedEventHandler(this.HorizontalTrackLargeChangeIncreaseRepeatButton_Click);
				return;
			case 3:
				((Thumb)target).DragCompleted += new DragCompletedEventHandler(this.OnDragComplete);
				return;
			}
		}
	}
}
