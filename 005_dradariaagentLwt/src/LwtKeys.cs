/*
 * Integration code for the EDR handler and the helper timeout in seconds.
 */
namespace dradaria.agent.Lwt
{
    public class LwtKeys
    {
        public const string LWT_EDR                     = "MSP_LWT_S1";
        public const int DefaultExecutionTimeOutInSeconds = 300;
    }
}
