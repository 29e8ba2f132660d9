/*
 * Calls NotificationTypeScheduleHelper.IsScheduleOn with fixed sets of arguments and prints each
 * result after a hand-written text label. The calls come in groups separated by a "===" line, so
 * the output is meant to be read by eye. Nothing is asserted, and the exit code does not reflect
 * the results.
 */
using System;


namespace dradaria.agent.framework.util {
    class NotificationTypeScheduleHelper_Test {

        /// <summary>
        /// Each call is evaluated before its line is written, so the output order matches the order
        /// of the calls.
        /// </summary>
        static void Main(string[] args) {
            // The label is joined to the bool result with no separator, so a line reads like
            // ('0,1,2,3,4,5,6', 18, 00, 23)True. The label is not built from the arguments and
            // must be edited alongside them. The literal 00 is plain decimal zero in C#, which has
            // no octal literals.
            Console.WriteLine("('0,1,2,3,4,5,6', 18, 00, 23)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,5,6", 18, 00, 23));
            Console.WriteLine("('0,1,2,3,4,5,6', 18, 00, 2)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,5,6", 18, 00, 2));
            Console.WriteLine("('0,1,2,3,4,5,6', 18, 00, 16)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,5,6", 18, 00, 16));
            Console.WriteLine("('0,1,2,3,4,5,6', 18, 00, 1)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,5,6", 18, 00, 1));
            // Groups are separated by this line. Within each group the first three arguments stay
            // fixed and only the last one changes, over 23, 2, 16 and 1.
            Console.WriteLine("===");

            // This group repeats the same pattern, with a comma-separated list that omits 5.
            Console.WriteLine("('0,1,2,3,4,6', 18, 00, 23)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,6", 18, 00, 23));
            Console.WriteLine("('0,1,2,3,4,6', 18, 00, 2)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,6", 18, 00, 2));
            Console.WriteLine("('0,1,2,3,4,6', 18, 00, 16)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,6", 18, 00, 16));
            Console.WriteLine("('0,1,2,3,4,6', 18, 00, 1)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,6", 18, 00, 1));
            Console.WriteLine("===");

            Console.WriteLine("('0,1,2,3,4,5', 18, 00, 23)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,6", 18, 00, 23));
            Console.WriteLine("('0,1,2,3,4,5', 18, 00, 2)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,6", 18, 00, 2));
            Console.WriteLine("('0,1,2,3,4,5', 18, 00, 16)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,6", 18, 00, 16));
            Console.WriteLine("('0,1,2,3,4,5', 18, 00, 1)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3,4,6", 18, 00, 1));
            Console.WriteLine("===");

            // This group shortens the list to two entries and changes the second argument from 18
            // to 14, keeping the same four last values.
            Console.WriteLine("('5,6', 14, 00, 23)" + NotificationTypeScheduleHelper.IsScheduleOn("5,6", 14, 00, 23));
            Console.WriteLine("('5,6', 14, 00, 2)" + NotificationTypeScheduleHelper.IsScheduleOn("5,6", 14, 00, 2));
            Console.WriteLine("('5,6', 14, 00, 16)" + NotificationTypeScheduleHelper.IsScheduleOn("5,6", 14, 00, 16));
            Console.WriteLine("('5,6'', 14, 00, 1)" + NotificationTypeScheduleHelper.IsScheduleOn("5,6", 14, 00, 1));
            Console.WriteLine("===");

            // This group uses a single-entry list with the same 14, 00 pair.
            Console.WriteLine("('6', 14, 00, 23)" + NotificationTypeScheduleHelper.IsScheduleOn("6", 14, 00, 23));
            Console.WriteLine("('6', 14, 00, 2)" + NotificationTypeScheduleHelper.IsScheduleOn("6", 14, 00, 2));
            Console.WriteLine("('6', 14, 00, 16)" + NotificationTypeScheduleHelper.IsScheduleOn("6", 14, 00, 16));
            Console.WriteLine("('6', 14, 00, 1)" + NotificationTypeScheduleHelper.IsScheduleOn("6", 14, 00, 1));
            Console.WriteLine("===");

            Console.WriteLine("('6', 14, 00, 23)" + NotificationTypeScheduleHelper.IsScheduleOn("6", 14, 00, 23));
            Console.WriteLine("('6', 14, 00, 2)" + NotificationTypeScheduleHelper.IsScheduleOn("6", 14, 00, 2));
            Console.WriteLine("('6', 14, 00, 16)" + NotificationTypeScheduleHelper.IsScheduleOn("6", 14, 00, 16));
            Console.WriteLine("('6', 14, 00, 1)" + NotificationTypeScheduleHelper.IsScheduleOn("6", 14, 00, 1));
            Console.WriteLine("===");

            // This group uses a four-entry list with the same 14, 00 pair and the same four last
            // values.
            Console.WriteLine("('0,1,2,3', 14, 00, 23)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3", 14, 00, 23));
            Console.WriteLine("('0,1,2,3', 14, 00, 2)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3", 14, 00, 2));
            Console.WriteLine("('0,1,2,3', 14, 00, 16)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3", 14, 00, 16));
            Console.WriteLine("('0,1,2,3'', 14, 00, 1)" + NotificationTypeScheduleHelper.IsScheduleOn("0,1,2,3", 14, 00, 1));
            Console.WriteLine("===");

            // The final block holds the last argument at 24. It varies the list and the first two
            // numbers instead, for example 17, 30 against 16, 30.
            Console.WriteLine("(3, 15, 30, 24)" + NotificationTypeScheduleHelper.IsScheduleOn("3", 15, 30, 24));
            Console.WriteLine("(1,2,5 17, 30, 24)" + NotificationTypeScheduleHelper.IsScheduleOn("1,2,5", 17, 30, 24));
            Console.WriteLine("(1,2,4 17, 30, 24)" + NotificationTypeScheduleHelper.IsScheduleOn("1,2,4", 17, 30, 24));
            Console.WriteLine("(1,2,3 17, 30, 24)" + NotificationTypeScheduleHelper.IsScheduleOn("1,2,3", 17, 30, 24));
            Console.WriteLine("(1,2,3, 16, 30, 24)" + NotificationTypeScheduleHelper.IsScheduleOn("1,2,3", 16, 30, 24));
            Console.WriteLine("(1,2,3,4 16, 30, 24)" + NotificationTypeScheduleHelper.IsScheduleOn("1,2,3,4", 16, 30, 24));
            // This call uses the same list as the line before, so the two lines differ only in the
            // second argument (16 versus 0).
            Console.WriteLine("(1,2,3,4 00, 30, 24)" + NotificationTypeScheduleHelper.IsScheduleOn("1,2,3,4", 00, 30, 24));

        }

    }
}
