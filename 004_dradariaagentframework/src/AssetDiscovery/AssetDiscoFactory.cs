/*
 * Keeps one process-wide registry that maps each collector type to a single builder, and turns
 * registered builders into collectors on request. Builders arrive through
 * RegisterAssetCollectorBuilder. The Get methods ask the matching builders to build, so every call
 * returns new collector objects rather than cached ones. All access to the registry locks the
 * builder dictionary, and a type with no builder is left out of the results.
 */
using System.Collections.Generic;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.AssetDiscovery
{
    public class AssetDiscoFactory
    {
        public enum AssetCollectorType
        {
            WsusPatchInfo,
            WsusPatchesNeeded,
            SnmpProbe,
            PortProbe,
            Backup,
            WsusScanner,
            VMwareProbe,
            ADDomain,
            AMP
        }

        private static object syncRoot = new object();  

        /// <summary>
        /// volatile stops the double-checked test in Instance from seeing a reference to a factory
        /// whose constructor has not finished setting _AssetBuilders.
        /// </summary>
        private static volatile AssetDiscoFactory _Instance;

        private Dictionary<AssetCollectorType, IAssetCollectorBuilder> _AssetBuilders;

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static AssetDiscoFactory Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (syncRoot )
                    {
                        // The second test covers a thread that waited on syncRoot while another
                        // thread was creating the instance, so only one factory is made.
                        if (_Instance == null)
                            _Instance = new AssetDiscoFactory();
                    }
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Consturctor
        /// </summary>
        private AssetDiscoFactory()
        {
            _AssetBuilders = new Dictionary<AssetCollectorType, IAssetCollectorBuilder>();
        }

        /// <summary>
        /// Registers the builders based on DI
        /// </summary>
        /// <param name="builder"></param>
        public void RegisterAssetCollectorBuilder(IAssetCollectorBuilder builder)
        {
            lock (_AssetBuilders)
            {
                // The first builder registered for a type wins, and a later one with the same
                // CollectorType is ignored rather than swapped in. A null builder throws
                // NullReferenceException when its CollectorType is read.
                if (!_AssetBuilders.ContainsKey(builder.CollectorType))
                    _AssetBuilders[builder.CollectorType] = builder;   
            }
        }

        /// <summary>
        /// Returns all registered asset collectors
        /// </summary>
        /// <returns></returns><
        public List<IAssetCollector> GetAssetCollectors()
        {
            List<IAssetCollector> collectors = new List<IAssetCollector>();
            lock (_AssetBuilders)
            {       
                foreach(IAssetCollectorBuilder builder in _AssetBuilders.Values )
                {
                    // A builder that returns null puts a null entry in this list, whereas the
                    // type-list overload drops nulls.
                    collectors.Add( builder.BuildAssetCollector());
                }
            }

            return collectors;
        }

        /// <summary>
        /// Returns collectors of the given list of collector types; 
        /// if some collector type is not registered, it just ignores it.
        /// </summary>
        /// <param name="collectorTypes"></param>
        /// <returns></returns>
        public List<IAssetCollector> GetAssetCollectors( IEnumerable<AssetCollectorType> collectorTypes  )
        {
            List<IAssetCollector> collectors = new List<IAssetCollector>();

            IAssetCollector collector;
            lock (_AssetBuilders)
            {
                foreach (AssetCollectorType collectType in collectorTypes)
                {
                    // GetAssetCollector takes the same lock again, which works because Monitor
                    // locks are reentrant for the thread that holds them. A type listed twice
                    // yields two separate collectors, and a null collectorTypes throws when it is
                    // enumerated.
                    collector = GetAssetCollector(collectType);
                    if (collector != null)
                        collectors.Add(collector);
                }
            }

            return collectors;
        }

        /// <summary>
        /// Returns the asset collector of the given type
        /// </summary>
        /// <param name="collectType"></param>
        /// <returns></returns>
        public IAssetCollector GetAssetCollector(AssetCollectorType collectType)
        {
            IAssetCollector collector = null;
            lock (_AssetBuilders)
            {
                // The key test and the lookup both run under the lock, so no registration can come
                // in between them.
                if (_AssetBuilders.ContainsKey(collectType))
                {
                    collector = _AssetBuilders[collectType].BuildAssetCollector();
                }
            }

            return collector;
        }

    }
}
