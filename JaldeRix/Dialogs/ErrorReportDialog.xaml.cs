/*
 * Shows a crash report for an unhandled dispatcher exception. HandleCrash keeps the event and
 * marks it handled, and the save button later writes the exception chain from that event to an XML
 * file the user picks, so HandleCrash must run before saving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Reflection;
using Microsoft.Win32;
using VelriBex;

namespace JaldeRix.Dialogs
{
	/// <summary>
	/// Interaction logic for ErrorReportDialog.xaml
	/// </summary>
	public partial class ErrorReportDialog : PritaraDialog
	{
		DispatcherUnhandledExceptionEventArgs crashException;

		public ErrorReportDialog()
		{
			InitializeComponent();
		}

		public void HandleCrash(DispatcherUnhandledExceptionEventArgs e)
		{
			crashException = e;
			// Marking the event handled stops WPF's default handling, which would otherwise end
			// the application.
			e.Handled = true;
		}

		void WriteCrashData()
		{
			Exception ex = crashException.Exception;
			try
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.DefaultExt = "iricrash";
				saveFileDialog.Filter = "Crash log files (*.iricrash)|*.iricrash";
				saveFileDialog.FilterIndex = 1;
				
				// ShowDialog returns a nullable bool, so cancelling or closing the picker writes
				// nothing.
				if (saveFileDialog.ShowDialog() == true)
				{
					Assembly a = Assembly.GetExecutingAssembly();

					XDocument x = new XDocument();
					XElement root = new XElement("PritaraCrashLog");
					// The assembly object becomes text through its ToString, which is its full
					// name.
					root.Add(new XElement("Assembly", a));
					XElement exceptionX = new XElement("Exception");
					root.Add(exceptionX);
					// Each inner exception nests inside its outer one's element, so one inner
					// exception gives Exception holding Message, StackTrace and a child Exception.
					while (ex != null)
					{
						exceptionX.Add(new XElement("Message", ex.Message));
						exceptionX.Add(new XElement("StackTrace", ex.StackTrace));
						ex = ex.InnerException;
						if (ex != null)
						{
							XElement x1 = new XElement("Exception");
							exceptionX.Add(x1);
							exceptionX = x1;
						}
					}
					x.Add(root);
					x.Save(saveFileDialog.FileName);
				}
			}
			catch (Exception x)
			{
				MessageBox.Show("Recording crash failed: " + x.Message);
				crashException.Handled = true;
			}
		}

		private void buttonSaveLog_Click(object sender, RoutedEventArgs e)
		{
			WriteCrashData();
		}

		private void buttonQuit_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}
	}
}
