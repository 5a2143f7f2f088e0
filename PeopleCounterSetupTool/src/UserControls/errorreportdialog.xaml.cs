using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using System.Xml;
using System.Collections;
using System.Reflection;
using Microsoft.Win32;
using Translations.Resources;

namespace PeopleCounterSetupTool.UserControls
{
  /// <summary>
  /// Displays exception information when the setup tool encounters the unexpected.
  /// </summary>
  public partial class ErrorReportDialog : UserControl 
  {
    DispatcherUnhandledExceptionEventArgs crashException;

    public ErrorReportDialog()
    {
      InitializeComponent();
    }


    /// <summary>
    /// Sets the text of the textbox_ErrorReport control so that the user knows what is going on
    /// </summary>
    private void SetErrorText( string text )
    {
        textboxErrorReport.Text = text;
    }

    private void SetFilenameInfo( string text )
    {
      textboxFilenameInfo.Text = text;
    }

    /// <summary>
    /// Sets the buttonRelaunch.Is Enabled property so that the button can be used to restart the configuration tool
    /// </summary>
    /// <param name="enable">If true, the Relaunch button is enabled, if false, the Relaunch button is disabled</param>
    private void SetRelaunchButtonEnable( bool enable )
    {
        buttonRelaunch.IsEnabled = enable;
        buttonRelaunch.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// This method is called after the main window couldn't handle the exception and the IsHandled flag wasn't set by
    /// the main window. This method takes the unhandled exception, flags it as handled and shows the error report
    /// text on the screen
    /// </summary>
    /// <param name="e">The unhandled exception</param>
    public void HandleCrash( DispatcherUnhandledExceptionEventArgs e )
    {
      this.crashException = e;

      string textFilename = Translations.Resources.Translations.ERROR_EMAIL_UNBRANDED;
      SetErrorText(Translations.Resources.Translations.ERROR_SAVING_REPORT);
      SetFilenameInfo(textFilename);
      buttonRelaunch.Visibility     = Visibility.Hidden;
      // Marking the event handled stops the dispatcher from tearing the application down while the
      // dialog is shown.
      e.Handled = true;
    }

    private void WriteCrashData()
    {
      // Kept as the walk cursor: each pass of the loop below moves it to InnerException, so the
      // outermost error is written first.
      Exception ex = crashException.Exception;
      try
      {
        //Write out the crash file so the user can send to customer service and it can let us know what caused the crash to be thrown.
        var dlg = new SaveFileDialog();
        dlg.DefaultExt = "iricrash";
        dlg.Filter = "Crash log files (*.iricrash)|*.iricrash";
        dlg.FilterIndex = 1;
        // ShowDialog returns a nullable bool; a cancelled or closed dialog gives false or null,
        // and nothing is reported.
        if (dlg.ShowDialog().GetValueOrDefault() == true)
        {
          using (Stream file = dlg.OpenFile())
          {
            using (XmlWriter xml = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
            {

              Assembly assembly            = Assembly.GetExecutingAssembly();
              // FullName reads "Name, Version=x.y.z.w, Culture=..., PublicKeyToken=...", so
              // element 1 is " Version=x.y.z.w" with its leading space.
              string[] fullassemblyname    = assembly.FullName.Split(',');
              xml.WriteStartElement("CrashReport");
              xml.WriteAttributeString("Version", fullassemblyname[1]);
              xml.WriteStartElement("Platform"); 
              xml.WriteString("WPF");
              xml.WriteEndElement();
              // Writes one ExceptionData element per exception in the chain, e.g. an error with
              // one inner error gives two elements.
              while (ex != null)
              {
                xml.WriteStartElement("ExceptionData");
                xml.WriteStartElement("Message"); 
                xml.WriteValue(ex.Message);
                xml.WriteEndElement();
                xml.WriteStartElement("StackTrace");
                xml.WriteValue(ex.StackTrace);
                xml.WriteEndElement();
                // Data keys become element names, so a key that is not a valid XML name makes
                // WriteStartElement throw and the catch below reports the failure.
                if (ex.Data != null && ex.Data.Count > 0)
                {
                  xml.WriteStartElement("AdditionalData");
                  foreach (DictionaryEntry entry in ex.Data)
                  {
                    xml.WriteStartElement(entry.Key.ToString());
                    // Null values still produce an empty element so the key is recorded.
                    if (entry.Value != null)
                      xml.WriteString(entry.Value.ToString());
                    xml.WriteEndElement();
                  }
                  xml.WriteEndElement();
                }
                xml.WriteEndElement();
                ex = ex.InnerException;
              }
              xml.WriteEndElement();
              xml.WriteEndDocument();
              xml.Flush();
            }
          }
        }
        else return;
      }
      catch (Exception ex2)
      {
        SetErrorText(Translations.Resources.Translations.ERROR_RECORD_CRASH_FAILED + ": " + ex2.Message);
        SetRelaunchButtonEnable(true);
        crashException.Handled = true;
        return;
      }
      SetErrorText(Translations.Resources.Translations.ERROR_SUCCESS_UNBRANDED);
      SetRelaunchButtonEnable(true);
    }


    #region Event Handlers
    private void buttonRelaunch_Click(object sender, RoutedEventArgs e)
    {
      System.Diagnostics.Process.Start(Assembly.GetEntryAssembly().Location);
      Application.Current.Shutdown();
    }

    private void buttonSaveLog_Click( object sender, RoutedEventArgs e )
    {
      //Write out the crash file so the user can send to customer service and it can let us know what caused the crash to be thrown.
      WriteCrashData();
    }
    #endregion
  }
}
