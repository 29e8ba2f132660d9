/*
 * Contract for a builder that states a collector type and creates an asset collector.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public interface IAssetCollectorBuilder
    {
        AssetDiscoFactory.AssetCollectorType CollectorType { get; }
        IAssetCollector BuildAssetCollector();
    }
}
