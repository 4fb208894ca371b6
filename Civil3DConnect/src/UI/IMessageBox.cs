using System.Windows;

namespace Civil3DConnect.UI
{
    /// <summary>
    /// Wrapper interface for System.Windows.MessageBox for unit test.
    /// </summary>
    internal interface IMessageBox
    {
        /// <summary>
        /// Wrapping the message box lets unit tests replace it.
        /// </summary>
        MessageBoxResult Show(string messageBoxText);
        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button);
    }
}
