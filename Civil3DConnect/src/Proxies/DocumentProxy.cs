/*
 * Wraps an AutoCAD document and turns Civil 3D ambient precision settings into decimal counts and
 * .NET number format strings for a unit type. GetNumberFormat builds on GetNumberOfDecimal, which
 * reads the active Civil document's settings. When those settings or the chosen unit's precision
 * are missing, it falls back to the drawing's LUPREC value.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using static Autodesk.Civil.Settings.SettingsAmbient;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class DocumentProxy : IDocumentProxy
    {
        public Document BackingDocument { get; }

        public IDatabaseProxy Database => new DatabaseProxy(this.BackingDocument.Database);

        public object ImplementedDocument => this.BackingDocument;

        /// <summary>
        /// The returned lock stays in force until the caller disposes it, so wrap it in a using
        /// block around any changes to the drawing.
        /// </summary>
        public IDisposable LockDocument()
        {
            return this.BackingDocument.LockDocument();
        }

        public DocumentProxy(Document document)
        {
            this.BackingDocument = document;
        }

        /// <summary>
        ///  doc is Civil3D document here, from Civil Doc = CivilApplication.ActiveDocument; Get the Precision settings for Civil 3D, like distance, northing, elevation, etc
        /// </summary>
        public int GetNumberOfDecimal(CivilUnitType unitType)
        {
            // Precision comes from whichever Civil document is active, not from BackingDocument.
            // Only the fallback reads this proxy's own database.
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            // Any missing link in this null-conditional chain yields null settings rather than an
            // exception.
            var settings = civilDoc?.Settings?.DrawingSettings?.AmbientSettings;

            if (null == settings)
            {
                // Luprec is the drawing's linear unit precision, the number of decimal places
                // AutoCAD shows for lengths.
                return this.BackingDocument.Database.Luprec;
            }

            Autodesk.Civil.PropertyInt propertyInt = null;

            // Each unit type maps to its own ambient precision property, and a value outside these
            // cases leaves propertyInt null. For example, Elevation with an ambient precision of 2
            // returns 2.
            switch (unitType)
            {
                case CivilUnitType.Unitless:
                    propertyInt = settings.Unitless.Precision;
                    break;
                case CivilUnitType.Time:
                    propertyInt = settings.Time.Precision;
                    break;
                case CivilUnitType.Distance:
                    propertyInt = settings.Distance.Precision;
                    break;
                case CivilUnitType.Dimension:
                    propertyInt = settings.Dimension.Precision;
                    break;
                case CivilUnitType.Coordinate:
                    propertyInt = settings.Coordinate.Precision;
                    break;
                case CivilUnitType.GridCoordinate:
                    propertyInt = settings.GridCoordinate.Precision;
                    break;
                case CivilUnitType.Elevation:
                    propertyInt = settings.Elevation.Precision;
                    break;
                case CivilUnitType.Area:
                    propertyInt = settings.Area.Precision;
                    break;
                case CivilUnitType.Volume:
                    propertyInt = settings.Volume.Precision;
                    break;
                case CivilUnitType.Speed:
                    propertyInt = settings.Speed.Precision;
                    break;
                case CivilUnitType.Angle:
                    propertyInt = settings.Angle.Precision;
                    break;
                case CivilUnitType.Direction:
                    propertyInt = settings.Direction.Precision;
                    break;
                case CivilUnitType.LatLong:
                    propertyInt = settings.LatLong.Precision;
                    break;
                case CivilUnitType.Grade:
                    propertyInt = settings.Grade.Precision;
                    break;
                case CivilUnitType.Slope:
                    propertyInt = settings.Slope.Precision;
                    break;
                case CivilUnitType.Station:
                    propertyInt = settings.Station.Precision;
                    break;
                case CivilUnitType.Acceleration:
                    propertyInt = settings.Acceleration.Precision;
                    break;
                case CivilUnitType.Pressure:
                    propertyInt = settings.Pressure.Precision;
                    break;
                default:
                    break;
            }

            if (propertyInt != null)
            {
                return propertyInt.Value;
            }
            else
            {
                // This line is also reached for unmapped unit types and for a mapped setting whose
                // property is null.
                return this.BackingDocument.Database.Luprec;
            }
        }

        public string GetNumberFormat(CivilUnitType unitType)
        {
            // For example, a precision of 3 gives "N3", which formats 1234.5 as 1,234.500 in a
            // culture with comma groups and a dot decimal.
            int decimalPoints = GetNumberOfDecimal(unitType);

            return "N" + decimalPoints;
        }

        /// <summary>
        /// Returns the number format of the current thread's culture, and the unit type does not
        /// change the result.
        /// </summary>
        public IFormatProvider GetFormatProvider(CivilUnitType unitType)
        {
            NumberFormatInfo formatInfo = NumberFormatInfo.CurrentInfo;

            return formatInfo;
        }
    }
}
