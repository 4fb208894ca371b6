/*
 * Wraps a property set definition: it lists its property definitions, counts them and tests for a
 * property name. A static helper also finds a definition's id in a document by name.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.PropertyData.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PropertySetDefinitionProxy : DBObjectProxy, IPropertySetDefinitionProxy
{
    public PropertySetDefinitionProxy(PropertySetDefinition propertySetDefinition) : base(propertySetDefinition)
    {
        BackingPropertySetDefinition = propertySetDefinition;
    }

    public PropertySetDefinition BackingPropertySetDefinition { get; }

    public IEnumerable<IPropertyDefinitionProxy> Definitions
    {
        get
        {
            // Wraps every definition in a new PropertyDefinitionProxy on each read, and the
            // wrappers still refer to the live definitions.
            var defsList = new List<IPropertyDefinitionProxy>(BackingPropertySetDefinition.Definitions.Count);
            for (var i = 0; i < BackingPropertySetDefinition.Definitions.Count; i++)
                defsList.Add(new PropertyDefinitionProxy(BackingPropertySetDefinition.Definitions[i]));

            return defsList;
        }
    }

    /// <summary>
    /// doc.Database must be a DatabaseProxy. The method walks the names in use in the property set
    /// definition dictionary and compares them case-insensitively by upper-casing both sides. On a
    /// match it fetches the entry using the name passed in. It returns null when the database is
    /// null or no name matches, and the dictionary wrapper is disposed on either exit.
    /// </summary>
    public static IObjectIdProxy GetPropertySetDefinitionId(IDocumentProxy doc, string propertysetName)
    {
        var db = ((DatabaseProxy)doc.Database).BackingDatabase;
        if (db != null)
            using (var dictPropertySetDefinitions = new DictionaryPropertySetDefinitions(db))
            {
                foreach (string nameInUse in dictPropertySetDefinitions.NamesInUse)
                    if (nameInUse.ToUpper() == propertysetName.ToUpper())
                        return new ObjectIdProxy(dictPropertySetDefinitions.GetAt(propertysetName));
            }

        return null;
    }

    /// <summary>
    /// Returns true when a definition with this name exists, because IndexOf gives a negative index
    /// when it is absent. No value is retrieved.
    /// </summary>
    public bool TryGetValue(string propertyName)
    {
        return BackingPropertySetDefinition.Definitions.IndexOf(propertyName) >= 0;
    }

    public int Count => BackingPropertySetDefinition.Definitions.Count;
}
