/*
 * Runs an FSM over a four-value enum from a to d on the calling thread. It enters a, which sets
 * the tag to 5, then b, which replaces the tag with a list, then c. State c sleeps five seconds
 * and throws, so OnException prints the error, DoWork ends before d is entered, and Start returns.
 */
using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.util.FSM2
{
    class Test
    {
        enum test : int
        {
            a=1,
            b=2,
            c=3,
            d=4
        }
        static void Main(string[] args)
        {
            FSM<test> tFSM = new FSM<test>(test.a,test.d);
            tFSM.OnEntering += entering;
            tFSM.OnTransition += transition;
            tFSM.OnException += error;
            tFSM[test.a].OnExecute += a;
            tFSM[test.b].OnExecute += b;
            tFSM[test.c].OnExecute += c;
            tFSM.ThreadingMode = FSMThreadingMode.SameThread;
            tFSM.Start();
            Console.ReadLine();
            // Start has already returned with running false, so this Stop does nothing.
            tFSM.Stop();
            Console.WriteLine("Finished");
            Console.ReadLine();
        }
        static void entering(test state,ref object arg)
        {
            
            Console.WriteLine("Entering " + state);
        }

        static void a(ref object arg)
        {
            arg = 5;
        }

        static void b(ref object arg)
        {
            arg = new List<Object>();
        }

        static void c(ref object arg)
        {
            System.Threading.Thread.Sleep(5000);
            throw new Exception("Error");
        }

        static void error(test state, ref object arg, object err)
        {
            if (err is Exception)
            {
                Console.WriteLine(err.ToString());
            }
            else
            {
                Console.WriteLine(err.ToString());
            }
        }

        /// <summary>
        /// Only a, b and c reach this, because DoWork stops at the final state before calling the
        /// transition, or after c throws.
        /// </summary>
        static test transition(test state,ref object arg)
        {
            switch (state)
            {
                case test.a: return test.b;
                case test.b: return test.c;
                case test.c: return test.d;
                default:
                    throw new Exception("Invalid state " + state);
            }
        }
    }
}
