/*
 * WPF dialog that edits a clone of the connector settings, so the caller's object stays unchanged
 * until it reads Settings after an OK result.
 */
using System.Windows;
using System.Windows.Controls;
using Brimeto.Quadri.ConnectorCommon.UI.Utilities;

namespace Civil3DConnect.UI
{
    internal partial class SettingsForm : Window, ISettingsForm
    {
        private readonly IWindowsUtilities _windowsUtilities;

        public SettingsForm(IWindowsUtilities windowsUtilities, QuadriConnectorSettings settings)
        {
            _windowsUtilities = windowsUtilities;
            InitializeComponent();
            // Bindings write into this copy; cancelling simply discards it.
            DataContext = (QuadriConnectorSettings) settings.Clone();

            Loaded += SettingsForm_Loaded;
        }

        public QuadriConnectorSettings Settings => (QuadriConnectorSettings)DataContext;

        private void SettingsForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Done once the window has loaded rather than in the constructor.
            _windowsUtilities.HideControlBox(this);
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // True marks the dialog as accepted for a ShowDialog caller, which then reads
            // Settings.
            DialogResult = true;
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
