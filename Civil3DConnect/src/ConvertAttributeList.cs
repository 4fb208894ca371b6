/*
 * Turns a flat list of attribute key/value entries into name/value pairs. The list is scanned for
 * a marker key built from two numeric IDs joined by "|". Each marker is followed by two entries,
 * whose keys identify one as the attribute name and the other as its value. Every group found
 * yields one pair in output.
 */
using System.Collections.Generic;
using Brimeto.Quadri.ConnectorCommon.Quadri;

namespace Civil3DConnect
{
    public class ConvertAttributeList
    {
        private const int AttributeNameID = 1900003;
        private const int AttributeValueID = 1900004;
        private const int GenericPropertyID = 1900006;
        private const int GenericPropertyListID = 1900005;


        public static List<KeyValuePair<string, string>> ConvertAttributeListToKeyPairValue(List<KeyValuePair<string, string>> srcList)
        {
            List<KeyValuePair<string, string>> destList = new List<KeyValuePair<string, string>>();
            // Keys are pipe-joined ID paths. The name and value keys extend the marker key with
            // one more ID.
            string searchkeyPropList = $"{GenericPropertyListID}|{GenericPropertyID}";
            string nameKey = $"{GenericPropertyListID}|{GenericPropertyID}|{AttributeNameID}";
            string valueKey = $"{GenericPropertyListID}|{GenericPropertyID}|{AttributeValueID}";
            List<PairValue> list = new List<PairValue>();

            for (int i = 0; i < srcList.Count;)
            {               
                // On a marker, the next two entries form one group and the scan skips past all
                // three. Any other entry is stepped over one at a time.
                if (srcList[i].Key == searchkeyPropList)
                {
                    PairValue pair = new PairValue()
                    {
                        p1 = srcList[i + 1],
                        p2 = srcList[i + 2],
                    };
                    list.Add(pair);
                    i += 3;
                }
                else
                {
                    i++;
                }
            }
            // The key and value carry over between groups, so a group without a name or value
            // entry reuses the last one seen. Either entry order within a group is accepted.
            var key = string.Empty;
            var value = string.Empty;
            foreach (var pairValue in list)
            {
                if (pairValue.p1.Key == nameKey)
                {
                    key = pairValue.p1.Value;
                }
                if (pairValue.p1.Key == valueKey)
                {
                    value = pairValue.p1.Value;
                }
                if (pairValue.p2.Key == nameKey)
                {
                    key = pairValue.p2.Value;
                }
                if (pairValue.p2.Key == valueKey)
                {
                    value = pairValue.p2.Value;
                }
                destList.Add(new KeyValuePair<string, string>(key, value));
            }
            return destList;
        }
    }
}
