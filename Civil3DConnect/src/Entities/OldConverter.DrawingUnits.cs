/*
 * Reads the active Civil 3D document's drawing unit setting, maps its numeric code to an AutoCAD
 * unit and stores in shared fields that unit and the factor from it to meters.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Civil3DConnect.Entities
{
    partial class OldConverter
    {
        private void GetDrawingUnitValue()
        {
            // Codes 26 to 29, and any code without a case, leave _drawingUnit unchanged, so the
            // scale below uses whatever value it already held.
            switch ((int)CivilApplication
                        .ActiveDocument
                        .Settings
                        .DrawingSettings
                        .UnitZoneSettings.DrawingUnits)
            {
                case 2: _drawingUnit = UnitsValue.Meters; break;
                case 30: _drawingUnit = UnitsValue.Feet; break;
                case 31: _drawingUnit = UnitsValue.Inches; break;
                case 23: _drawingUnit = UnitsValue.Decimeters; break;
                case 24: _drawingUnit = UnitsValue.Centimeters; break;
                case 25: _drawingUnit = UnitsValue.Millimeters; break;
                case 26: break;
                case 27: break;
                case 28: break;
                case 29: break;
            }

            // For millimeters this yields 0.001, so multiplying a drawing length by _scale gives
            // meters.
            _scale = UnitsConverter.GetConversionFactor(_drawingUnit, UnitsValue.Meters);
        }
    }
}
