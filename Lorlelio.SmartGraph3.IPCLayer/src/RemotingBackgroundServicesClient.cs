/*
 * Client side of the link to the background services. It owns one IPCBackgroundServicesClient,
 * builds one proxy per service area over it, and hands those proxies out through its properties.
 * Each proxy gets this object as its connection, so all of their reconnects go through ReConnect
 * to the same client. A thread started at the end of the constructor polls the service for this
 * GUI client's events and passes each event, by type, to the proxy that raises it. Settings calls
 * go to the client directly, and Disconnect unregisters the client before requesting application
 * shutdown.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;

namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{
  public class RemotingBackgroundServicesClient : 
    IBackgroundServices,
    IClientConnection
  {
    #region members

    private readonly IPCBackgroundServicesClient m_background_services;
    private readonly ISG3GuiClient m_client;
    /// <summary>
    /// Not readonly because it is assigned in StartEventThread rather than in the constructor;
    /// nothing in this class joins or stops it.
    /// </summary>
    private Thread m_event_thread;

    private readonly ProxyDataSource m_data_source;
    private readonly ProxyUSBMonitor m_usb_monitor;
    private readonly ProxyDeviceManager m_device_manager;
    private readonly ProxyProtocolManager m_protocol_manager;
    private readonly ProxyUDPServer m_udp_server;
    private readonly ProxySmartGraph3API m_smartgraph3_api;
    private readonly ProxySG3UserManager m_user_manager;
    private readonly ProxyUserSpecificConfigFileStore m_user_specific_config_file_store;

    #endregion

    #region public members

    #region background services proxy specific members

    /// <summary>
    /// The proxies call this after a failed call, and a true result makes them repeat that call
    /// once.
    /// </summary>
    public bool ReConnect()
    {
      return m_background_services.ReConnect();
    }

    public RemotingBackgroundServicesClient(IIPCSettings ipc_settings, ISG3GuiClient client)
    {
      m_client = client;

      m_background_services = new IPCBackgroundServicesClient(ipc_settings);

      // Every proxy shares the single service client and receives this object as its
      // IClientConnection.
      m_data_source = new ProxyDataSource(m_background_services, this);
      m_usb_monitor = new ProxyUSBMonitor(m_background_services, this);
      m_device_manager = new ProxyDeviceManager(m_background_services, this); 
      m_protocol_manager = new ProxyProtocolManager(m_background_services, this);
      m_udp_server = new ProxyUDPServer(m_background_services, this);
      m_smartgraph3_api = new ProxySmartGraph3API(m_background_services, this);
      m_user_manager = new ProxySG3UserManager(m_background_services, this);
      m_user_specific_config_file_store = new ProxyUserSpecificConfigFileStore(m_background_services, this);

      // Started last because ForwardEvents reads the proxy fields; starting it earlier could
      // dispatch events to fields that are still null.
      StartEventThread();
    }

    private void StartEventThread()
    {
      try
      {
        // IsBackground is not set, so this is a foreground thread that keeps the process alive
        // until KeepRunning turns false. A failure to create or start it is only logged, so the
        // constructor still returns but no events will be delivered.
        m_event_thread = new Thread(GetEvents);
        m_event_thread.Name = "EventThread";

        m_event_thread.Start();
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): *** exception *** " + ex);
      }
    }

    public void Disconnect()
    {
      // If this service call throws, ShutDown below is never reached.
      m_background_services.Disconnect(m_client);

      AppCntl.Instance.ShutDown();
    }

    /// <summary>
    /// somewhere the client should consume the events...this thread does this here
    /// 
    /// as long as we're keep on running
    ///   as long as we get events from the backgraound services
    ///     notify all subscribers for certain events
    ///     
    /// </summary>
    private void GetEvents()
    {
      IAppControl appCntl = AppCntl.Instance;

      // KeepRunning is read once per pass, so once it turns false the loop ends only after the
      // current sleep or dispatch has finished.
      while (appCntl.KeepRunning == true)
      {
        try
        {
          IList<ISG3BackgroundEvent> event_list = m_background_services.GetEvents(m_client);
          // Null and empty lists both count as no events, and the thread waits 1000 ms before
          // polling again. A non-empty batch is dispatched and the next poll follows at once.
          if (event_list == null || event_list.Count == 0)
          {
            // sleep a second
            Thread.Sleep(1000);

            continue;
          }

          ForwardEvents(event_list);
        }
        catch (Exception ex)
        {
          // Unlike the proxies, polling does not reconnect. SG3ServiceException ends the process
          // unless the cause is a timeout; after a timeout polling goes on (an exception thrown
          // out of this thread would end the process as well).
          ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): *** exception *** " + ex);
          new SG3ServiceException(MethodInfo.GetCurrentMethod().Name, ex);
        }
      }
    }

    //implementation of all the remote event calls which fired by the background services
    private void ForwardEvents(IList<ISG3BackgroundEvent> event_list)
    {
      try
      {
        // The per-batch count is logged only when service-communication debugging is switched on.
        if (ErrorLog.IsDebugLevelActive(DebugFlags.SERVICE_COMMUNICATION) == true)
        {
          ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): processing {0} events", event_list.Count);
        }

        // Events are handled in list order. The try encloses the whole loop, so an exception from
        // one handler is logged and the events after it in this batch are not dispatched.
        foreach (ISG3BackgroundEvent bg_event in event_list)
        {
          // The case label, not the method name, decides the target: the data source and protocol
          // manager both expose InvokeDataChangeEvent. Any type without a case is logged and
          // skipped.
          switch (bg_event.EventType)
          {
            case SG3BackgroundEventTypeEnum.DataSource_DataChanged_Event:
              m_data_source.InvokeDataChangeEvent(bg_event);
              break;
            
            case SG3BackgroundEventTypeEnum.DeviceManager_DeviceStatusChange_Event:
              m_device_manager.InvokeDeviceStatusChange(bg_event);
              break;
            
            case SG3BackgroundEventTypeEnum.USBMonitor_NewDeviceNeedsFirmware_Event:
              m_usb_monitor.InvokeNewDeviceNeedsFirmwareEvent(bg_event);
              break;
            
            case SG3BackgroundEventTypeEnum.ProtocolManager_ProtocolStatusChanged_Event:
              m_protocol_manager.InvokeDataChangeEvent(bg_event);
              break;
            case SG3BackgroundEventTypeEnum.UDPServer_UDPDeviceListChanged_Event:
              m_udp_server.InvokeUDPDeviceListChanged(bg_event);
              break;
            default:
              ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): unknown/invalid event type {0}", bg_event.EventType);
              break;
          }
        }
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): *** exception *** " + ex);
      } 
    }

    #endregion

    #region background service implementations

    /// <summary>
    /// These properties return the proxies created in the constructor, so callers share one
    /// instance per service area and never receive null.
    /// </summary>
    public IDataSource DataSource
    {
      get
      {
        return m_data_source;
      }
    }

    public IUSBMonitor USBMonitor
    {
      get
      {
        return m_usb_monitor;
      }
    }

    public IDeviceManager DeviceManager
    {
      get
      {
        return m_device_manager;
      }
    }

    public IProtocolManager ProtocolManager
    {
      get
      {
        return m_protocol_manager;
      }
    }

    public IUDPServer UDPServer
    {
      get
      {
        return m_udp_server;
      }
    }

    public ISmartGraph3APIServer SmartGraph3API
    {
      get
      {
        return m_smartgraph3_api;
      }
    }

    public ISmartGraphUserManager UserManager
    {
      get
      {
        return m_user_manager;
      }
    }

    public IUserSpecificConfigFileStore UserSpecificConfigFileStore
    {
      get
      {
        return m_user_specific_config_file_store;
      }
    }

    #endregion

    #region common 
    /// <summary>
    /// Settings calls go straight to the connection without the reconnect-and-retry used by the
    /// proxies. The settings come as a copy: their serial port configuration, when written (serial
    /// port and manual poll dialogs), goes back to the service with them.
    /// </summary>
    public IBackgroundSettings GetBackgroundSettings()
    {
      IBackgroundSettings settings = m_background_services.GetBackgroundSettings();
      // The as cast succeeds only for the concrete SerialPortConfig. When SerialPortConfig is null
      // or another implementation, no write-back callback is attached.
      SerialPortConfig serial_port_config = settings.SerialPortConfig as SerialPortConfig;
      if (serial_port_config != null)
        serial_port_config.WriteToService = () => { SetBackroundSettings(settings); return true; };
      return settings;
    }

    public void SetBackroundSettings(IBackgroundSettings settings)
    {
      m_background_services.SetBackroundSettings(settings);
    }
    #endregion
    #endregion
  }
}
