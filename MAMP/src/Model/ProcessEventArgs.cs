/*
 * Event data carrying one text message, set by the constructor and changeable afterwards through
 * the property.
 */
using System;

namespace MAMP.Model
{
    public class ProcessEventArgs : EventArgs
    {
        private string _message;
        public string message
        {
            get { return _message; }
            set { _message = value; }
        }

        public ProcessEventArgs(string msg)
        {
            message = msg;
        }
    }
}
