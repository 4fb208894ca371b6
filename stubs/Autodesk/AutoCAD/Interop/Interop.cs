// Stands in for the Autodesk AutoCAD COM API reached late-bound (dynamic) by the plug-in; no product code recalled, written from the plug-in's calls.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Interop
{
    public class AcadApplication
    {
        public void ZoomExtents() { }

        // As COM does, the ProgID names the class: a loaded public class marked [ProgId] with it.
        public object GetInterfaceObject(string progId)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                .FirstOrDefault(t => t.IsPublic && t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == progId));
            return type != null ? Activator.CreateInstance(type) : throw new COMException("Invalid class string " + progId);
        }

        // An assembly some of whose types name assemblies that do not load still offers the others.
        private static Type[] LoadableTypes(System.Reflection.Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }
    }
}

namespace Autodesk.AutoCAD.Interop.Common
{
    // The COM face of a database object: its hex handle, and Erase.
    public class AcadObject
    {
        public AcadObject(DBObject obj) { Object = obj; }
        internal DBObject Object { get; }
        public string Handle => Object.Handle.ToString();
        public void Erase() => Object.Erase();
    }
}
