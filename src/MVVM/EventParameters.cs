/*
 * Carries one event's sender and arguments together with a command and its parameter, so all four
 * travel as a single object.
 */
using System;
using System.Windows.Input;

namespace MVVM
{
    public class EventParameters
    {
        public object Sender
        {
            get;
            set;
        }

        public EventArgs EventArgs
        {
            get;
            set;
        }

        public ICommand Command
        {
            get;
            set;
        }

        public object CommandParameter
        {
            get;
            set;
        }

        /// <summary>
        /// Internal, so only code in this assembly can create instances, but the public setters
        /// still let any holder change each value afterward.
        /// </summary>
        internal EventParameters(ICommand command, object sender, EventArgs e,
          object parameter)
        {
            this.Command = command;
            this.Sender = sender;
            this.EventArgs = e;
            this.CommandParameter = parameter;
        }
    }
}
