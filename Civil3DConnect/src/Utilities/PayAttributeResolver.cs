/*
 * Builds pay item attributes for a drawing object by pairing the pay item ids reported for it with
 * the description and unit from a CSV pay item file. The file is parsed into _items once, on the
 * first call with a non-null id, and later calls reuse that dictionary. When the file is absent or
 * unreadable, or the settings do not match, the dictionary holds no rows, or only the rows read
 * before an error.
 */
using Autodesk.Civil.DatabaseServices;
using CsvHelper;
using CsvHelper.Configuration;
using Civil3DConnect.Utilities.Proxies;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Quadri.ConnectorCommon.Logging;
using System;
using Civil3DConnect.Proxies;

namespace Civil3DConnect.Utilities
{
    internal class PayAttributeResolver : IPayAttributeResolver
    {
        private Dictionary<string, PayItem> _items;
        private readonly IFileProxy _fileProxy;
        private readonly ITakeOffUtility _takeOffUtility;
        private readonly ILogger _log;
        public PayAttributeResolver(IFileProxy fileProxy,
            ITakeOffUtility takeOffUtility,
            ILogger log)
        {
            _fileProxy = fileProxy;
            _takeOffUtility = takeOffUtility;
            _log = log;

        }
        public List<KeyValuePair<string, string>> GetPayItemAttributes(IObjectIdProxy objectId)
        {

            List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
            // A null id returns the empty list without querying pay items or loading the file.
            if (objectId.IsNull())
                return attributes;

            string[] payItems = _takeOffUtility.GetPayItems(objectId);
            if (_items == null)
                CachePayItemFile();

            // Each id always yields a Pay Item ID entry, and description and unit follow only when
            // the file has that id. For ids A and B with only A in the file, the result is A's
            // three entries followed by B's id alone.
            foreach (var payItem in payItems)
            {
                attributes.Add(new KeyValuePair<string, string>("Pay Item ID", payItem));
                if (_items.TryGetValue(payItem, out PayItem snippetData))
                {
                    attributes.Add(new KeyValuePair<string, string>("Pay Item Description", snippetData.Description));
                    attributes.Add(new KeyValuePair<string, string>("Pay Item Unit", snippetData.Unit));
                }
            }
            return attributes;
        }
        private void CachePayItemFile()
        {
            _items = new Dictionary<string, PayItem>();
            // The dictionary exists before this check. When the format value is not 3 or no path
            // is set, it stays empty and later calls do not retry.
            if (_takeOffUtility.PayItemFileFormat == 3 && _takeOffUtility.PayItemFilePath != null)
            {

                try
                {
                    var filePath = _takeOffUtility.PayItemFilePath;
                    if (File.Exists(filePath))
                    {
                        var text = _fileProxy.ReadAllText(filePath);
                        var config = new CsvConfiguration(CultureInfo.InvariantCulture);
                        using TextReader tr = new StringReader(text);
                        using CsvReader csv = new CsvReader(tr, config);
                        while (csv.Read())
                        {
                            // Columns are taken by position as id, description and unit, and a
                            // repeated id replaces the earlier row. A row with fewer than three
                            // fields throws into the catch below, and the rows already stored are
                            // kept.
                            var item = new PayItem() { ItemId = csv[0], Description = csv[1], Unit = csv[2] };
                            _items[item.ItemId] = item;
                        }

                    }
                    else
                    {
                        _log.Log("Pay Item File is not found", LogEntryType.Warning);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged as warnings and not rethrown.
                    _log.Log("Error reading CSV Pay Item", LogEntryType.Warning, ex);
                }
            }
        }
    }
    internal class PayItem
    {
        public string ItemId { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
    }
}
