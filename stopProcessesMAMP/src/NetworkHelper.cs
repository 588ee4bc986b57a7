/*
 * Static network helpers for this process: listing the host's IPv4 addresses, probing local TCP
 * ports, validating port and host-name text, building the URL that opens a site, pinging the
 * download host and picking a repository server name. The methods share no state and can be called
 * in any order. IsPortAvailable and CheckIfLocalPortIsOpen catch every exception, write it to
 * debug output and return false. GetInterNetworkIPAddress and CheckIfInternetConnectionIsOn let
 * DNS and ping errors reach the caller.
 */
using MAMP.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace stopProcessesMAMP
{
    public class NetworkHelper
    {
        /// <summary>
        /// These delegates only declare callback signatures; no method in this class invokes them.
        /// </summary>
        public delegate void HandleRequest();
        public delegate void HandleRequestInBoolOutVoid(bool type);
        public delegate void HandleRequestInIntOutVoid(int type);
        public delegate void HandleChangeWithNumberId(int id);
        public delegate void HandleError(string app, int port);

        /// <summary>
        /// Resolves the local host name through DNS and keeps only InterNetwork (IPv4) entries as
        /// strings, so IPv6 addresses are dropped. The result is an empty list when the host has no
        /// IPv4 address, and a DNS failure throws to the caller.
        /// </summary>
        public static List<string> GetInterNetworkIPAddress()
        {
            IPHostEntry host;
            List<string> ipAddresses = new List<string>();

            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddresses.Add(ip.ToString());
                }
            }

            return ipAddresses;
        }
        /// <summary>
        /// Checks whether the port can be bound by starting a listener on the first address DNS
        /// returns for "localhost" and stopping it at once. The probe covers only that one address,
        /// which may be IPv4 or IPv6 depending on resolution order.
        /// </summary>
        public static bool IsPortAvailable(int port)
        {
            try
            {
                
                IPHostEntry hostEntry = Dns.GetHostEntry("localhost");
                IPAddress ipAddress = hostEntry.AddressList[0];
                TcpListener tcpListener = new TcpListener(ipAddress, port);
               
                // Start throws SocketException when another socket already holds the port, and the
                // catch below turns that into false.
                tcpListener.Start();
                tcpListener.Stop();
                return true;
            }
            catch (SocketException socketEx)
            {
                System.Diagnostics.Debug.WriteLine(socketEx.Message);
            }

            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Accepts only text that converts to an integer in 1..65535, so "0" and "65536" both give
        /// false.
        /// </summary>
        public static bool GetPortNumberFromText(string text, out int port)
        {
            if(Conversions.IntgerFromString(text, out port) && port > 0 && port < 65536)
            {
                return true;
            }
            return false;
        }
        public static bool GetVirtualHostNameFromText(string text, out string hostname)
        {
            hostname = null;
            if (!string.IsNullOrEmpty(text) && !string.IsNullOrWhiteSpace(text) && Uri.CheckHostName(text) != UriHostNameType.Unknown)
            {
                hostname = text;
                return true;
            }
            return false;
        }

        public static string CreateLinkToOpenSite(int defapacheport, int defsslport, string servername, bool isSsl, string hostport)
        {
            string link = "http://";
            if (isSsl)
            {
                link = "https://";
            }
            link += servername;

            if (!string.IsNullOrEmpty(hostport) && !string.IsNullOrWhiteSpace(hostport))
            {
                link += ":" + hostport;
            }
            else
            {

                if (isSsl)
                {
                    if (defsslport != 443)
                    { 
                        link += ":" + defsslport.ToString();
                    }
                }
                else
                {
                    if (defapacheport != 80)
                    {
                        link += ":" + defapacheport.ToString();
                    }
                }
            }
            return link;
        }

        /// <summary>
        /// Sends one ICMP echo with a 32-byte ASCII payload and don't-fragment set to the
        /// configured download host. Only IPStatus.Success counts as online, so a reply slower than
        /// the timeout reads as offline. Ping.Send throws PingException, for example when the name
        /// cannot be resolved, and that exception is not caught here.
        /// </summary>
        public static bool CheckIfInternetConnectionIsOn()
        {
            using (Ping ping = new Ping())
            {
                PingOptions options = new PingOptions();
                options.DontFragment = true;

                // Create a buffer of 32 bytes of data to be transmitted.
                string data = String.Empty;
                for (int k = 0; k < 32; k++)
                {
                    data += "a";
                }
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                // Timeout in milliseconds for the single echo request.
                int timeout = 120;
                PingReply pr = ping.Send(Constants.mampdownloadsite, timeout, buffer, options);

                if (pr.Status == IPStatus.Success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Random.Next has an exclusive upper bound, so the result is one of "packages1" through
        /// "packages10".
        /// </summary>
        public static string RandomizeMAMPRepositoryServerName()
        {
            Random randomizer = new Random();
            int number = randomizer.Next(1, 11);
            return "packages" + number;
        }

        /// <summary>
        /// Connecting succeeds only when something is already listening, so true here means the
        /// port is in use. This is the opposite sense from IsPortAvailable. Only the IPv4 loopback
        /// is tried, and a refused connection or any other exception gives false.
        /// </summary>
        public static bool CheckIfLocalPortIsOpen(int port)
        {
            TcpClient tcpClient = new TcpClient();
            try
            {
                tcpClient.Connect("127.0.0.1", port);
                tcpClient.Close();
                return true;
            }
            catch (Exception ex)
            {
                tcpClient.Close();
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return false;
        }
    }
}
