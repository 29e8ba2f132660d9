/*
 * Base for state machines whose states are State objects keyed by an enum value and registered
 * with AddState. A subclass picks the initial state, and may set errorState and finalState. Start
 * makes the initial state current if none is, then runs DoWork on the caller's thread or on a new
 * STA thread. DoWork enters the current state, stops after entering finalState, and otherwise
 * polls the state once a second for its next state before switching to it. An exception moves the
 * machine to errorState when one exists, and that state is entered with the exception as its
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace dradaria.agent.framework.util.FSM
{
    public abstract class AbstractFSM<TEnum>
    {
        public AgentLog Logger
        {
            get
            {
                return logger;
            }
            set
            {
                logger = value;
            }
        }

        protected AgentLog logger;

        protected State<TEnum> initialState;
        protected State<TEnum> currentState;
        protected State<TEnum> errorState;
        protected State<TEnum> finalState;

        public delegate void StateChangedEventHandler(TEnum newState);
        protected abstract void OnStateChanged(TEnum newState);
        /// <summary>
        /// Dictionary.Add throws ArgumentException if a state with the same enum value was already
        /// added.
        /// </summary>
        public void AddState(State<TEnum> state)
        {
            states.Add(state.EnumValue, state);
            
        } 

        protected State<TEnum> CurrentState
        {
            get
            {
                return currentState;
            }
            // OnStateChanged runs before the assignment, so during the handler GetCurrentState
            // still returns the old state; value must not be null.
            set
            {
                OnStateChanged(value.EnumValue);
                currentState = value;
            }
        }

        public State<TEnum> GetCurrentState()
        {
           return currentState;
        }

        /// <summary>
        /// The state must already be registered through AddState, or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        protected void SetInitialState(TEnum state)
        {
            initialState =  states[state];
        }
        protected Dictionary<TEnum,State<TEnum>> states = new Dictionary<TEnum,State<TEnum>>();

        public AbstractFSM()
        {
        }

        private FSMThreadingMode threadingMode = FSMThreadingMode.SameThread;

        public FSMThreadingMode ThreadingMode
        {
            get { return threadingMode; }
            set { threadingMode = value; }
        }

        Thread workerThread;

        private void DoWork()
        {
            try
            {
                while (true)
                {
                    if (currentState != null)
                    {
                        currentState.Enter(null);
                        if (currentState == finalState)
                        {
                            break;
                        }
                        State<TEnum> nextState = null;
                        // Blocks this thread, polling once per second, until the current state
                        // reports a next state.
                        while((nextState=currentState.GetNextStateIfReady())==null)
                        {
                            Thread.Sleep(1000);
                        }
                        if (nextState != null)
                        {
                            this.CurrentState = nextState;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.Debug("ThreadAbortException caught.");
                }
            }
            catch (Exception x)
            {
                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.Debug(x.Message);
                    logger.Debug(x.StackTrace);
                }
                // The error state is entered once with the exception and the loop is not resumed,
                // so DoWork then ends.
                if (errorState != null)
                {
                    this.CurrentState = errorState;
                    currentState.Enter(new object[]{x});
                }
                else
                {
                    if (logger != null && logger.IsDebugEnabled)
                    {
                        Console.WriteLine("No error state defined.");
                    }
                }
            }
            finally
            {
                Console.WriteLine("FDM.DoWork main try/catch/finally is terminating.");
            }
        }

        /// <summary>
        /// A state already set as current is kept, so Start resumes from it instead of the initial
        /// state.
        /// </summary>
        public void Start()
        {
            if (currentState == null)
            {
                this.CurrentState = initialState;
            }
            // In SameThread mode Start does not return until DoWork ends.
            if (threadingMode == FSMThreadingMode.SameThread)
            {
                DoWork();
                return;
            }
            workerThread = new System.Threading.Thread(new ThreadStart(DoWork));
            workerThread.SetApartmentState(System.Threading.ApartmentState.STA);
            workerThread.Start();            
        }

        public void Stop()
        {
            workerThread.Abort();
        }


    }
}
