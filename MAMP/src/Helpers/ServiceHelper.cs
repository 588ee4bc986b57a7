using System;
using System.ServiceProcess;

namespace MAMP.Helpers
{
    /// <summary>
    /// Queries Windows services by name.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// True when the service exists and is running. A service that cannot be queried
        /// (missing, no rights, or no service manager at all) counts as not active.
        /// </summary>
        public static bool IsServiceActive(string serviceName)
        {
            try
            {
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    return sc.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
