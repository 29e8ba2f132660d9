namespace dradaria.agent.framework.util.FSM
{
    /// <summary>
    /// This class experiments with the creation of special state subclasses. In this case
    /// it encapsulates nesting FSM, allowing a new machine to be started when the state
    /// representing it is entered. This implementation doesn't actually wait for the machine
    /// to complete, it's a fire and forget sub FSM you can start.
    /// </summary>
    public class SubFSMState<TEnum, TSubEnum> : State<TEnum>
    {
        private AbstractFSM<TSubEnum> subFSM;
        public SubFSMState(TEnum state)
            : base(state) { }

        internal override void Enter(object[] args)
        {
            // Subscribers to OnEnter run before the nested machine is started.
            base.Enter(args);
            // Without a nested machine this behaves like a plain State. Whether Start waits for
            // the inner machine depends on that machine's ThreadingMode.
            if (subFSM != null)
            {
                subFSM.Start();
            }
        }
        public AbstractFSM<TSubEnum> SubFSM
        {
            get { return subFSM; }
            set { subFSM = value; }
        }
    }
}
