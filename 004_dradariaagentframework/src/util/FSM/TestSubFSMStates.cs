/*
 * Nests one machine inside another. The second outer state is replaced by a SubFSMState, whose
 * Enter runs the base OnEnter handlers and then starts the inner machine. Both machines get one
 * state per enum value from CreateStates, chained in a line with SetNextState. The first state is
 * the initial state and the Completed state is the final one. Every state prints its enum value on
 * entry, so the console shows the path taken.
 */
using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.util.FSM
{  
    class TestSubFSMStates
    {
        enum InnerStates
        {
            InnerStateA,
            InnerStateB,
            InnerStateCompleted
        }

        enum OuterStates
        {
            OuterState1,
            OuterState2_TheOneWithTheInnerFSM,
            OuterState3,
            OuterStateCompleted
        }

        static void Main(string[] args)
        {
            var outterMachine = new OpenFSM<OuterStates>();
            var innerMachine = new OpenFSM<InnerStates>();

            var outterStates = State<OuterStates>.CreateStates();
            var innerStates = State<InnerStates>.CreateStates();

            var middleState = new SubFSMState<OuterStates, InnerStates>(OuterStates.OuterState2_TheOneWithTheInnerFSM);

            innerMachine.ThreadingMode = FSMThreadingMode.SameThread;  //this means that the current thread will await
            middleState.SubFSM = innerMachine;      //the completion of the submachine (requires the state to be SubFSMState type)

            // This replacement must come before the chaining loop. Otherwise the plain State made
            // by CreateStates would be linked in, and the sub machine would never be started.
            outterStates[OuterStates.OuterState2_TheOneWithTheInnerFSM] = middleState;

            State<OuterStates> last = null;     //setting up state transitions
            // Links each state to the one enumerated after it. The last state gets no transition.
            foreach (var s in outterStates.Values)
            {
                if (last != null)
                    last.SetNextState(s);
                last = s;
            }

            State<InnerStates> last2 = null;
            foreach (var s in innerStates.Values)
            {
                if (last2 != null)
                    last2.SetNextState(s);
                last2 = s;
            }

            // The values are copied into arrays only so the first state of each machine can be
            // taken by index.
            var sarry = new State<OuterStates>[outterStates.Count];
            outterStates.Values.CopyTo(sarry, 0);
            var sarry2 = new State<InnerStates>[innerStates.Count];
            innerStates.Values.CopyTo(sarry2, 0);

            outterMachine.InitialState = sarry[0];
            innerMachine.InitialState = sarry2[0];

            outterMachine.FinalState = outterStates[OuterStates.OuterStateCompleted];
            innerMachine.FinalState = innerStates[InnerStates.InnerStateCompleted];

            // show the path we take.
            foreach (var s in outterStates.Values)
            {
                // These handlers are attached after the replacement, so middleState is the
                // instance that prints. The overload of s_OnEnter is chosen by the State type.
                s.OnEnter += s_OnEnter; 
            }
            foreach (var s in innerStates.Values)
            {
                s.OnEnter += s_OnEnter;
            }
            outterMachine.Start();

            Console.WriteLine("Done");
            Console.ReadLine();
        }

        static void s_OnEnter(State<OuterStates> sender, object[] args)
        {
            Console.WriteLine(sender.EnumValue.ToString());
        }
        static void s_OnEnter(State<InnerStates> sender, object[] args)
        {
            Console.WriteLine(sender.EnumValue.ToString());
        }
    }
}
