/*
 * Delegate types for callbacks: plain completion, an exception, a process id, or text output.
 */
using System;

namespace MAMP.Utility.ServiceHelper
{
    public delegate void HandleRequest();
    public delegate void HandleErrorRequest(Exception e);
    public delegate void HandleRequestWithProcessID(int processId);
    public delegate void HandleRequestWithResult(string result);
}
