/*
 * CimKey pairs a field name with a case-sensitivity flag that defaults to true, and Pair holds two
 * mutable values of any types.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public class CimKey
    {
        public string Key { get; set; }

        public bool CaseSensitive { get; set; }

        public CimKey(string key, bool caseSensitive = true)
        {
            Key = key;
            CaseSensitive = caseSensitive;
        }
    }

    public class Pair<T, U>
    {
        /// <summary>
        /// Leaves both items at their type defaults, such as null for string or 0 for int.
        /// </summary>
        public Pair()
        {
        }

        public Pair(T item1, U item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T Item1
        {
            get;
            set;
        }

        public U Item2
        {
            get;
            set;
        }
    }
}
