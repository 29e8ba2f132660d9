/*
 * Generic contract for a source that yields a sequence of metadata items of type T.
 */
using System.Collections.Generic;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    public interface IMetadataProvider<T>
    {
        IEnumerable<T> GetMetadata();
    }
}
