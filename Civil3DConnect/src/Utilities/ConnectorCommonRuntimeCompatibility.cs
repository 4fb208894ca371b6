/*
 * On runtimes with major version 9 or later, replaces the ResourceManager behind the
 * ConnectorCommon UI resources with a wrapper. The wrapper answers the "locked" object with the
 * system shield icon and passes every other lookup to the original manager. Initialize finds the
 * generated resources class by name in the assembly that defines ISelectTaskForm and overwrites
 * its private static resourceMan field through reflection. An existing manager in that field is
 * wrapped; otherwise a new one with the same base name is created and wrapped.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Brimeto.Quadri.ConnectorCommon.UI;

namespace Civil3DConnect.Utilities
{
    internal static class ConnectorCommonRuntimeCompatibility
    {
        private const string LegacyResourcesName =
            "Brimeto.Quadri.ConnectorCommon.UI.Properties.Resources";

        private static readonly object s_syncRoot = new object();

        private static bool s_initialized;

        /// <summary>
        /// Uses a double-checked lock: the test outside the lock skips locking after the first run,
        /// and the test inside keeps two threads from wrapping twice. A missing class or field also
        /// sets the flag, so the lookup is not repeated.
        /// </summary>
        internal static void Initialize()
        {
            if (Environment.Version.Major < 9)
                return;

            if (s_initialized)
                return;

            lock (s_syncRoot)
            {
                if (s_initialized)
                    return;

                Assembly connectorCommon =
                    typeof(ISelectTaskForm).Assembly;

                Type resourceType =
                    connectorCommon.GetType(LegacyResourcesName, throwOnError: false);

                FieldInfo resourceField =
                    resourceType?.GetField(
                        "resourceMan",
                        BindingFlags.Static | BindingFlags.NonPublic);

                if (resourceField == null)
                {
                    s_initialized = true;
                    return;
                }

                ResourceManager originalResources =
                    resourceField.GetValue(null) as ResourceManager ??
                    new ResourceManager(LegacyResourcesName, connectorCommon);

                resourceField.SetValue(
                    null,
                    new SafeConnectorCommonResourceManager(originalResources));

                s_initialized = true;
            }
        }

        private sealed class SafeConnectorCommonResourceManager : ResourceManager
        {
            private readonly ResourceManager _inner;

            internal SafeConnectorCommonResourceManager(ResourceManager inner)
            {
                _inner = inner;
            }

            public override object GetObject(string name)
            {
                // A null culture lets the inner manager fall back to the current UI culture.
                return GetObject(name, null);
            }

            public override object GetObject(
                string name,
                CultureInfo culture)
            {
                // Only the exact, case-sensitive name "locked" is intercepted, for any culture;
                // "Locked" still goes to the inner manager.
                if (!string.Equals(name, "locked", StringComparison.Ordinal))
                {
                    return _inner.GetObject(name, culture);
                }

                return SystemIcons.Shield;
            }

            public override string GetString(string name)
            {
                return _inner.GetString(name);
            }

            public override string GetString(string name, CultureInfo culture)
            {
                return _inner.GetString(name, culture);
            }
        }
    }
}
