/*
 * Base for web server launchers that run a chain of steps. SetNextProgramEntity stores the next
 * step as a delegate, and StartNextOperation or OperationSuccess invokes it when one is set, doing
 * nothing otherwise. Failures and caught exceptions are turned into thrown exceptions, and WaitFor
 * lets subclasses block until a readiness check passes.
 */
using System;
using System.Threading;
using MAMP.Utility.ServiceHelper;

namespace MAMP.Model
{
    public abstract class BaseWebServer
    {
        protected string PhpVersion { get; set; }
        protected string PhpConf { get; set; }
        protected string PhpHost { get; set; }
        protected int PhpCGIPort { get; set; }
        protected HandleRequest request { get; set; }

        public void SetNextProgramEntity(HandleRequest request)
        {
            this.request = request;
        }

        public void StartNextOperation()
        {
            if (request != null)
                request();
        }

        public void OperationSuccess()
        {
            StartNextOperation();
        }

        /// <summary>
        /// Throws, so a start that fails reaches the caller of StartProcesses.
        /// </summary>
        public void OperationFailed()
        {
            throw new Exception("The web server did not start in time.");
        }

        public void OperationException(Exception exc)
        {
            throw new Exception("The web server could not be started.", exc);
        }

        /// <summary>
        /// Polls the check up to 10 times at one second.
        /// </summary>
        protected bool WaitFor(Func<bool> check)
        {
            // Ten failed checks with one-second sleeps are followed by one last check, so the
            // check runs up to 11 times over about ten seconds before false is returned.
            for (int i = 0; i < 10; i++)
            {
                if (check())
                    return true;
                Thread.Sleep(1000);
            }
            return check();
        }
    }
}
