namespace dradaria.agent.framework.Communication
{
    public enum PandaOrGenericFiles
    {
        /// <summary>
        /// The order fixes the numeric values, Panda 0, GenericFiles 1, CA 2.
        /// </summary>
        Panda, GenericFiles, CA
    }
}
