/*
 * Groups the values read from one reactive action request so they can be passed around together.
 */
namespace dradaria.agent.framework.util {
    public class ReactiveActionParameters {
        public string Uuid;
        public string ActionString;
        public string JsonReq;
        public string FeatureString;
        public RequestJson RequestJsonGeneric;
    }
}
