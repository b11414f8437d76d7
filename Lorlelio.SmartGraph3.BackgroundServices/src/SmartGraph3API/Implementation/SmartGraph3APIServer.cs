using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.SmartGraph3API.Implementation
{
	/// <summary>
	/// Hosts the SmartGraph3 API (SOAP 1.1, BasicHttpBinding) on
	/// http://127.0.0.1:&lt;port&gt;/SmartGraph3API/ while started. It listens on the loopback
	/// address only (exact host name match). The port is the program setting SG3APIPort of the
	/// engine's settings when StartAPI is called (the GUI may have set new settings since).
	/// </summary>
	public class SmartGraph3APIServer : ISmartGraph3APIServer
	{
		private readonly object m_lock = new object();
		private readonly ISG3BackgroundServices m_sg3_background_services;
		private ushort m_port;
		private ServiceHost m_service_host;

		public SmartGraph3APIServer(ISG3BackgroundServices sg3_background_services)
		{
			m_sg3_background_services = sg3_background_services;
		}

		public bool IsStarted
		{
			get { lock (m_lock) { return m_service_host != null; } }
		}

		/// <summary>
		/// Does nothing when already started on the port set now; started on another port, it
		/// moves to the new one. A failure (port in use) is logged and leaves the API stopped.
		/// </summary>
		public void StartAPI()
		{
			lock (m_lock)
			{
				ushort port = m_sg3_background_services.BackgroundSettings.ProgramSettings.SG3APIPort;
				if (m_service_host != null)
				{
					if (port == m_port)
					{
						return;
					}
					StopAPI();
				}
				m_port = port;
				ServiceHost service_host = null;
				try
				{
					service_host = new ServiceHost(new SmartGraph3APIService(m_sg3_background_services.DataSource),
						new Uri(String.Format("http://127.0.0.1:{0}/SmartGraph3API/", m_port)));
					service_host.AddServiceEndpoint(typeof(ISmartGraph3API),
						new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
					service_host.Description.Behaviors.Add(new FaultExceptionHandler());
					service_host.Open();
					m_service_host = service_host;
					ErrorLog.WriteLog("{0}.{1}(): API started on port {2}", MethodBase.GetCurrentMethod().DeclaringType,
						MethodBase.GetCurrentMethod().Name, m_port);
				}
				catch (Exception ex)
				{
					ErrorLog.WriteLog("{0}.{1}(): API not started on port {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
						MethodBase.GetCurrentMethod().Name, m_port, ex.ToString());
					if (service_host != null)
					{
						service_host.Abort();
					}
				}
			}
		}

		public void StopAPI()
		{
			lock (m_lock)
			{
				if (m_service_host == null)
				{
					return;
				}
				try
				{
					m_service_host.Close();
				}
				catch (Exception ex)
				{
					ErrorLog.WriteLog("{0}.{1}(): {2}", MethodBase.GetCurrentMethod().DeclaringType,
						MethodBase.GetCurrentMethod().Name, ex.ToString());
					m_service_host.Abort();
				}
				m_service_host = null;
				ErrorLog.WriteLog("{0}.{1}(): API stopped", MethodBase.GetCurrentMethod().DeclaringType,
					MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Sends a FaultException thrown by the service as the SOAP fault it describes (its reason
		/// and code), as WCF on .NET does: Mono's dispatcher replaces it with an "internal error"
		/// fault unless exception details (stack traces) are included.
		/// </summary>
		private class FaultExceptionHandler : IErrorHandler, IServiceBehavior
		{
			public bool HandleError(Exception error)
			{
				return error is FaultException;
			}

			public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
			{
				FaultException fault_exception = error as FaultException;
				if (fault_exception != null)
				{
					fault = Message.CreateMessage(version, fault_exception.CreateMessageFault(), fault_exception.Action);
				}
			}

			public void AddBindingParameters(ServiceDescription service_description, ServiceHostBase service_host_base,
				Collection<ServiceEndpoint> endpoints, BindingParameterCollection binding_parameters)
			{
			}

			public void ApplyDispatchBehavior(ServiceDescription service_description, ServiceHostBase service_host_base)
			{
				foreach (ChannelDispatcher channel_dispatcher in service_host_base.ChannelDispatchers)
				{
					channel_dispatcher.ErrorHandlers.Add(this);
				}
			}

			public void Validate(ServiceDescription service_description, ServiceHostBase service_host_base)
			{
			}
		}
	}
}
