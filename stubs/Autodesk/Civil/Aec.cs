// Stand-in for the Autodesk AEC .NET API (Autodesk.Aec, Autodesk.Aec.DatabaseServices,
// Autodesk.Aec.PropertyData.DatabaseServices), written from the plug-in's calls; no product code recalled.
// Property set definitions are kept by name per drawing; an object's property sets are objects of the
// store that hold a value per property id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;

namespace Autodesk.Aec
{
    // Zero is no built-in unit type.
    public enum BuiltInType { Acceleration = 1, Angle, Area, Distance, Pressure, Time }
}

namespace Autodesk.Aec.DatabaseServices
{
    public class DBObject : Autodesk.AutoCAD.DatabaseServices.DBObject { }

    public class Geo : Autodesk.AutoCAD.DatabaseServices.Entity
    {
        public Matrix3d Ecs { get; set; } = Matrix3d.Identity;
        public double Rotation { get; set; }
    }

    public class MultiViewBlockDefinition : DBObject
    {
        public string Name { get; set; }
    }

    public class MultiViewBlockReference : Geo
    {
        public ObjectId BlockDefId { get; set; }
        public Vector3d Scale { get; set; } = new Vector3d(1, 1, 1);
    }
}

namespace Autodesk.Aec.PropertyData.DatabaseServices
{
    using Autodesk.Aec.DatabaseServices;

    internal class PropertyData
    {
        private static readonly ConditionalWeakTable<Database, PropertyData> OfDatabase = new();
        internal static PropertyData Of(Database db) => OfDatabase.GetValue(db, _ => new PropertyData());
        // Dictionary keys compare without case, as in the drawing's named object dictionaries.
        internal readonly Dictionary<string, ObjectId> SetDefinitions = new(StringComparer.OrdinalIgnoreCase), DataFormats = new(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<ObjectId, ObjectIdCollection> SetsOfObject = new();
    }

    public class UnitType
    {
        public BuiltInType Type { get; set; }
    }

    public class PropertyDefinition
    {
        internal int Id = -1;
        internal int DisplayOrder;
        public string Name { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsVisible { get; set; }
        public ObjectId FormatId { get; set; }
        public UnitType UnitType { get; set; } = new UnitType();
        /// <summary>
        /// Both methods do nothing in this stub, while in the AEC API they fill the definition with
        /// standard and drawing-default settings; here every field keeps only what the caller
        /// assigns, starting from the initial values above.
        /// </summary>
        public void SetToStandard(Database db) { }
        public void SubSetDatabaseDefaults(Database db) { }
    }

    // Definitions are one per name; each gets a property id that stays with it.
    public class PropertyDefinitionCollection : IEnumerable<PropertyDefinition>
    {
        private readonly List<PropertyDefinition> _definitions = new();
        private int _nextId;

        public int Count => _definitions.Count;
        public PropertyDefinition this[int index] => _definitions[index];
        public int IndexOf(string name) => _definitions.FindIndex(d => d.Name == name);
        public bool Contains(PropertyDefinition definition) => IndexOf(definition.Name) >= 0;
        public IEnumerator<PropertyDefinition> GetEnumerator() => _definitions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int Add(PropertyDefinition definition)
        {
            definition.Id = _nextId++;
            _definitions.Add(definition);
            return _definitions.Count - 1;
        }
    }

    public class PropertySetDefinition : DBObject
    {
        internal string Name;
        public string AlternateName { get; set; }
        public bool IsLocked { get; set; }
        public bool IsVisible { get; set; }
        public bool IsWriteable { get; set; }
        public PropertyDefinitionCollection Definitions { get; } = new();
        /// <summary>
        /// These do nothing here either, unlike the AEC API, so a new set definition keeps the
        /// default values of its properties until the caller sets them.
        /// </summary>
        public void SetToStandard(Database db) { }
        public void SubSetDatabaseDefaults(Database db) { }
        public void SetDisplayOrder(PropertyDefinition definition, int order) => definition.DisplayOrder = order;
    }

    public class DictionaryPropertySetDefinitions : IDisposable
    {
        private readonly Database _db;
        private readonly Dictionary<string, ObjectId> _records;

        public DictionaryPropertySetDefinitions(Database db)
        {
            _db = db;
            _records = PropertyData.Of(db).SetDefinitions;
        }

        public StringCollection NamesInUse
        {
            get
            {
                var names = new StringCollection();
                names.AddRange(_records.Where(r => !r.Value.IsErased).Select(r => r.Key).ToArray());
                return names;
            }
        }

        public bool Has(string name, Transaction transaction) => !GetAt(name).IsNull;
        public ObjectId GetAt(string name) => _records.TryGetValue(name, out var id) && !id.IsErased ? id : ObjectId.Null;

        public void AddNewRecord(string name, PropertySetDefinition definition)
        {
            definition.Name = name;
            _records[name] = Store.Add(_db, definition);
        }

        public void Dispose() { }
    }

    public class DictionaryPropertyDataFormat : IDisposable
    {
        private readonly Dictionary<string, ObjectId> _records;
        public DictionaryPropertyDataFormat(Database db) => _records = PropertyData.Of(db).DataFormats;
        public ObjectId GetAt(string name) => _records.TryGetValue(name, out var id) ? id : ObjectId.Null;
        public void Dispose() { }
    }

    // One object's values for the properties of one definition.
    public class PropertySet : DBObject
    {
        private readonly Dictionary<int, object> _values = new();
        internal PropertySetDefinition Definition;
        public ObjectId PropertySetDefinition => Definition.ObjectId;
        public string Name => Definition.Name;
        public string PropertySetDefinitionName => Definition.Name;

        public int PropertyNameToId(string name)
        {
            var index = Definition.Definitions.IndexOf(name);
            if (index < 0) throw new ArgumentException("No property " + name + " in " + Name + ".");
            return Definition.Definitions[index].Id;
        }

        public object GetAt(int id) => _values.TryGetValue(id, out var value) ? value : null;
        public void SetAt(int id, object value) => _values[id] = value;
        public void SetAt(int id, string value) => _values[id] = value;
        public void SetAt(int id, int value) => _values[id] = value;
        public void SetAt(int id, double value) => _values[id] = value;
        public void SetAt(int id, bool value) => _values[id] = value;
    }

    public static class PropertyDataServices
    {
        // An object in no database, such as an exploded part, has no property sets.
        public static ObjectIdCollection GetPropertySets(Autodesk.AutoCAD.DatabaseServices.DBObject obj) =>
            obj.Database == null ? new ObjectIdCollection() : Store.Live(Sets(obj).Cast<ObjectId>());

        public static void AddPropertySet(Autodesk.AutoCAD.DatabaseServices.DBObject obj, ObjectId definitionId)
        {
            var definition = (PropertySetDefinition)Store.Open(definitionId);
            Sets(obj).Add(Store.Add(obj.Database, new PropertySet { Definition = definition }));
        }

        private static ObjectIdCollection Sets(Autodesk.AutoCAD.DatabaseServices.DBObject obj)
        {
            var sets = PropertyData.Of(obj.Database).SetsOfObject;
            return sets.TryGetValue(obj.ObjectId, out var ids) ? ids : sets[obj.ObjectId] = new ObjectIdCollection();
        }
    }
}
