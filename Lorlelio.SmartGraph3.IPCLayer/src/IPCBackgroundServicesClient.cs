/*
 * Wraps a .NET Remoting proxy to the background service behind the same IIPCBackgroundServices
 * interface, so GUI code can call the remote service as if it were a local object. The constructor
 * builds the connection by registering a TCP client channel and asking Activator.GetObject for a
 * proxy at a URL made from the IPC settings. ReConnect unregisters the old channel and repeats
 * that setup. Every forwarding method except Disconnect follows one pattern: take the shared
 * critical section, log the call when SpecialIPCDebug is active, pass the arguments unchanged to
 * the proxy, log and rethrow any exception, and release the section in finally.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Reflection;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;
using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;

using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Locking;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;


namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{
   /// <summary>
   /// Implements the interface it forwards to, so callers can hold either this wrapper or the raw
   /// proxy through IIPCBackgroundServices. The wrapper adds only connection setup, locking and
   /// logging. Results, ref and out values, and exceptions come from the proxy as they are.
   /// </summary>
   public class IPCBackgroundServicesClient : IIPCBackgroundServices
   {
      #region private vars
      /// <summary>
      /// Replaced each time the connection is initialized. Every forwarder reads it at call time,
      /// so after ReConnect they use the new proxy. If the first setup fails before
      /// Activator.GetObject runs, it stays null, and each forwarder then fails inside its try
      /// block, logs and rethrows.
      /// </summary>
      IIPCBackgroundServices   m_background_services;                  ///< ref to remote service object
      /// <summary>
      /// Kept so ReConnect can unregister exactly the channel this instance created before a new
      /// one is made. It is assigned before registration, so it can refer to a channel whose
      /// registration failed and was never registered.
      /// </summary>
      TcpClientChannel       m_client_channel;                      ///< ref to the remote channel object

      /// <summary>
      /// Read only while the remote URL is built. The ServiceHost and ServicePort values at the
      /// moment of each InitializeConnection or ReConnect decide where the proxy points; nothing is
      /// cached at construction.
      /// </summary>
      private readonly IIPCSettings      m_ipc_settings;

      /// <summary>
      /// One section for this instance, shared by all forwarders, and held across each remote round
      /// trip. Each method passes its own name as the label to both LockSection and ReleaseSection.
      /// The argument 3000 * 60 evaluates to 180000 and is handed to CriticalSection as it stands.
      /// A false return from LockSection is what each forwarder turns into a timeout exception.
      /// </summary>
      private readonly CriticalSection m_critical_section_client      = new CriticalSection("IPCClient", 3000 * 60, DebugFlags.SpecialIPCDebug);  ///< critical section LOCK object
      #endregion


      #region constructor

      /// <summary>
      /// Connects at construction, so a proxy exists before any forwarder runs. The bool from
      /// InitializeConnection is discarded. A setup failure caught inside the channel code is only
      /// logged and the object is still built, while an exception that escapes InitializeConnection
      /// comes out of the constructor as SG3ServiceException.
      /// </summary>
      public IPCBackgroundServicesClient(IIPCSettings  ipc_settings)
      {
         // Must be assigned before InitializeConnection, which reads ServiceHost and ServicePort
         // through this field. With the two lines swapped, the URL step would dereference a null
         // field inside the setup's try block and the setup would return false.
         m_ipc_settings = ipc_settings;
         InitializeConnection();
      }

      #endregion


      #region ReConnect(): disconnects and (re)initiallizes connection to the remote service
      /// <summary> 
      /// disconnects and (re)initiallizes connection to the remote service
      /// </summary>
      /// <returns></returns>
       public bool ReConnect()
      {
         // Returns whatever InitializeConnection returns: true once a new proxy was created, false
         // if channel setup failed and was logged. Exceptions from unregistering, or the
         // SG3ServiceException from InitializeConnection, are logged here and rethrown to the
         // caller.
         try
         {
            // disconnect
            if (m_client_channel != null)
            {
               // Unregistering comes first because the new TcpClientChannel built by the setup has
               // the same default channel name, and ChannelServices refuses to register a second
               // channel under a name already in use. If the stored channel was never registered,
               // for instance after a failed registration, UnregisterChannel throws and ReConnect
               // logs and rethrows.
               ChannelServices.UnregisterChannel(m_client_channel);
            }

            // When no channel is stored, unregistering is skipped and setup runs directly. The old
            // proxy is overwritten only if the setup gets as far as Activator.GetObject.
            return InitializeConnection();
         }
         catch (Exception ex)
         {
            // The log prefix is built by reflection from the declaring type's full name and the
            // method name, for example "...IPCBackgroundServicesClient.ReConnect(): *** exception
            // *** " followed by the full exception text. Every method below logs with the same
            // prefix pattern.
            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

            // A throw without an operand keeps the original exception object and stack trace, so
            // callers see the failure where it happened in the channel or setup code, not here.
            throw /* not handled*/;
         }
      }
      #endregion


      #region InitializeSigleCallOrSigletonConnection(): initializes the IPC channel and gets a singleton or singlecall object of the remote service
      /// <summary>
      /// initializes the IPC channel and gets a singleton or singlecall object of the remote service
      /// </summary>
      private bool InitializeSigleCallOrSigletonConnection()
      {
         // Any failure in this block is logged and reported as false instead of thrown, so
         // InitializeConnection and ReConnect see a setup error only through their return value.
         try
         {
            // client channel
            m_client_channel = new TcpClientChannel();
            // Registering makes the client channel available to remoting for proxy calls on tcp
            // URLs; the false argument registers it without remoting's channel security option. If
            // a channel with the same name is already registered, the failure lands in the catch
            // below, and m_client_channel already points at the new, unregistered channel.
            ChannelServices.RegisterChannel(m_client_channel, false);

            string remote_url = string.Format("tcp://{0}:{1}/SmartGraph3Service", 
                                  m_ipc_settings.ServiceHost,
                                  m_ipc_settings.ServicePort);

            // GetObject only builds a transparent proxy for the URL and does not contact the
            // service. An unreachable host or wrong port is therefore not detected here; it shows
            // up on the first forwarded call, which throws inside that forwarder.
            m_background_services = (IIPCBackgroundServices)Activator.GetObject(
                                       typeof(IIPCBackgroundServices),
                                                                     remote_url);


            // True means the channel was registered and a proxy exists. It does not mean the
            // service has answered.
            return true;
         }
         catch (Exception ex)
         {
            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception ***  " + ex.ToString());
            // False tells InitializeConnection, and through it the constructor or ReConnect, that
            // setup failed. The exception text has already been written to ErrorLog.
            return false;
         }
      }
      #endregion


      #region public InitializeConnection(): 
      /// <summary>
      /// Public entry point for building the channel and proxy; the constructor and ReConnect both
      /// go through it. It leaves any channel already registered by this instance in place.
      /// ReConnect is the path that unregisters that channel before calling here.
      /// </summary>
      public bool InitializeConnection()
      {
         try
         {
               // The inner method catches its own exceptions and returns false. This catch
               // therefore sees only exceptions raised outside that inner try, and wraps them in
               // SG3ServiceException with the original kept as the inner exception.
               return InitializeSigleCallOrSigletonConnection();
         }
         catch (Exception ex)
         {
            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

            throw new SG3ServiceException("Error initializing remoting service", ex);
         }
      }
      #endregion



      /// <summary>
      /// Forwards the device query for one user. Like GetAllDevices, it reports a failed lock as
      /// SG3ServiceException with a TimeoutException inside, while the forwarders from
      /// GetDeviceBySG3Id on throw a bare TimeoutException. A caller that handles lock failures
      /// across this class has to catch both types.
      /// </summary>
      public IDeviceList GetUserDevices(ISG3GuiClient client, ISG3User user)
         {  
            // The lock is taken before the try so that the finally block, which releases it, only
            // runs when the section is actually held. A failed lock throws without ever reaching
            // the release.
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               // Every forwarder writes this same message when the lock fails. The method name in
               // the prefix is what tells which call could not get the section.
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new SG3ServiceException("Timeout locking communication resource",
                                             new TimeoutException());
            }
  
            try
            {
               // Call tracing uses the same SpecialIPCDebug flag that was passed to the critical
               // section. The check keeps the string building out of the path when that level is
               // off.
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The proxy call runs while the section is held, so callers waiting on the section
               // wait for this whole remote round trip. The device list is returned exactly as the
               // proxy delivers it.
               return m_background_services.GetUserDevices(client, user);
                    
            }
            catch (Exception ex)
            {
               // Proxy exceptions include remoting transport errors, such as a service that cannot
               // be reached, as well as exceptions raised by the remote method itself. Both are
               // logged with their full text and rethrown.
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               // GetCurrentMethod yields the same name here as at lock time, so the release label
               // matches the lock label. The finally block runs on a normal return and on a
               // rethrow alike.
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Same flow as GetUserDevices, but only the client is forwarded. A lock failure is also
         /// raised as SG3ServiceException.
         /// </summary>
         public IDeviceList GetAllDevices(ISG3GuiClient client) 
         {
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               // Here the TimeoutException is only the inner exception. A caller's catch for
               // TimeoutException does not match it; the caller has to inspect InnerException
               // instead.
               throw new SG3ServiceException("Timeout locking communication resource",
                                             new TimeoutException());            
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The result comes straight from the proxy; the wrapper neither filters nor caches
               // the list.
               return m_background_services.GetAllDevices(client);
                    
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Looks up one device by Guid through the proxy. From this method on, each locked
         /// forwarder reports a lock failure as a bare TimeoutException.
         /// </summary>
         public IDevice GetDeviceBySG3Id(ISG3GuiClient client ,Guid device_id)
         {  
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               // This TimeoutException carries no message or inner exception. The cause is
               // recorded only by the ErrorLog line written just before it.
               throw new TimeoutException();
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // An unknown or empty Guid is passed on without any check here, so whatever the
               // remote side returns for it reaches the caller unchanged.
               return m_background_services.GetDeviceBySG3Id(client, device_id);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Returns the sensor channel for a Guid. The argument named sensor_id is the value the
         /// proxy receives in its channel-id position, unchanged.
         /// </summary>
         public ISensorChannel GetChannelBySG3ChannelId(ISG3GuiClient client, Guid sensor_id)
         {           
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();            
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The ISensorChannel comes back through the remoting proxy. This wrapper does no
               // lookup of its own and keeps no copy.
               return m_background_services.GetChannelBySG3ChannelId(client, sensor_id);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Returns the channel as its result and the owning device through the ref parameter,
         /// which the remote call can replace. On a lock failure the exception is thrown before the
         /// proxy is reached, so device keeps the value the caller passed in.
         /// </summary>
         public ISensorChannel GetChannelAndDeviceBySG3ChannelId(ISG3GuiClient client, Guid sensor_id, ref IDevice device)
         {  
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();
            }
  
            try
            {            
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // Passing device by ref lets remoting carry the remote side's assignment back into
               // the caller's variable after the call returns.
               return m_background_services.GetChannelAndDeviceBySG3ChannelId(client, sensor_id, ref device);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// The bool is the remote side's answer. A false return and a rethrown exception are
         /// separate outcomes, and the caller has to handle both.
         /// </summary>
         public bool DeleteDevice(ISG3GuiClient client, IDevice device)
         {   
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                            
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The device object is handed to the proxy unchanged; the wrapper applies no
               // validation.
               return m_background_services.DeleteDevice(client, device);
                     
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// first_dt is passed by ref, so the caller's DateTime receives whatever the remote method
         /// assigns to it. A lock timeout throws before the call and leaves first_dt as it was.
         /// </summary>
         public bool GetFirstValueDateTimeForSensor(ISensorChannel sensor, ref DateTime first_dt)
         {
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();          
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                 
               // The bool result and the ref value both come from the remote method. This wrapper
               // adds no check that the two agree.
               return m_background_services.GetFirstValueDateTimeForSensor(sensor, ref first_dt);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Follows the same ref contract as the first-value query. last_dt ends up holding what
         /// the remote method assigned, and the bool result is passed through unchanged.
         /// </summary>
         public bool GetLastValueDateTimeForSensor(ISensorChannel sensor, ref DateTime last_dt)
         {
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                          
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // The sensor object goes to the proxy as it was given, and the ref date is written
               // back by the remoting call.
               return m_background_services.GetLastValueDateTimeForSensor(sensor, ref last_dt);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Device-level counterpart of GetLastValueDateTimeForSensor. It takes an IDevice instead
         /// of a sensor channel and fills last_dt through ref.
         /// </summary>
         public bool GetLastValueDateTimeForDevice(IDevice dev, ref DateTime last_dt)
         {
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                           
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // Any exception from the proxy is logged and rethrown after this line, and the
               // section is still released in finally.
               return m_background_services.GetLastValueDateTimeForDevice(dev, ref last_dt);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// value_list is an out parameter filled by the remote method. start_date and end_date are
         /// forwarded without any check here, including their order.
         /// </summary>
         public bool ReadSensorValues(ISG3GuiClient client, Guid sensor_id, out ISensorValueList value_list, DateTime start_date, DateTime end_date)
         {
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               // Of all the lock-failure paths in the class, only this one assigns one of the
               // method's arguments before throwing.
               value_list = null;

               throw new TimeoutException();                          
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // On the normal path the remote call itself provides value_list, which remoting
               // returns to the caller along with the bool.
               return m_background_services.ReadSensorValues(client, sensor_id, out value_list, start_date, end_date);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Returns nothing, so the only failure signals are the lock TimeoutException and
         /// exceptions rethrown from the proxy. invoke_change is passed through unchanged.
         /// </summary>
         public void UpdateDevicePollParams(ISG3GuiClient client, IDevice device, bool invoke_change)
         {               
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                         
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // The device object and the flag go to the proxy as given. The outcome exists only
               // as side effects on the service.
               m_background_services.UpdateDevicePollParams(client, device, invoke_change);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Sends an IDevice to the service with the invoke_change flag. The bool result is the
         /// remote method's answer.
         /// </summary>
         public bool SetDevice(ISG3GuiClient client, IDevice device, bool invoke_change)
         {                
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();           
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The same device reference the caller holds is passed to the proxy; what the
               // service keeps from it is decided on the remote side.
               return m_background_services.SetDevice(client, device, invoke_change);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Takes no arguments at all, unlike most forwarders. It still goes through the shared
         /// section, so it waits while another call of this instance holds it.
         /// </summary>
         public IDevice GetDummyDevice()
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                             
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The returned IDevice is whatever object the proxy yields. It is not stored in
               // this wrapper.
               return m_background_services.GetDummyDevice();

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Argument-free like GetDummyDevice, and guarded by the same section. It returns an
         /// ISensorChannel straight from the proxy.
         /// </summary>
         public ISensorChannel GetDummyChannel()
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                               
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               return m_background_services.GetDummyChannel();

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// A void call. Success is only implied by the absence of an exception, either the lock
         /// TimeoutException or one rethrown from the proxy.
         /// </summary>
         public void InstallDemoData(ISG3GuiClient client)
         {           
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                            
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // The client is the only argument forwarded. Any work done on the service happens
               // within the held section's round trip.
               m_background_services.InstallDemoData(client);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Keyed by a 64-bit device-specific number rather than an IDevice or a Guid, and
         /// forwarded without a client argument.
         /// </summary>
         public bool GetDeviceIsConnected(UInt64 device_specific_id)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                           
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // The bool answer comes straight from the proxy; this wrapper does no caching, so
               // each call is a fresh remote round trip.
               return m_background_services.GetDeviceIsConnected(device_specific_id);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Shares the section with all other forwarders of this instance. While another forwarder
         /// of this instance, such as a GetData in progress, holds the section, the abort request
         /// waits for it like any other call.
         /// </summary>
         public void AbortPoll(ISG3GuiClient client, IDevice device)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                         
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // The abort request is a void remote call. Completion of the abort is not reported
               // back through this method.
               m_background_services.AbortPoll(client, device);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// The first of several device commands, along with ReadConfig, Reset, SyncClock,
         /// WriteConfigChanges and GetData, that take a client, a device and a manual_action flag
         /// and return the remote bool.
         /// </summary>
         public bool ClearMemory(ISG3GuiClient client, IDevice dev, bool manual_action)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                  
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // manual_action goes to the service unchanged; this wrapper does not interpret it.
               return m_background_services.ClearMemory(client, dev, manual_action);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Same signature as ClearMemory. The returned bool is the remote method's result and is
         /// passed back as is.
         /// </summary>
         public bool ReadConfig(ISG3GuiClient client, IDevice dev, bool manual_action)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                        
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // Held under the section for the full remote operation, so other calls through this
               // instance wait until the read completes or throws.
               return m_background_services.ReadConfig(client, dev, manual_action);
                    
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Same client, device and manual_action shape as the other device commands, forwarded to
         /// the proxy's Reset.
         /// </summary>
         public bool Reset(ISG3GuiClient client, IDevice dev, bool manual_action)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                       
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // A false result from the proxy is returned as is; only exceptions go through the
               // logging catch below.
               return m_background_services.Reset(client, dev, manual_action);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Another device command with the client, device and manual_action shape. The bool comes
         /// back unchanged from the remote SyncClock.
         /// </summary>
         public bool SyncClock(ISG3GuiClient client, IDevice dev, bool manual_action)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                       
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The device object is passed by reference to the proxy; any change the service
               // makes to its own copy is not reflected here unless the proxy returns it.
               return m_background_services.SyncClock(client, dev, manual_action);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Asks the service whether it can reach the device. The answer is the remote bool, and
         /// the question itself waits behind any call holding the section.
         /// </summary>
         public bool GetCanConnectToDevice(ISG3GuiClient client, IDevice device)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                          
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // Because this runs under the shared section, a reachability check through this
               // instance never overlaps with another forwarded call of the same instance.
               return m_background_services.GetCanConnectToDevice(client, device);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Device command with the client, device and manual_action shape. The bool result is
         /// passed through from the proxy.
         /// </summary>
         public bool WriteConfigChanges(ISG3GuiClient client, IDevice dev, bool manual_action)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                           
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The device as the caller holds it is what the proxy receives, so any edits must
               // already be on that object before the call.
               return m_background_services.WriteConfigChanges(client, dev, manual_action);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Device command with the client, device and manual_action shape. The remote bool is the
         /// result.
         /// </summary>
         public bool GetData(ISG3GuiClient client, IDevice dev, bool manual_action)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                         
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // Any data the service fetches arrives through other calls; this forwarder returns
               // only the remote bool.
               return m_background_services.GetData(client, dev, manual_action);                                     
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Serial-port variant of GetData. It takes a SerialPortInfo in place of an IDevice and
         /// forwards it with the same manual_action flag.
         /// </summary>
         public bool GetSerialDeviceData(ISG3GuiClient client, SerialPortInfo port_info, bool manual_action)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                            
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // port_info is passed through as given; the wrapper does no check on the port
               // description.
               return m_background_services.GetSerialDeviceData(client, port_info, manual_action);                                     
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// direct_ip_connection defaults to false here. A C# default value comes from the type the
         /// call is made through, so callers using IIPCBackgroundServices get the interface's
         /// default instead.
         /// </summary>
         public bool IdentifyDevice(ISG3GuiClient client, string host, ushort port, bool manual_action, bool direct_ip_connection = false)
         {                 
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                             
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // host and port are passed through unchanged. An empty host or a port of zero
               // reaches the service with no check here.
               return m_background_services.IdentifyDevice(client, host, port, manual_action, direct_ip_connection);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Serial counterpart of IdentifyDevice. It takes a SerialPortInfo instead of a host and
         /// port and returns the remote bool.
         /// </summary>
         public bool IdentifySerialDevice(ISG3GuiClient client, SerialPortInfo port_info, bool manual_action)
         {                
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                       
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
               
               // manual_action and port_info are forwarded exactly as received.
               return m_background_services.IdentifySerialDevice(client, port_info, manual_action);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// A busy query through this wrapper is itself queued behind the section, so it runs only
         /// after any call this instance already has in flight has returned.
         /// </summary>
         public bool GetDeviceIsBusy(ISG3GuiClient client, IDevice device)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                       
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // The bool comes straight from the proxy.
               return m_background_services.GetDeviceIsBusy(client, device);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Identifies the target by a numeric device_id rather than an IDevice and sends the
         /// firmware file object along to the service.
         /// </summary>
         public bool InstallDeviceFirmware(ISG3GuiClient client, ulong device_id, IFirmwareUpdateFile firmware_file)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                        
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // The whole firmware operation runs inside the held section. Other calls through
               // this instance wait on LockSection until it returns or until their own wait fails.
               return m_background_services.InstallDeviceFirmware(client, device_id, firmware_file);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// IDevice-based variant of InstallDeviceFirmware. The device object and firmware file go
         /// to the proxy, which returns the bool.
         /// </summary>
         public bool UpdateDeviceFirmware(ISG3GuiClient client, IDevice dev, IFirmwareUpdateFile firmware_file)
         {           
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                 
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

                  // Returns the proxy's result directly; failures other than a false result
                  // surface as rethrown exceptions.
                  return m_background_services.UpdateDeviceFirmware(client, dev, firmware_file);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Passes a binary config file object to the service along with the device. The bool
         /// reports the remote outcome.
         /// </summary>
         public bool ReadBinaryDeviceConfig(ISG3GuiClient client, IDevice dev, IBinaryDeviceConfigFile config_file)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                               
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // Whatever the remote side places in config_file is not copied back by this
               // wrapper. Only the bool result is returned here.
               return m_background_services.ReadBinaryDeviceConfig(client, dev, config_file);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Write counterpart of ReadBinaryDeviceConfig, with the same three arguments forwarded
         /// unchanged.
         /// </summary>
         public bool WriteBinaryDeviceConfig(ISG3GuiClient client, IDevice dev, IBinaryDeviceConfigFile config_file)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                             
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // The config file is handed to the proxy as given, and the returned bool is the
               // service's answer.
               return m_background_services.WriteBinaryDeviceConfig(client, dev, config_file);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Forwards all ten event fields in their declared order. log_event defaults to true when
         /// the call is made through this class, while the interface's own default applies when the
         /// call is made through IIPCBackgroundServices.
         /// </summary>
         public void AddEvent(ISG3GuiClient client, bool is_error, ElementTypeEnum element_type, Guid element_id, EventTypeEnum event_type, SG3ErrorCodeEnum sg3_error_code, string additional_object_info, string additional_error_text, bool notify_user, bool log_event = true)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                              
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // The argument order must match the interface signature exactly, since several
               // parameters share a type: two bools, two strings, and two more bools.
               m_background_services.AddEvent(client, is_error, element_type, element_id, event_type, sg3_error_code, additional_object_info, additional_error_text, notify_user, log_event);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// evt_list is passed by ref, so the remote call can hand back a list that replaces the
         /// caller's reference. The date range is forwarded unchecked.
         /// </summary>
         public bool GetProtocolEntries(DateTime start_date, DateTime end_date, ref List<IProtocolEvent> evt_list)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                               
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // The bool and the ref list both come from the remote method. On a lock failure the
               // caller's list is left as it was.
               return m_background_services.GetProtocolEntries(start_date, end_date, ref evt_list);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Returns the UDP network device list object that the proxy returns, without holding a
         /// copy in this wrapper.
         /// </summary>
         public IUDPNetworkDeviceList GetUDPDeviceList(ISG3GuiClient client)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The client argument is the only input, and no filtering happens here.
               return m_background_services.GetUDPDeviceList(client);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// A void call. clear_list is forwarded unchanged, and the scan runs on the service side
         /// within this round trip.
         /// </summary>
         public void SendBroadCastScan(ISG3GuiClient client, bool clear_list)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                            
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // Any devices the scan finds are not returned here. They are read through
               // GetUDPDeviceList.
               m_background_services.SendBroadCastScan(client, clear_list);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Sends an edited UDP network device object to the service. A void result means failures
         /// surface only as exceptions.
         /// </summary>
         public void SendEditedNetworkConfig(ISG3GuiClient client, IUDPNetworkDevice udp_dev)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // udp_dev goes to the proxy as the caller built it, with no check here.
               m_background_services.SendEditedNetworkConfig(client, udp_dev);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// A void call with no arguments, guarded by the same section as every other locked
         /// forwarder.
         /// </summary>
         public void StartAPI()
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                 
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // Forwarded as is. Success is indicated only by no exception reaching the caller.
               m_background_services.StartAPI();
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Counterpart of StartAPI, with the same argument-free, void and locked pattern.
         /// </summary>
         public void StopAPI()
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                 
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // A failure in the remote stop is logged and rethrown, and the section is still
               // released.
               m_background_services.StopAPI();

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Unlike the other forwarders, this one neither takes the critical section nor logs. It
         /// calls the proxy directly, so an exception from the remote call reaches the caller
         /// without an ErrorLog entry, and the call does not wait for a locked call in progress.
         /// </summary>
         public void Disconnect(ISG3GuiClient client)
         {
            m_background_services.Disconnect(client);
         }


         /// <summary>
         /// Returns the event list the proxy delivers for this client.
         /// </summary>
         public IList<ISG3BackgroundEvent> GetEvents(ISG3GuiClient client)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                 
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // Each call is a fresh remote round trip, and the result is not kept by the
               // wrapper.
               return m_background_services.GetEvents(client);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Takes no arguments and returns the settings object supplied by the proxy.
         /// </summary>
         public IBackgroundSettings GetBackgroundSettings()
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                    
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // Changes made to the returned object reach the service only through a later
               // SetBackroundSettings call made by the caller.
               return m_background_services.GetBackgroundSettings();
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// The settings object is forwarded unchanged. The method name's spelling must stay as it
         /// is to match the interface member it implements.
         /// </summary>
         public void SetBackroundSettings(IBackgroundSettings settings)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                    
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // A void remote call, so an exception is the only sign that the service did not
               // accept the settings.
               m_background_services.SetBackroundSettings(settings);

            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Returns the service's bool for this client, unchanged.
         /// </summary>
         public bool GetUserAuthorizationEnabled(ISG3GuiClient client)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                        
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // Queried remotely on each call and not cached here, so repeated checks each pay a
               // round trip and each wait on the section.
               return m_background_services.GetUserAuthorizationEnabled(client);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Returns an SG3UserErrorEnum from the service. User errors arrive as that value rather
         /// than as exceptions, and both outcomes have to be handled.
         /// </summary>
         public SG3UserErrorEnum AddUser(ISG3GuiClient client, ISG3User user)
         {      
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                          
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The user object is passed to the proxy exactly as supplied.
               return m_background_services.AddUser(client, user);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }

         /// <summary>
         /// Same result contract as AddUser: the enum value comes straight from the remote method.
         /// </summary>
         public SG3UserErrorEnum DeleteUser(ISG3GuiClient client, ISG3User user)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                           
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // A lock failure throws TimeoutException before this call, so no enum value is
               // produced on that path.
               return m_background_services.DeleteUser(client, user);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Forwards the updated user object and returns the service's enum result unchanged.
         /// </summary>
         public SG3UserErrorEnum UpdateUser(ISG3GuiClient client, ISG3User user)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                              
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // Any change the service makes to its own copy of the user is not reflected in the
               // caller's object unless the caller reads it back, for example with GetUserById.
               return m_background_services.UpdateUser(client, user);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Returns the user dictionary supplied by the proxy for this client.
         /// </summary>
         public ISG3UserDictionary GetUserList(ISG3GuiClient client)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                                 
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // A fresh remote fetch on every call; the wrapper keeps no user list.
               return m_background_services.GetUserList(client);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// The name is forwarded as given, so matching rules, including case and empty names, are
         /// whatever the remote method applies.
         /// </summary>
         public ISG3User GetUserByName(ISG3GuiClient client, string name)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The returned ISG3User comes straight from the proxy; what comes back when no user
               // matches is set by the remote side.
               return m_background_services.GetUserByName(client, name);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/
                  ;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Guid-keyed lookup, forwarded unchanged, with the same result rules as GetUserByName.
         /// </summary>
         public ISG3User GetUserById(ISG3GuiClient client, Guid user_id)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                    
               // Runs under the shared section, so it waits while another call through this
               // instance holds it.
               return m_background_services.GetUserById(client, user_id);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/
                  ;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }



         /// <summary>
         /// Returns the service's SG3UserErrorEnum, so a refusal arrives as an enum value and not
         /// as an exception.
         /// </summary>
         public SG3UserErrorEnum DisableUserAuthentication(ISG3GuiClient client)
         {           
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                
               // Only the client is forwarded. Which authentication state changes is decided on
               // the service side.
               return m_background_services.DisableUserAuthentication(client);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/
                  ;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// Checks a per-user file name on the service. Both arguments are forwarded unchanged,
         /// including an empty or null filename.
         /// </summary>
         public bool ConfigFileExists(ISG3User user, string filename)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // The bool answer comes from the remote method. A lock timeout or a remote
               // exception means no answer is returned.
               return m_background_services.ConfigFileExists(user, filename);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/
                  ;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// content is sent to the service as it is, and the bool reports the remote write result.
         /// </summary>
         public bool WriteConfigFile(ISG3User user, string filename, byte[] content)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();                                                                   
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }
                  
               // Holding the section across the write means a concurrent ReadConfigFile through
               // this instance runs after this call has returned.
               return m_background_services.WriteConfigFile(user, filename, content);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/
                  ;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }


         /// <summary>
         /// content is passed by ref, so the remote call can supply the bytes read into the
         /// caller's variable. On a lock failure it keeps the array the caller passed.
         /// </summary>
         public bool ReadConfigFile(ISG3User user, string filename, ref byte[] content)
         {            
            if (!m_critical_section_client.LockSection(MethodBase.GetCurrentMethod().Name))
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): could not lock event list !");

               throw new TimeoutException();
            }
  
            try
            {
               if (ErrorLog.IsDebugLevelActive(DebugFlags.SpecialIPCDebug))
               {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                        MethodBase.GetCurrentMethod().Name + "(): called");
               }

               // Both the bool and the ref array come back from the remote method; this wrapper
               // does not check the array's length or whether it is null.
               return m_background_services.ReadConfigFile(user, filename, ref content);
            }
            catch (Exception ex)
            {
               ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());

               throw /* not handled*/
                  ;
            }
            finally
            {
               m_critical_section_client.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
         }
      }
}
