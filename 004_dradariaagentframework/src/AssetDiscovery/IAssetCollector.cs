/*
 * Contract for a collector that returns asset discovery data and states its collector type.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public interface IAssetCollector
    {
        T_CimHolder GetAssetDiscoData();
        AssetDiscoFactory.AssetCollectorType CollectorType { get; }
    }
}
