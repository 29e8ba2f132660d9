/*
 * Entry point for a task request; LwtModule implements it.
 */
using dradaria.agent.framework;

namespace dradaria.agent.Lwt
{
    public interface ILwtModule
    {
        DTOResponse Execute(DTORequest dtoRequest);
    }
}
