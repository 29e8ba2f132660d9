/*
 * Contract for anything that exposes a read-only DTORequest.
 */
namespace dradaria.agent.framework
{
    public interface IDTORequestProvider
    {
        DTORequest RequestDTO
        {
            get;
        }
    }
}
