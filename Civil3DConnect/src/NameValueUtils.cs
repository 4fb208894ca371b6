/*
 * Extension helpers that turn values into strings and append them to name/value lists. Double,
 * float and decimal values are formatted with the document's number format and format provider for
 * a unit type, and other values use plain ToString.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Civil3DConnect.Proxies;
using Brimeto.Quadri.ConnectorCommon.Logging;

namespace Civil3DConnect
{
    [ExcludeFromCodeCoverage]
    static class NameValueUtils
    {
        /// <summary>
        /// A NaN value is skipped and returns false; other values use the default ToString of the
        /// current culture.
        /// </summary>
        public static bool AddIfValid(this List<KeyValuePair<string, string>> nvList, string name, double val)
        {
            if (double.IsNaN(val))
            {
                return false;
            }
            nvList.Add(new KeyValuePair<string, string>(name, val.ToString()));
            return true;
        }

        /// <summary>
        /// With no document, or a non-floating value, plain ToString is used; otherwise the unit
        /// type comes from the property definition.
        /// </summary>
        public static string ToString(IPropertyDefinitionProxy pd, object val, IDocumentProxy doc)
        {
            if (doc != null)
            {
                if (val is double || val is float || val is decimal)
                {
                    var unitType = pd.UnitType;
                    return ((IFormattable)val).ToString(doc.GetNumberFormat(unitType), doc.GetFormatProvider(unitType));
                }
            }
            return val.ToString();
        }


        /// <summary>
        /// Type checks run on the boxed runtime value, so a double passed as object still gets unit
        /// formatting.
        /// </summary>
        public static string ToString<T>(this T val, IDocumentProxy doc, CivilUnitType unitType)
        {
            if (doc != null)
            {
                if (val is double || val is float || val is decimal)
                {
                    var format = doc.GetNumberFormat(unitType);
                    return ((IFormattable)val).ToString(format, doc.GetFormatProvider(unitType));
                }
            }
            return val.ToString();
        }

        public static bool Add<T>(this List<KeyValuePair<string, string>> nvList, string name, T val, IDocumentProxy doc, CivilUnitType unitType)
        {
            var stringVal = val.ToString<T>(doc, unitType);
            nvList.Add(new KeyValuePair<string, string>(name, stringVal));
            return true;
        }

        /// <summary>
        /// If the extractor throws, the message is logged (the logger may be null), nothing is
        /// added, and false is returned.
        /// </summary>
        public static bool AddIfValid<T>(this List<KeyValuePair<string, string>> nvList, string name, Func<T> extractVal, ILogger logger, IDocumentProxy doc, CivilUnitType unitType)
        {
            try
            {
                var val = extractVal();
                Add<T>(nvList, name, val, doc, unitType);
                return true;
            }
            catch (Exception e)
            {
                logger?.Log(e.Message, LogEntryType.Error, e);
                return false;
            }
        }
    }
}
