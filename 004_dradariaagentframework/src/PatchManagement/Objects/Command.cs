/*
 * Holds one command line to run, with Cmd and Args mapped to XML elements, and Error and ExitCode
 * to carry its outcome. Copying through the second constructor gives a new command with the same
 * Cmd and Args but a fresh outcome.
 */
using System;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    /// <summary>
    /// Command object  
    /// </summary>
    [Serializable()]
    public class Command
    {
        #region private

        protected string _cmd;
        protected string _args;
        /// <summary>
        /// ExitCode reads -1 until a caller sets it.
        /// </summary>
        private int _exitCode = -1;

        #endregion private

        #region ctors

        public Command()
        {
        }

        /// <summary>
        /// Copies only Cmd and Args, so the copy's Error is null and its ExitCode is -1; a null
        /// command throws NullReferenceException.
        /// </summary>
        public Command(Command command)
        {
            this.Cmd = command.Cmd;
            this.Args = command.Args;
        }

        #endregion ctors

        #region public

        [System.Xml.Serialization.XmlElementAttribute("Cmd")]
        public string Cmd
        {
            get { return _cmd; }
            set { _cmd = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute("Args")]
        public string Args
        {
            get { return _args; }
            set { _args = value; }
        }


        public string Error { get; set; }


        public int ExitCode
        {
            get { return _exitCode; }
            set { _exitCode = value; }
        }

        #endregion
    }
}
