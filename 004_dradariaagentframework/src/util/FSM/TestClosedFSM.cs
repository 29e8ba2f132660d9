/*
 * Shows a ClosedFSM subclass that builds its own states in Setup. s1 prints on entry and has one
 * transition to s2, guarded by a check that x equals y. Main starts the machine, waits 2.5
 * seconds, then sets Y to 1, which makes the guard true.
 */
using System;
using System.Threading;

namespace dradaria.agent.framework.util.FSM
{    
    class TestClosedFSM
    {
        enum test
        {
            s1,
            s2
        };

        class MyTestFSM : ClosedFSM<test>
        {
            public int X {
                get { return x; }
                set { x = value; }
            }

            public int Y {
                get { return y; }
                set { y = value; }
            }

            /// <summary>
            /// Starting values 1 and 2 keep the s1-to-s2 condition false until Main changes Y.
            /// </summary>
            private int x = 1;
            private int y = 2;

            //this is really what we need to do in order to define
            //the way we there will be a compile time issue if
            //we mix up our enums, because generics!
            protected override void Setup()
            {
                var s1 = new State<test>(test.s1);
                s1.OnEnter += s1_OnEnter;
                var s2 = new State<test>(test.s2);
                s2.OnEnter += s2_OnEnter;

                var s1Tos2 = new ExplicitStateTransition<test>();
			    s1Tos2.NextState = s2;
				s1Tos2.ComputeExitCondition += transitionFromS1ToS2_ComputeExitCondition;             

                // s2 can be reached only through this transition, because a State looks only at
                // its own transition list when choosing the next state.
                s1.AddTransition(s1Tos2);

                initialState = s1;
            }

            void s1_OnEnter(State<test> sender, object[] args)
            {
                Console.WriteLine("s1");
            }

            void s2_OnEnter(State<test> sender, object[] args)
            {
                Console.WriteLine("s2");
            }

            bool transitionFromS1ToS2_ComputeExitCondition()
            {
                // The fields are read each time this is called, so the value Main assigns through
                // Y is seen on the next check.
                return (x == y);
            }
        }


        static void Main(string[] args)
        {
            var fsm = new MyTestFSM();            
            fsm.Start();

            Thread.Sleep(2500);

            Console.WriteLine("Program setting y = 1");
            fsm.Y = 1;

            Console.WriteLine("Done");
            Console.ReadLine();
        }
    }
}
