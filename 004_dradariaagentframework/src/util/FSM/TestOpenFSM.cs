/*
 * Wires up an OpenFSM from outside instead of subclassing it. It has two states that print on
 * entry, an explicit transition from s1 to s2, and a StateChanged handler that prints each new
 * state. DoTest starts the machine, sleeps 2.5 seconds and then assigns y.
 */
using System;
using System.Threading;

namespace dradaria.agent.framework.util.FSM
{    
    class TestOpenFSM
    {
        enum test
        {
            s1,
            s2
        };

        private int y = 2;
        static void Main(string[] args)
        {
            TestOpenFSM t = new TestOpenFSM();
            t.DoTest();
            Console.WriteLine("Done");
            Console.ReadLine();
        }

        private void DoTest()
        {
            var fsm = new OpenFSM<test>();
            var s1 = new State<test>(test.s1);
            s1.OnEnter += s1_OnEnter;
            var s2 = new State<test>(test.s2);
            s2.OnEnter += s2_OnEnter;

            // The transition object carries both the target state and the condition delegate. It
            // has no effect until it is added to s1.
            var s1Tos2 = new ExplicitStateTransition<test>();
			s1Tos2.NextState = s2;
            s1Tos2.ComputeExitCondition += transitionFromS1ToS2_ComputeExitCondition;             

            s1.AddTransition(s1Tos2);

            fsm.InitialState = s1;
            fsm.StateChanged += fsm_StateChanged;

            fsm.Start();    //this method is non-blocking (as in uses its own thread)

            Thread.Sleep(2500);

            Console.WriteLine("Program setting y = 1");
            y = 1;
        }

        void fsm_StateChanged(test newState)
        {
            Console.WriteLine("New stage = " + newState);
        }

        /// <summary>
        /// Returns true every time it is asked, so leaving s1 needs no outside change.
        /// </summary>
        bool transitionFromS1ToS2_ComputeExitCondition()
        {
            return true;
        }

        void s1_OnEnter(State<test> sender, object[] args)
        {
            Console.WriteLine("s1");
        }

        void s2_OnEnter(State<test> sender, object[] args)
        {
            Console.WriteLine("s2");
        }
    }
}
