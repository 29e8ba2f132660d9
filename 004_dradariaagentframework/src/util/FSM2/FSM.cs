using System;
using System.Collections.Generic;
using System.Threading;

namespace dradaria.agent.framework.util.FSM2
{
    /// <summary>
    /// An Finite State Machine Utility class that only requires delegates to be
    /// registered with transitions.  States are a dictionary of enums provided by
    /// the calling program as TEnum.  Code uses arbitrary enum type for each
    /// application.
    /// </summary>
    /// <typeparam name="TEnum"></typeparam>
    public class FSM<TEnum>
    {
        private AgentLog logger;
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
        /// <summary>
        /// Set to true in Start() and false when thread exits for what ever reason.
        /// </summary>
        private bool running;

        public bool Running
        {
            get
            {
                return running;
            }
        }
        /// <summary>
        /// The callback function to be called every time a state is entered
        /// </summary>
        /// <param name="state"></param>
        /// <param name="tag"></param>
        public delegate void EnteringStateEventHandler(TEnum state, ref object tag);

        /// <summary>
        /// May hold several delegates; each one is invoked in turn whenever a state is entered.
        /// </summary>
        private FSM<TEnum>.EnteringStateEventHandler onEntering;

        public FSM<TEnum>.EnteringStateEventHandler OnEntering
        {
            get
            {
                return onEntering;
            }

            set
            {
                if (running)
                {
                    throw new Exception("Cannot modify event handler while running");
                }
                onEntering = value;
            }
        }

        /// <param name="state">Old state.</param>
        /// <param name="tag">Will be original object passed to Start() unless it is modified
        /// by the registered state execute callback.</param>
        /// <returns>Next state for the FSM to transition to.</returns>
        public delegate TEnum TransitionEventHandler(TEnum state,ref object tag);

        private FSM<TEnum>.TransitionEventHandler onTransition;

        public FSM<TEnum>.TransitionEventHandler OnTransition
        {
            get
            {
                return onTransition;
            }

            set
            {
                if (running)
                {
                    throw new Exception("Cannot modify event handler while running");
                }
                // Allows just one transition delegate, since only one next state can be used;
                // assigning null clears it so another can be set.
                if (value != null && (onTransition != null && onTransition.GetInvocationList().Length>0))
                {
                    throw new ArgumentException("Only one delegate can be specified", "OnTransition");
                }
                onTransition = value;
            }
        }

        /// <summary>
        /// Callback called when an exception is thrown while executing a state.
        /// Does not take control.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="err"></param>
        public delegate void ExceptionEventHandler(TEnum state, ref object tag, object err);
        private FSM<TEnum>.ExceptionEventHandler onException;

        public FSM<TEnum>.ExceptionEventHandler OnException
        {
            get
            {
                return onException;
            }

            set
            {
                if (running)
                {
                    throw new Exception("Cannot modify event handler while running");
                }
                onException = value;
            }
        }

        /// <summary>
        /// State the FSM is currently in.
        /// </summary>
        private State<TEnum> currentState;
        /// <summary>
        /// After this state runs, the loop ends without asking the transition callback.
        /// </summary>
        private State<TEnum> finalState;
        private System.Threading.Thread workerThread;

        /// <summary>
        /// Changing the current state should only be done at design time.  It cannot be
        /// changed while running.
        /// </summary>
        public TEnum CurrentState
        {
            get
            {
                return currentState.EnumValue;
            }

            set
            {
                if (running)
                {
                    throw new Exception("Cannot set current state while running");
                }
                // Throws KeyNotFoundException for a value that is not a TEnum member.
                currentState = states[value];
            }
        }

        Dictionary<TEnum, State<TEnum>> states = new Dictionary<TEnum,State<TEnum>>();

        /// <summary>
        /// Gets the state for set or get callback manipulation.
        /// </summary>
        /// <param name="e">Enum of the state to set a callback for</param>
        /// <returns>State object for the enum provided by the argument.</returns>
        public State<TEnum> this[TEnum e]
        {
            get
            {
                if (states.ContainsKey(e))
                {
                    return states[e];
                }
                return null;
            }
        }

        private FSMThreadingMode threadingMode = FSMThreadingMode.SameThread;

        public FSMThreadingMode ThreadingMode
        {
            get { return threadingMode; }
            set 
            {
                if (running)
                {
                    throw new Exception("Cannot set threading mode while running");
                }
                threadingMode = value; 
            }
        }

        /// <summary>
        /// Object passed to the callbacks.
        /// </summary>
        public object Tag;

        /// <summary>
        /// Both arguments must be TEnum members, or the dictionary lookups below throw.
        /// </summary>
        public FSM(TEnum startState,TEnum finalState)
        {
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("Type provided must be an Enum.", "TEnum");
            }

            // Builds states in ascending numeric order with one per distinct value, so aliased
            // enum names share a single State.
            TEnum[] sortedEnums = OrderEnum();

            Dictionary<TEnum, State<TEnum>> temp = State<TEnum>.CreateStates();

            for (int x = 0; x < sortedEnums.Length; x++)
            {
                states.Add(temp[sortedEnums[x]].EnumValue, temp[sortedEnums[x]]);
            }

            currentState = states[startState];
            this.finalState = states[finalState];
        }

        private TEnum[] OrderEnum()
        {
            Array a = Enum.GetValues(typeof(TEnum));

            //Removes dupicate values
            List<int> ints = new List<int>();
            for (int x = 0; x < a.Length; x++)
            {
                // The unboxing cast only succeeds for enums whose underlying type is int; any
                // other underlying type throws InvalidCastException here.
                int i = (int)a.GetValue(x);
                if (!ints.Contains(i))
                {
                    ints.Add(i);
                }
            }
            
            ints.Sort();

            List<TEnum> enums = new List<TEnum>();
            foreach (int i in ints)
            {
                // Parsing the number back gives one enum value for each distinct int;
                // enums.Contains guards against adding the same value twice.
                TEnum e = (TEnum)Enum.Parse(typeof(TEnum), i.ToString());
                if (!enums.Contains(e))
                {
                    enums.Add(e);
                }
            }

            return enums.ToArray();
        }

        private void DoWork()
        {
            try
            {
                // Each pass runs entering, then execute, then either stops at the final state or
                // asks for the next state; with a null currentState the loop spins without doing
                // anything.
                while (true)
                {
                    if (currentState != null)
                    {
                        if (OnEntering != null)
                        {
                            OnEntering(currentState.EnumValue, ref Tag);
                        }
                        if (currentState.OnExecute != null)
                        {
                            currentState.OnExecute(ref Tag);
                        }
                        
                        if (currentState == finalState)
                        {
                            break;
                        }
                        if (onTransition != null)
                        {
                            // The returned value must be a TEnum member, or the lookup throws and
                            // control goes to the catch below.
                            currentState = states[onTransition(currentState.EnumValue, ref Tag)];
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
                if (threadingMode == FSMThreadingMode.SameThread)
                {
                    System.Threading.Thread.ResetAbort();
                }
            }
            catch (Exception err)
            {
                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.Debug(err.ToString());
                }
                // Reports the state that failed; the machine does not continue afterwards.
                if (OnException != null)
                {
                    OnException(currentState.EnumValue, ref Tag,err);
                }
            }
            finally
            {
                // Cleared on every exit path so the handlers and settings can be changed again.
                running = false;
                Console.WriteLine("FSM.DoWork main try/catch/finally is terminating.");
            }
        }

        public void Start()
        {
            
            if (onTransition == null)
            {
                throw new Exception("OnTransition must be specified before calling start");
            }
            running = true;
            if(ThreadingMode==FSMThreadingMode.SameThread)
            {
                // Blocks the caller until the final state has run or an exception ends the loop.
                workerThread = System.Threading.Thread.CurrentThread;
                DoWork();
                running = false;
                return;
            }
            workerThread = new System.Threading.Thread(DoWork);
            // The worker runs in a single-threaded apartment.
            workerThread.SetApartmentState(System.Threading.ApartmentState.STA);
            workerThread.Start();
        }

        public void Stop()
        {
            if (running)
            {
                // In same-thread mode workerThread is the thread that called Start; the abort is
                // reset in DoWork so Start returns normally to that caller.
                workerThread.Abort();
            }
        }
    }
}
