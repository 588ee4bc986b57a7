using System;

namespace stopProcessesMAMP
{
    class Program
    {
        /// <summary>
        /// Stops every process of the bundle; the MySQL port for mysqladmin is the first argument,
        /// else the bundle's 8889.
        /// </summary>
        static void Main(string[] args)
        {
            int mysqlport = 8889;
            if (args.Length > 0)
            {
                mysqlport = Convert.ToInt32(args[0]);
            }
            ProccessStartManager.StopAllMAMPFreeProcessesBlockUI(mysqlport);
        }
    }
}
