// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices); no product code recalled, written from the plug-in's calls.
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices;

public enum DxfCode
{
    Start = 0,
    LayerName = 8,
    ExtendedDataRegAppName = 1001,
}

public struct TypedValue
{
    public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
    public short TypeCode { get; }
    public object Value { get; }
}

public sealed class ResultBuffer : DisposableWrapper
{
    readonly List<TypedValue> values = new();
    public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
    public TypedValue[] AsArray() => values.ToArray();
}
