using System.Windows;

namespace Civil3DConnect.UI
{
    /// <summary>
    /// Shows the WPF message box; callers reach it through IMessageBox, so unit tests can replace it.
    /// </summary>
    internal class MessageBox : IMessageBox
    {
        public MessageBoxResult Show(string messageBoxText)
        {
            return System.Windows.MessageBox.Show(messageBoxText);
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(messageBoxText, caption, button);
        }
    }
}
