namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Task parameter names of the System Defense (circuit breaker) task, and the values of its
    /// action, which are compared without regard to case.
    /// </summary>
    public static class CBTypes
    {
        public const string PARAM_HOSTS = "Hosts";
        public const string PARAM_ALLOW_PROBE = "AllowProbe";
        public const string PARAM_PORT = "Port";
        public const string PARAM_TIMEOUT = "Timeout";
        public const string PARAM_POLICY_PRECEDENCE = "PolicyPrecedence";
        public const string PARAM_ADDRESS_FILTERS = "AddressFilters";
        public const string PARAM_ACTION = "Action";
        public const string PARAM_ACTION_ENABLE = "Enable";
        public const string PARAM_ACTION_DISABLE = "Disable";
    }
}
