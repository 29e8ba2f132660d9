/*
 * Calls State.CreateStates on the three-member Whatever enum, which returns a dictionary with one
 * State per enum value, and prints each state's EnumValue.
 */
using System;

namespace dradaria.agent.framework.util.FSM
{  
    class TestStateDotCreateStates
    {
        enum Whatever
        {
            State1,
            State2,
            State3
        }

        static void Main(string[] args)
        {
            var states = State<Whatever>.CreateStates();
            foreach (var s in states.Values)
            {
                Console.WriteLine(s.EnumValue.ToString());
            }

            Console.WriteLine("Done");
            Console.ReadLine();
        }
        
    }
}
