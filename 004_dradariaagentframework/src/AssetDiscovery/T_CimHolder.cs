/*
 * Holds CIM data tables and an optional error message in an internal list that no constructor or
 * setter leaves null. Constructors and the array setter copy incoming elements into that list, and
 * the getter returns a new array, so callers never share the list itself.
 */
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework.AssetDiscovery
{
    using System.Collections.Generic;

    public class T_CimHolder
    {
        private List<T_CimData> _cimDataArray;
        private string errorMessage;

        public T_CimHolder(T_CimData[] CimDataArrayIn)
        {
            if (CimDataArrayIn != null)
            {
                this._cimDataArray = new List<T_CimData>(CimDataArrayIn);
            }
            else
            {
                this._cimDataArray = new List<T_CimData>();
            }
        }

        /// <summary>
        /// Chains to the array constructor first, so a null array still yields an empty list before
        /// the message is stored.
        /// </summary>
        public T_CimHolder(T_CimData[] CimDataArrayIn, string ErrorMsg) : this(CimDataArrayIn)
        {
            this.errorMessage = ErrorMsg;
        }

        public T_CimHolder()
        {
            this._cimDataArray = new List<T_CimData>();
        }

        /// <summary>
        /// Linear scan with ordinal, case-sensitive string equality; an empty holder returns false.
        /// </summary>
        public bool HasTable(string tableName)
        {
            for (int i = 0; i < _cimDataArray.Count; i++)
            {
                if (_cimDataArray[i].CimTableName == tableName)
                {
                    return true;
                }
            }
            return false;
        }

        public void AddTable(T_CimData table)
        {
            if (table != null)
            {
                _cimDataArray.Add(table);
            }
        }

        /// <summary>
        /// Unlike AddTable, null elements inside the sequence are not filtered out.
        /// </summary>
        public void AddTables(IEnumerable<T_CimData> tables)
        {
            if (tables != null)
            {
                _cimDataArray.AddRange(tables);
            }
        }

        public T_CimData[] CimDataArray
        {
            get { return _cimDataArray.ToArray(); }
            // Clears before copying, so assigning null leaves an empty list rather than the old
            // tables.
            set
            {
                _cimDataArray.Clear();
                if (value != null)
                    _cimDataArray.AddRange(value);
            }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }
    }
}
