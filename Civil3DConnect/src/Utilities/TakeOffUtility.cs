using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Proxies;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Civil3DConnect.Utilities
{
    [ExcludeFromCodeCoverage]
    internal class TakeOffUtility : ITakeOffUtility
    {
        /// <summary>
        /// Read by reflection; if the property is missing these return null and 0, which makes the
        /// pay-item cache stay empty.
        /// </summary>
        public string PayItemFilePath => GetStaticProperty<string>(typeof(QTOUtility), "PayItemFilePath");
        public int PayItemFileFormat => GetStaticProperty<int>(typeof(QTOUtility), "PayItemFileFormat");

        public string[] GetPayItems(IObjectIdProxy objectId)
        {
            var names = QTOUtility.GetPayItemIds((objectId as ObjectIdProxy).BackingId);
            // Copies into a fresh array so callers get a plain string[] independent of the API
            // collection.
            var strings = new string[names.Count];
            names.CopyTo(strings, 0);
            return strings;
        }

        /// <summary>
        /// This method was only added to be able to access the
        /// public API objects as long as they are not exposed by the wrapper.
        /// </summary>
        private T GetStaticProperty<T>(Type type, string propertyName)
        {
            MethodInfo methodInfo = type.GetProperty(propertyName)?.GetMethod;
            // A property that exists but has a different type throws InvalidCastException here.
            return methodInfo is not null ? (T)methodInfo.Invoke(null, Array.Empty<object>()) : default;
        }
    }
}
