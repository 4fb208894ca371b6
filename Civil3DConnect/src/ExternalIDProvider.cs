using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using Cyvovo.Novapoint.Service;

namespace Civil3DConnect
{
    class ExternalIDProvider : IExternalIDProvider
    {
        private const string LocalID = "1900007|1900015|1900013"; // local id, earlier set as In-scope: {...} in message.
        public ExternalIDProvider()
        {
        }

        public ExternalID GetID(IDBObjectProxy obj)
        {
            var xData = ExtendedEntityData.GetXData(((DBObjectProxy)obj).BackingDBObject.ObjectId);
            return xData;
        }

        /// <summary>
        /// Takes the "ExternalID" attribute first, then the LocalID key. A found but empty value
        /// counts as no ID and gives null.
        /// </summary>
        public ExternalID GetID(Feature feature)
        {
            string ID = "";
            bool IDset = false;
            // 1: Use External ID
            // 2: Use local ID
            if (feature.Attributes != null)
            {
                // Attributes is already known to be non-null here, so the conversion branch is
                // never taken.
                var attributes = feature.Attributes ?? ConvertAttributeList.ConvertAttributeListToKeyPairValue(feature.Attributes);

                // Primarly use ExternalID
                foreach (var att in attributes)
                {
                    if (att.Key == "ExternalID")
                    {
                        ID = att.Value;
                        IDset = true;
                        break;
                    }
                }


                // If no ExternalID is set then try to retrieve the local ID
                if (!IDset)
                {
                    foreach (var att in attributes)
                    {
                        if (att.Key == LocalID)
                        {
                            ID = att.Value;
                            break;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(ID))
                return new ExternalID(ID);

                return null;
        }

        /// <summary>
        /// Falls back to the object's handle when it carries no stored ExternalID.
        /// </summary>
        public string GetHandleID(IDBObjectProxy obj)
        {
            // Will return when the model IDis null the local Oject ID instead
            var xData = GetID(obj);
            return  (xData == null) ? obj.Handle.Value.ToString() : xData.ID;
        }

    }
}
