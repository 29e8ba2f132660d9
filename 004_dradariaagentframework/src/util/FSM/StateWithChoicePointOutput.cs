using System;
using System.Collections.Generic;
using System.Linq;

namespace dradaria.agent.framework.util.FSM
{
    /// <summary>
    /// State with Choicepoint Output Object
    /// </summary>
    /// <typeparam name="TEnum"></typeparam>
    public class StateWithChoicePointOutput<TEnum> : State<TEnum>
    {
        /// <summary>
        /// A delegate for the OnEnter Event that returns a StateTransition during 'Enter'
        /// This is useful if after entering this state, the state can determine how to exit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public delegate StateTransition<TEnum> OnEnterWithReturnArgsDelegate(State<TEnum> sender, object[] args);
        /// <summary>
        /// Event triggered when entering
        /// </summary>
        private OnEnterWithReturnArgsDelegate onEnterWithReturnHandler;
        /// <summary>
        /// Transition generated from the event result
        /// </summary>
        private StateTransition<TEnum> outputTransition;
        /// <summary>
        /// Result of running the OnEnter event
        /// </summary>
        private object[] executionResults;
        /// <summary>
        /// The only method we need to override is the method that determines
        /// the transition
        /// </summary>
        /// <returns></returns>
        internal override State<TEnum> GetNextStateIfReady()
        {
            // Only the transition returned by the last Enter is consulted; transitions added
            // through AddTransition or SetNextState are ignored here. The field stays null until a
            // handler has run, or when the handler returned null, and the state then never reports
            // itself ready.
            if (outputTransition == null) { return null; }

            if (outputTransition.DoComputeExitCondition())
            {
                if (outputTransition.NextState == null)
                {
                    throw new Exception("NextState is not defined.");
                }
                return outputTransition.NextState;
            }
            return null;
        }
        public StateWithChoicePointOutput(TEnum state)
            : base(state)
        {

        }
        /// <summary>
        /// This event is triggered when the OpenFSM identifies this state as
        /// the next active state and the machine begins performing operations on it.
        /// </summary>
        public new event OnEnterWithReturnArgsDelegate OnEnter
        {
            // This hides the base OnEnter. Handlers subscribed through a State<TEnum> reference go
            // to the base delegate, which the Enter override below never calls.
            add
            {
                OnEnterWithReturnArgsDelegate current;
                // Same compare-and-swap retry loop as in State, for the returning delegate.
                OnEnterWithReturnArgsDelegate value2 = this.onEnterWithReturnHandler;
                do
                {
                    current = value2;
                    OnEnterWithReturnArgsDelegate handler2 = (OnEnterWithReturnArgsDelegate)Delegate.Combine(current, value);
                    value2 = System.Threading.Interlocked.CompareExchange<OnEnterWithReturnArgsDelegate>(ref this.onEnterWithReturnHandler, handler2, current);
                }
                while ((object)value2 != (object)current);
            }
            remove
            {
                OnEnterWithReturnArgsDelegate current;
                OnEnterWithReturnArgsDelegate value2 = this.onEnterWithReturnHandler;
                do
                {
                    current = value2;
                    OnEnterWithReturnArgsDelegate handler2 = (OnEnterWithReturnArgsDelegate)Delegate.Remove(current, value);
                    value2 = System.Threading.Interlocked.CompareExchange<OnEnterWithReturnArgsDelegate>(ref this.onEnterWithReturnHandler, handler2, current);
                }
                while ((object)value2 != (object)current);
            }            
        }
        /// <summary>
        /// This method encapsulate the behavior of what happens when we enter this state. If we've
        /// defined a lambda expression, we'll call it here and store the result.
        /// </summary>
        /// <returns></returns>
        internal override void Enter(object[] args)
        {
            // With no handler the previous outputTransition is kept, so a re-entered state reuses
            // the transition from its earlier entry.
            if (onEnterWithReturnHandler != null)
            {
                // With several subscribers all run, but only the last one's returned transition is
                // kept.
                outputTransition = onEnterWithReturnHandler(this, args);
            }
        }
        /// <summary>
        /// Nothing in this class reads or writes these results; they are only carried for callers.
        /// </summary>
        public object[] ExecutionResults
        {
            get { return executionResults; }
            set { executionResults = value; }
        }
    }
}
