/*
 * On load, the window shows the stored silent-print setting and the device id; each checkbox click
 * writes the new setting back.
 */
using System;
using System.Windows;

namespace LorsaLin.AppAssistClient
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The setting is stored as text. Only text that bool.TryParse reads as true, such
                // as "True", ticks the box.
                SilentPrintCheckBox.IsChecked = bool.TryParse(ConfigurationWrapperDSL.GetConfiguration().SilentPrintEnabled, out bool isEnabled) && isEnabled;
                DeviceIdTextBox.Text = MachineInfoDSL.GetDeviceId();
            }
            catch (Exception ex)
            {
                // If reading the configuration throws, the device id is not fetched and the
                // exception details appear instead.
                ErrorTextBlock.Text = ExceptionDSL.Instance.GetExceptionDetails(ex);
            }
        }

        private void SilentPrintCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null (indeterminate) checkbox state is saved as disabled.
                ConfigurationWrapperDSL.UpdateSlientPrint(SilentPrintCheckBox.IsChecked == true);
            }
            catch (Exception ex)
            {
                ErrorTextBlock.Text = ExceptionDSL.Instance.GetExceptionDetails(ex);
            }
        }
    }
}
