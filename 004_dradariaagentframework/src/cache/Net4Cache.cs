namespace dradaria.agent.framework.cache
{
    /// <summary>
    /// The probe's cache of the .NET Framework 4 installer. QuavoTiaCache only holds the instance
    /// beside its other caches; the tree gives it no work to do.
    /// </summary>
    public class Net4Cache
    {
        private static readonly Net4Cache instance = new Net4Cache();

        private Net4Cache()
        {
        }

        public static Net4Cache Instance
        {
            get { return instance; }
        }
    }
}
