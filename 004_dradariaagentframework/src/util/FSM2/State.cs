/*
 * Ties an enum value to an optional OnExecute callback, which FSM invokes with its Tag by
 * reference. CreateStates builds one state per enum value.
 */
using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.util.FSM2
{
    /// <summary>
    /// Implementation of the FSM states; attaches an enum value to the state.
    /// </summary>
    /// <typeparam name="TEnum"></typeparam>
    public class State<TEnum>
    {
        public delegate void ExecuteEventHandler(ref object arg);


        private TEnum state;
        public TEnum EnumValue
        {
            get
            {
                return state;
            }
        }
        public ExecuteEventHandler OnExecute;
        public State(TEnum state)
        {
            this.state = state;
        }


        public static Dictionary<TEnum,State<TEnum>> CreateStates()
        {
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("Type provided must be an Enum.", "TEnum");
            }
            Dictionary<TEnum, State<TEnum>> states = new Dictionary<TEnum, State<TEnum>>();

            Array values = Enum.GetValues(typeof(TEnum));
            // Enum.GetValues lists every name, so an enum with two names for the same value makes
            // Add throw ArgumentException.
            foreach (TEnum e in values)
            {
                states.Add(e, new State<TEnum>(e));
            }
            return states;
        }
    }
}
