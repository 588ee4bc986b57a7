/*
 * Runs Nginx with PHP over FastCGI. The constructor gets the PHP version, the php.ini path and the
 * php-cgi host and port from the Parser's nginx.conf data. StartProcesses uses these to launch
 * php-cgi before nginx. Start and stop report back through the base class's OperationSuccess,
 * OperationFailed and OperationException.
 */
using System;
using MAMP.Interfaces;
using MAMP.Utility;
using stopProcessesMAMP;

namespace MAMP.Model
{
    /// <summary>
    /// Nginx started with the install folder's nginx.conf, and the php-cgi process that its
    /// fastcgi_pass line names for PHP.
    /// </summary>
    public class NginxWebServer : BaseWebServer, IWebServer
    {
        private Parser parser;

        public NginxWebServer(Parser parser)
        {
            this.parser = parser;
            PhpVersion = parser.GetPHPversion();
            PhpConf = Settings.GetBaseMampPath() + @"conf\" + PhpVersion + @"\php.ini";
            // Each fastcgi_pass line overwrites PhpHost and PhpCGIPort, so the last line read
            // wins; with no such line, the constructor sets neither.
            foreach (string fastcgi in parser.getNginxPHPCGIPaths())
            {
                // e.g. "fastcgi_pass 127.0.0.1:9100;"
                string[] hostport = fastcgi.Replace(Constants.NginxPHPCGIPath, string.Empty).TrimEnd(';').Split(':');
                PhpHost = hostport[0].Trim();
                PhpCGIPort = Convert.ToInt32(hostport[1]);
            }
        }

        public string GetName()
        {
            return Constants.nginx_app;
        }

        public int GetPort()
        {
            return parser.getNginxListenPort();
        }

        public bool IsRunning()
        {
            return ProccessHelper.IsProcessActiveByName(Constants.PROC_NGINX);
        }

        public void StartProcesses()
        {
            string mampPath = Settings.GetBaseMampPath();
            // php-cgi starts first with no result handler, so its process id is not kept; -b binds
            // it to the host:port that nginx.conf forwards to, and a start exception from either
            // program goes to OperationException.
            ProcessStartHelper.DoShellExecuteCommandProcessIDErrorResultHandler(mampPath, @"bin\php\" + PhpVersion + @"\php-cgi.exe", " -b " + PhpHost + ":" + PhpCGIPort + " -c \"" + PhpConf + "\"", null, OperationException);
            ProcessStartHelper.DoShellExecuteCommandProcessIDErrorResultHandler(mampPath, @"bin\nginx\nginx.exe", " -p \"" + mampPath + @"bin\nginx" + "\" -c \"" + mampPath + Constants.nginxConfPath + "\"", NginxStarted, OperationException);
        }

        private void NginxStarted(int ProcID)
        {
            // The nginx process id goes unused: readiness is WaitFor on IsRunning, which looks for
            // any process named nginx.
            if (!WaitFor(IsRunning))
            {
                OperationFailed();
            }
            OperationSuccess();
        }

        public void StopProcesses()
        {
            ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_NGINX));
            // Every php-cgi process is killed by name, including ones this class did not start.
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.PROC_PHP_CGI))
            {
                ProccessHelper.KillProcessAndChildren(pid);
            }
            OperationSuccess();
        }
    }
}
