/*
 * Shows a modal WPF window that compares the drawing's unit with the Quadri unit and lets the user
 * proceed or cancel. The constructor turns both units into display text through the overloaded
 * GetUnitText helpers and sets a simple view model as DataContext. The buttons set DialogResult,
 * which the explicit IUnitValidationForm.ShowDialog passes back to the caller.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Cyvovo.Novapoint.Service;
using System.Windows;
using System.Windows.Controls;

namespace Civil3DConnect.UI
{
    internal partial class UnitValidationForm : Window, IUnitValidationForm
    {
        public UnitValidationForm(UnitsValue c3dUnit, UnitSystemQuadri quadriUnit) 
            : base()
        {
            InitializeComponent();
            DataContext = new UnitValidationViewModel()
            {
                C3DsUnit = GetUnitText(c3dUnit),
                QuadriUnit = GetUnitText(quadriUnit),
            };
        }

        #region Helpers
        /// <summary>
        /// Meters, international feet and US survey feet map to resource texts; any other AutoCAD
        /// unit shows its enum name.
        /// </summary>
        private string GetUnitText(UnitsValue c3dUnit)
        {
            switch(c3dUnit)
            {
                case UnitsValue.Meters:
                    return Properties.Resources.UnitMetric;
                case UnitsValue.Feet:
                    return Properties.Resources.UnitInterFeet;
                case UnitsValue.USSurveyFeet:
                    return Properties.Resources.UnitSurveyFeet;
            }
            return c3dUnit.ToString();
        }
        /// <summary>
        /// SI maps to metric whatever the foot type is. US with any other foot type falls back to
        /// the unit system's name.
        /// </summary>
        private string GetUnitText(UnitSystemQuadri quadriUnit)
        {
            if(UnitSystem.SI == quadriUnit.UnitSystem)
            {
                return Properties.Resources.UnitMetric;
            } else if (UnitSystem.US == quadriUnit.UnitSystem &&
                FootType.InternationalFoot == quadriUnit.FootType)
            {
                return Properties.Resources.UnitInterFeet;
            }
            else if (UnitSystem.US == quadriUnit.UnitSystem &&
                FootType.USSurveyFoot == quadriUnit.FootType)
            {
                return Properties.Resources.UnitSurveyFeet;
            }
            return quadriUnit.UnitSystem.ToString();
        }
        #endregion

        #region Event handlers
        private void ImportExportAnywayClick(object sender, RoutedEventArgs e)
        {
            // True means the user chose to import or export anyway. The cancel button, or closing
            // the window any other way, gives false.
            DialogResult = true;
            this.Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
        #endregion

        bool? IUnitValidationForm.ShowDialog()
        {
            return ShowDialog();
        }
    }

    /// <summary>
    /// Plain properties without change notification, so the values set at construction are the ones
    /// displayed.
    /// </summary>
    internal class UnitValidationViewModel
    {
        public string C3DsUnit { get; set; }
        public string QuadriUnit { get; set; }
    }
}
