using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using dradaria.agent.framework.AssetDiscovery;
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Builds the CIM tables of an asset submit: rows are collected as field name to value bags,
    /// then turned into a T_CimData with one record per row, its values in the table's field order.
    /// </summary>
    public static class CimHelper
    {
        /// <summary>
        /// Sets key to value, replacing an earlier value; null is stored as "".
        /// </summary>
        public static void AddDataValue(Dictionary<string, string> data, string key, string value)
        {
            data[key] = value ?? string.Empty;
        }

        public static void AddCimDataTable(List<T_CimData> cimData, string tableName, string[] fields, CimKey[] keys, Dictionary<string, string> row)
        {
            AddCimDataTable(cimData, tableName, fields, keys, new[] { row }, false);
        }

        /// <summary>
        /// A row whose key fields all match those of an earlier row (each compared with or without
        /// case as its CimKey says) repeats it and is left out; a field a row lacks is sent as "".
        /// With no rows the table is added only when addEmptyTable is set.
        /// </summary>
        public static void AddCimDataTable(List<T_CimData> cimData, string tableName, string[] fields, CimKey[] keys, Dictionary<string, string>[] rows, bool addEmptyTable)
        {
            List<T_CimRecord> records = new List<T_CimRecord>();
            List<Dictionary<string, string>> added = new List<Dictionary<string, string>>();
            foreach (Dictionary<string, string> row in rows)
            {
                if (keys.Length > 0 && added.Any(earlier => keys.All(k => string.Equals(Value(earlier, k.Key), Value(row, k.Key),
                        k.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))))
                {
                    continue;
                }
                added.Add(row);
                records.Add(new T_CimRecord { CimValueFields = fields.Select(f => Value(row, f)).ToArray() });
            }
            if (records.Count > 0 || addEmptyTable)
            {
                cimData.Add(new T_CimData { CimTableName = tableName, CimFieldNames = fields, CimRecords = records.ToArray() });
            }
        }

        private static string Value(Dictionary<string, string> row, string field)
        {
            string value;
            return row.TryGetValue(field, out value) && value != null ? value : string.Empty;
        }

        /// <summary>
        /// The asset data of this machine: its host name and first IPv4 address, with the tables.
        /// </summary>
        public static T_AssetData CreateLocalAssetData(T_CimData[] cimData, T_KeyValuePair[] extraDetails)
        {
            string hostName = Dns.GetHostName();
            IPAddress address = Dns.GetHostAddresses(hostName).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return new T_AssetData
            {
                Name = hostName,
                PrimaryIP = address == null ? string.Empty : address.ToString(),
                ExtraDetails = extraDetails,
                CimData = cimData
            };
        }
    }
}
