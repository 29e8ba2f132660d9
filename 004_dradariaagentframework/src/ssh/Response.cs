/*
 * JSON shape of a handler reply, with result payload, error text and exit code; SshCommand.Execute
 * reads command output into it.
 */
using Newtonsoft.Json;

namespace dradaria.agent.framework.ssh
{
    public class Response
    {
        [JsonProperty("result")]
        public object Result { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }
    }
}
