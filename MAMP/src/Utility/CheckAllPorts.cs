using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net;
using MAMP.Model;
using stopProcessesMAMP;

namespace MAMP.Utility{
	/// <summary>
	/// This class is used to check if a port is not free and
	/// report which app is using it and which port it is..
	/// </summary>
	public class CheckAllPorts{

		/// <summary>
		/// a ref to the handler to call when all port are OKO
		/// </summary>
		NetworkHelper.HandleRequest portCheckOKHandler;

		/// <summary>
		/// a ref to the handler to call when ports are not free
		/// </summary>
		NetworkHelper.HandleError portCheckFailedHandler;

		int apache;
		int mysql;
		bool IsThisFree;

		// we must report which port of which app is using the port..

		public CheckAllPorts(NetworkHelper.HandleRequest portCheckOKHandler, NetworkHelper.HandleError portCheckFailedHandler, int apache, int mysql)
		{
			this.portCheckOKHandler = portCheckOKHandler;
			this.portCheckFailedHandler = portCheckFailedHandler;
			this.apache = apache;
			this.mysql = mysql;

			IsThisFree = true;
		}
		/// <summary>
		/// Start the Chain Check
		/// </summary>
		public void StartCheckingPorts()
		{
			this.CheckApachePorts();
		}
		/// <summary>
		/// Checks Apache Ports
		/// </summary>
		public void CheckApachePorts()
		{
			// Apache currently checks a single port; the list and loop allow more ports to be
			// added.
			List<int> ports = new List<int>();
			ports.Add(apache);
			foreach (int p in ports)
			{
				if (!this.CheckSinglePort(p))
				{
					this.portCheckFailedHandler(Constants.APP_APACHE, p);
					return;
				}
			}
			// The chain stops at the first busy port, so only one failure is reported and the
			// success handler runs only when every step passes.
			this.CheckMySQLPorts();
		}
		/// <summary>
		/// Checks MySQL Ports
		/// </summary>
		public void CheckMySQLPorts()
		{
			if (!this.CheckSinglePort(mysql))
			{
				this.portCheckFailedHandler(Constants.APP_MYSQL, mysql);
				return;
			}
			this.CheckSSLPorts();
		}
		/// <summary>
		/// not supported yet, calls SMTP.
		/// </summary>
		public void CheckSSLPorts()
		{
			this.CheckSMTPPorts();
		}
		/// <summary>
		/// the last funciton in the chain, calls the success handler
		/// </summary>
		public void CheckSMTPPorts()
		{
			this.portCheckOKHandler();
		}
		/// <summary>
		/// checks a port is free or not (is anybody currently using it?)
		/// </summary>
		private bool CheckSinglePort(int port)
		{
			try
			{
				IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
				IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();

				foreach (IPEndPoint ipEndPoint in ipEndPoints)
				{
					// Any listener on this port counts, whatever local address it is bound to.
					if (ipEndPoint.Port == port)
					{
						return false;
					}                    
				}
				return true;
			}
			catch (System.Net.Sockets.SocketException)
			{
			}
			catch (Exception)
			{
			}
			// Any failure while reading the listener table counts as the port being busy, so a
			// check that cannot run is reported as a blocked port.
			return false;
		}
		/// <summary>
		/// IsThisFree is set to true in the constructor and never changed here, so this path checks
		/// Apache then MySQL directly and never falls back to the chained check.
		/// </summary>
		public void StartBasicCheckingPorts()
		{
			if (!IsThisFree)
			{
				this.StartCheckingPorts();
				return;
			}
			if (!this.CheckSinglePort(apache))
			{
				this.portCheckFailedHandler(Constants.APP_APACHE, apache);
				return;
			}
			if (!this.CheckSinglePort(mysql))
			{
				this.portCheckFailedHandler(Constants.APP_MYSQL, mysql);
				return;
			}
			this.portCheckOKHandler();
		}
	}
}
