/*
 * Builds a flat list of name/value pairs describing a Civil 3D object, and writes feature
 * attributes back into one of the object's property sets. GetAttributes starts from fixed fields.
 * For objects with an entity, it adds the color, every set property-set value and any pay-item
 * attributes, then splits keys and values to fit 255 characters. SetAttribute2C3dObject goes the
 * other way. It finds or attaches the property set named after the converter tag through
 * GetPropertySetFromEntity and GetPropertySetFromExistings, then writes matching values through
 * UpdatePropertySetData and UpdateProperty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Civil3DConnect.Utilities;
using Civil3DConnect.Proxies;
using Civil3DConnect.Entities;
using Novapoint.Service;
using Novapoint.Service.TaskConnector;

namespace Civil3DConnect
{
    class EntityAttributesProvider : IEntityAttributesProvider
    {
        /// <summary>
        /// May be null, in which case GetAttributes adds no pay-item attributes.
        /// </summary>
        private readonly IPayAttributeResolver _payItemResolver = null;
        private readonly IPropertyDataServicesProxy _propertyDataServices = null;
        /// <summary>
        /// Feet per metre; GetAttributes cubes it, so 1 cubic metre becomes about 35.31 cubic feet.
        /// </summary>
        private const double MetersToUSSurveyFeet = 3.280833333333;

        /// <summary>
        /// Suffix of the property set written by SetAttribute2C3dObject; a converter tag "X" gives
        /// the set name "X Quadri Properties".
        /// </summary>
        private const string QuadriPsetName = "Quadri Properties";
        public EntityAttributesProvider(IPayAttributeResolver payItemResolver, IPropertyDataServicesProxy propertyDataServices)
        {
            _payItemResolver = payItemResolver;
            _propertyDataServices = propertyDataServices;
        }

        /// <summary>
        /// The result can hold repeated keys, since a Volume property adds two entries under the
        /// same key. Any value longer than 255 characters comes back as several entries with
        /// numbered keys. isPlaned picks one of two FeaturePhase enum values.
        /// </summary>
        public List<KeyValuePair<string, string>> GetAttributes(C3DObject obj, IDocumentProxy doc, double scale, bool isPlaned)
        {
            // The full path fills DWGFULLNAME; the name without folder or extension fills DWGNAME.
            string sDwgFileName = doc.Database.Filename;

            //Default attributes for all objects
            List<KeyValuePair<string, string>> atts = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("Civil3dObjectType", obj.Code),
                    new KeyValuePair<string, string>("Civil3dObjectName", obj.Name),
                    new KeyValuePair<string, string>("Layer", obj.Layer),
                    new KeyValuePair<string, string>("Description", obj.Description),
                    new KeyValuePair<string, string>("DWGNAME", Path.GetFileNameWithoutExtension(sDwgFileName)),
                    new KeyValuePair<string, string>("DWGFULLNAME", sDwgFileName),
                    new KeyValuePair<string, string>("ExternalID", obj.FeatureId), // global feature id
                    new KeyValuePair<string, string>("NameSpace", obj.NameSpace),
                    isPlaned ? new KeyValuePair<string, string>("FeaturePhase", "ENUM:119115") : new KeyValuePair<string, string>("FeaturePhase", "ENUM:119114"),
                    new KeyValuePair<string, string>("Style", obj.Style),
                    };

            // Color, property-set values and pay items are read only when the object wraps an
            // entity; otherwise only the default attributes above are returned.
            if (obj.Entity != null)
            {
                // The transaction is only used to open objects for reading and is disposed without
                // a commit.
                using (var ts = doc.Database.TransactionManager.StartTransaction())
                {
                    // The collection of property-set ids attached to the entity is disposed once
                    // every set has been read.
                    using (var ids = _propertyDataServices.GetPropertySets(obj.Entity))
                    {
                        var color = obj.Entity.GetColor(ts);
                        var autoColor = Autodesk.AutoCAD.Colors.Color.FromColor(color);
                        var acadColorIndex = autoColor.ColorIndex;
                        // Color holds the ARGB value as a signed integer string, and AcadColor
                        // holds the AutoCAD color index.
                        atts.Add(new KeyValuePair<string, string>("Color", color.ToArgb().ToString()));
                        atts.Add(new KeyValuePair<string, string>("AcadColor", acadColorIndex.ToString()));
                        foreach (var id in ids.ObjectIds)
                        {
                            // Each attached property set is opened for read together with its
                            // definition, so that every defined property name can be looked up.
                            IPropertySetProxy pset = ts.GetObjectForRead(id, false, false) as IPropertySetProxy;
                            var pdef = ts.GetObjectForRead(pset.PropertySetDefinition) as IPropertySetDefinitionProxy;

                            foreach (var prop in pdef.Definitions)
                            {
                                // If no values are added then it will return a null object
                                int i = pset.PropertyNameToId(prop.Name);
                                // Properties that were never given a value return null and are
                                // left out.
                                object pValue = pset.GetAt(i);
                                if (pValue != null)
                                {
                                    // Add volume in cubic meters and in cubic feet
                                    if (prop.Name == "Volume")
                                    {
                                        // A Volume value that does not parse as a number is
                                        // dropped entirely. Example: stored 2 with scale 10 gives
                                        // 2000 cubic metres and about 70629 cubic feet.
                                        if (double.TryParse(pValue.ToString(), out var vol_m))
                                        { 
                                            vol_m = vol_m * scale * scale * scale; // the scale not taken into account for the volume in the civil model
                                            double vol_ft = vol_m * MetersToUSSurveyFeet * MetersToUSSurveyFeet * MetersToUSSurveyFeet;
                                            // Three entries come out: "Set|Volume" in cubic
                                            // metres, "Set|Volume" again in cubic feet, and a
                                            // plain "Volume" key holding the bare metric value.
                                            atts.Add(new KeyValuePair<string, string>(pset.PropertySetDefinitionName + "|" + prop.Name, vol_m.ToString(doc, CivilUnitType.Volume) + " Cubic meters"));
                                            atts.Add(new KeyValuePair<string, string>(pset.PropertySetDefinitionName + "|" + prop.Name, vol_ft.ToString(doc, CivilUnitType.Volume) + " Cubic feet"));
                                            atts.Add(new KeyValuePair<string, string>(prop.Name, vol_m.ToString(doc, CivilUnitType.Volume)));
                                        }
                                    } else
                                    {
                                        // Other values are keyed "PropertySetName|PropertyName"
                                        // and formatted with the document number format for the
                                        // property's unit type.
                                        atts.Add(new KeyValuePair<string, string>(pset.PropertySetDefinitionName + "|" + prop.Name, NameValueUtils.ToString(prop, pValue, doc)));
                                    }                                   
                                }
                            }
                        }
                    }
                }

                // Pay-item attributes are appended before the length splitting, so they are split
                // the same way.
                if(_payItemResolver != null)
                    atts.AddRange(_payItemResolver.GetPayItemAttributes(obj.Entity.ObjectId));
            }

            // Limit for both key and value length; longer keys are cut and longer values spread
            // over numbered keys.
            int maxLength = 255;  // Task can only split ValueType string

            // Split up the key values in to valid length
            List<KeyValuePair<string, string>> RetList = new List<KeyValuePair<string, string>>();    
            // Values are split on spaces with empty pieces removed, so runs of spaces collapse to
            // one. A null, empty or all-space value yields no entry at all.
            foreach (KeyValuePair<string, string> keypair in atts)
            {
                // Key is max 255 chars
                string orgKey = keypair.Key.Length > maxLength ? keypair.Key.Substring(0, maxLength) : keypair.Key;

                // Check value
                string[] parts = (keypair.Value ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Add to list
                List<string> valueList = new List<string>();
                if (parts.Length > 0)
                {
                    // If only one occurance and its longer than max length
                    if (parts.Length == 1 && parts[0].Length > maxLength)
                    {
                        // A single word over the limit is cut into fixed chunks; 600 characters
                        // give pieces of 255, 255 and 90.
                        string val = parts[0];
                        int start = 0;
                        while (start < val.Length)
                        {
                            valueList.Add(val.Substring(start, Math.Min(maxLength, val.Length - start)));
                            start = start + maxLength;
                        }
                    } else
                    {                                               
                        // Words are packed greedily, joined by single spaces, until adding the
                        // next word would pass 255 characters; that chunk is stored and the word
                        // starts the next one.
                        string val = "";
                        foreach (string subVal in parts)
                        {
                            string space = string.IsNullOrEmpty(val) ? subVal : (" " + subVal);
                            // Find the max values
                            if ((val.Length + space.Length) > maxLength)
                            {
                                valueList.Add(val);
                                val = subVal;
                                
                            }
                            else
                            {
                                val += space;
                            }
                        }
                        // Add the last
                        if (!string.IsNullOrEmpty(val))
                            valueList.Add(val);
                    }

                    // Add all 
                    if(valueList.Count > 0)
                    {
                        // The first chunk keeps the key, and later chunks get _1, _2 and so on;
                        // "Note" split in three gives Note, Note_1 and Note_2.
                        for (int i = 0; i < valueList.Count; i++)
                        {
                            // First one should be the key name
                            string newKey = (i == 0) ? orgKey : $"{orgKey}_{i}";
                            RetList.Add(new KeyValuePair<string, string>(newKey, valueList[i]));
                        }
                    }
                }
            }
            return RetList;
        }

        /// <summary>
        /// Does nothing for a null feature or object. The transaction, scale and isPlaned arguments
        /// are not used here; the property set may be created on the object before any value is
        /// written.
        /// </summary>
        public void SetAttribute2C3dObject(string converterTag, Feature feature, IDBObjectProxy obj, IDocumentProxy doc, ITransactionProxy ts, double scale, bool isPlaned)
        {
            // Make sure attributes are available
            if (feature == null)
                return;
            if (obj == null)
                return;

            // Use the selected converter tagname as the propertyset name
            string propSetName = converterTag + " " + QuadriPsetName; // Default is "Quadri Properties"

            var pset = GetPropertySetFromEntity(doc, propSetName, obj);

            // Null when no set exists and no definition with that name is found in the drawing, in
            // which case nothing is written.
            if (pset != null)
            {
                // Get the correct values from the feature attributes
                // could be many duplicates => put in disctionary and use last occurance
                Dictionary<string, string> psetValues = new Dictionary<string, string>();
                // When a key repeats in the feature attributes, the last value wins.
                if (feature.Attributes != null)
                {
                    foreach (KeyValuePair<string, string> att in feature.Attributes)
                    {
                        if (!psetValues.ContainsKey(att.Key))
                        {
                            psetValues.Add(att.Key, att.Value);
                        }
                        else
                        {
                            psetValues[att.Key] = att.Value;
                        }
                    }
                }

                // Update propertyset
                UpdatePropertySetData(doc, pset, psetValues);
            }
        }

        /// <summary>
        /// The set is upgraded to write mode once, before any property is set.
        /// </summary>
        private void UpdatePropertySetData(IDocumentProxy doc, IPropertySetProxy pset, Dictionary<string, string> values)
        {
            if (!pset.IsWriteEnabled)
                pset.UpgradeOpen();

            foreach (var val in values)
            {
                string propName = val.Key;
                string propValue = val.Value;
                UpdateProperty(doc, pset, propName, propValue);
            }
        }

        /// <summary>
        /// Only names defined in the set's definition are written; other keys are ignored. The
        /// definition is opened for write on every call.
        /// </summary>
        private static void UpdateProperty(IDocumentProxy doc, IPropertySetProxy pset, string propName, string propValue)
        {
            var pdef = pset.PropertySetDefinition.GetObjectForWrite() as Civil3DConnect.Proxies.PropertySetDefinitionProxy;
            if (pdef != null && pdef.TryGetValue(propName))
            {
                int index = pset.PropertyNameToId(propName);
                pset.SetAt(index, propValue);
            }
        }

        /// <summary>
        /// Returns the first attached set whose definition name matches, ignoring case through
        /// ToUpper, or null. Each candidate set is opened for write.
        /// </summary>
        private IPropertySetProxy GetPropertySetFromExistings(IDBObjectProxy obj, string propertysetName)
        {
            IPropertySetProxy pset = null;
            foreach (var id in _propertyDataServices.GetPropertySets(obj).ObjectIds)
            {
                var p = id.GetObjectForWrite() as IPropertySetProxy;
                if (p.PropertySetDefinitionName.ToUpper() == propertysetName.ToUpper())
                {
                    pset = p;
                    break;
                }
            }
            return pset;

        }

        /// <summary>
        /// Looks for an existing set first. If none is found and create is true, it attaches the
        /// named definition to the object and searches again, so the returned set is the one just
        /// attached.
        /// </summary>
        private IPropertySetProxy GetPropertySetFromEntity(IDocumentProxy doc, string propertysetName, IDBObjectProxy obj, bool create = true)
        {
            IPropertySetProxy pset = GetPropertySetFromExistings(obj, propertysetName);

            // If not exist then we create
            if (pset == null & create)
            {
                // A null id means the drawing has no definition with this name, and nothing is
                // attached.
                IObjectIdProxy psetDefId = PropertySetDefinitionProxy.GetPropertySetDefinitionId(doc, propertysetName);

                if (psetDefId != null)
                {
                    if (!obj.IsWriteEnabled)
                        obj.UpgradeOpen();

                    // The object must be write-enabled before a property set can be attached,
                    // hence the UpgradeOpen above.
                    PropertyDataServicesProxy.SetPropertySets(obj, psetDefId);
                    pset = GetPropertySetFromExistings(obj, propertysetName);
                }
            }
            return pset;
        }
    }

}
