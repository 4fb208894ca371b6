/*
 * Abstracts a unit validation dialog whose ShowDialog returns a nullable result.
 */
using System.Windows;

namespace Civil3DConnect.UI
{
    internal interface IUnitValidationForm
    {
        bool? ShowDialog();
    }
}
