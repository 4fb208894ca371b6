// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.Runtime); no product code recalled, written from the plug-in's calls.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Autodesk.Civil")]

namespace Autodesk.AutoCAD.Runtime;

public class DisposableWrapper : System.IDisposable
{
    public bool IsDisposed { get; private set; }
    public void Dispose()
    {
        if (IsDisposed) return;
        IsDisposed = true;
        DeleteUnmanagedObject();
    }
    protected virtual void DeleteUnmanagedObject() { }
}

public class RXObject : DisposableWrapper
{
    public static RXClass GetClass(System.Type type) => RXClass.Of(type);
    public virtual object Clone() => MemberwiseClone();
}

public class RXClass : RXObject
{
    static readonly Dictionary<System.Type, RXClass> classes = new();
    readonly System.Type type;
    RXClass(System.Type type)
    {
        this.type = type;
        Name = type.Name;
        DxfName = type.GetCustomAttribute<DxfNameAttribute>(false)?.Name ?? type.Name.ToUpperInvariant();
    }
    internal static RXClass Of(System.Type type)
    {
        lock (classes)
        {
            if (!classes.TryGetValue(type, out var cls)) classes[type] = cls = new RXClass(type);
            return cls;
        }
    }
    public string Name { get; }
    public string DxfName { get; }
    public bool IsDerivedFrom(RXClass other) => other != null && (type == other.type || type.IsSubclassOf(other.type));
}

// The DXF name a class is selected by (DXF code 0); classes without it use their upper-case type name.
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
internal sealed class DxfNameAttribute : System.Attribute
{
    public DxfNameAttribute(string name) { Name = name; }
    public string Name { get; }
}

/// <summary>
/// Carries only a message text in this stub, while AutoCAD's runtime exception also carries an
/// ErrorStatus code that callers can test.
/// </summary>
public class Exception : System.Exception
{
    internal Exception(string message) : base(message) { }
}

[System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = true)]
public sealed class CommandMethodAttribute : System.Attribute
{
    public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
    public string GlobalName { get; }
}

public interface IExtensionApplication
{
    void Initialize();
    void Terminate();
}

// Display only: the meter shows nothing here.
public class ProgressMeter : DisposableWrapper
{
    public void Start(string displayString) { }
    public void SetLimit(int max) { }
    public void MeterProgress() { }
    public void Stop() { }
}
