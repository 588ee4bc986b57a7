/*
 * Contract for a server that reports its name, port and running state, starts and stops its
 * processes, and takes success, failure or exception callbacks.
 */
using System;
using MAMP.Utility.ServiceHelper;

namespace MAMP.Interfaces
{
    public interface IWebServer
    {
        string GetName();
        bool IsRunning();
        int GetPort();
        void StartProcesses();
        void StopProcesses();
        void OperationSuccess();
        void OperationFailed();
        void OperationException(Exception exc);
        void SetNextProgramEntity(HandleRequest request);
        void StartNextOperation();
    }
}
