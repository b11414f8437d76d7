/*
 * Forwards each data-source call to a remote background service and raises DataChangeEvent locally
 * for background events passed to InvokeDataChangeEvent. Every data method follows the same
 * pattern: call m_service, and on any exception ask m_connection to ReConnect. If that returns
 * true the call is repeated exactly once. If it returns false, or the retry also throws, the
 * failure is logged and an SG3ServiceException carrying the method name and the first exception is
 * thrown. The two fields are set once in the constructor and shared by all methods, and every
 * result, ref value and out value comes unchanged from m_service.
 */
using System;
using System.Reflection;
 
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{
    /// <summary>
    /// Exposes the same data operations through IDataSource and IIPCDataSource. It keeps no cache,
    /// so each call reaches the remote service.
    /// </summary>
    internal class ProxyDataSource : IDataSource, IIPCDataSource
    {
        /// <summary>
        /// Remote endpoint that every data method calls, both for the first attempt and for the
        /// single retry after a reconnect.
        /// </summary>
        private readonly IIPCBackgroundServices m_service;
        /// <summary>
        /// Used only inside catch blocks. Its ReConnect result decides whether the failed call is
        /// tried a second time or the method gives up at once.
        /// </summary>
        private readonly IClientConnection m_connection;

        //
        // C O N S T R U C T O R
        //
        public ProxyDataSource(IIPCBackgroundServices remoting_background_service, 
                               IClientConnection connection)
        {
            // Neither argument is checked for null here. A null service or connection would only
            // show up later, as an exception inside a data method or its catch block.
            m_connection = connection;
            m_service = remoting_background_service;
        }

        //
        // Implements IDataSource.DataChangeEventDelegate
        //
        public event DeviceDataChangeEventDelegate DataChangeEvent;

        /// <summary>
        /// Bridges background events to local subscribers. Events of any other type, events
        /// arriving while nobody is subscribed, and events whose arguments have the wrong type are
        /// all dropped without an exception; only the last case is logged.
        /// </summary>
        public void InvokeDataChangeEvent(ISG3BackgroundEvent evt)
        {
            // Only data-source changes are forwarded. Any other SG3BackgroundEventTypeEnum value
            // makes the call a no-op.
            if (evt.EventType == SG3BackgroundEventTypeEnum.DataSourceChange)
            {
                // With no handler attached the event field is null, and invoking it would throw a
                // NullReferenceException.
                if (DataChangeEvent != null)
                {
                    // The `as` cast yields null instead of throwing when EventArguments is null or
                    // of another type. The next check relies on that.
                    var data_src_ev_args = evt.EventArguments as IDeviceDataChangeEventArgs;

                    // Subscribers never receive null arguments. A mismatch goes to the else branch
                    // and is only written to the log.
                    if (data_src_ev_args != null)
                    {
                        // The forwarding trace is written only when the EVENTS debug flag is
                        // active, so normal runs log nothing per forwarded event.
                        if (ErrorLog.IsDebugLevelActive(DebugFlags.EVENTS))
                        {
                            // GetCurrentMethod returns the running method, so the prefix reads as
                            // the declaring type's full name, then ".InvokeDataChangeEvent", then
                            // "(): forwarding event". The same prefix idiom is used by every log
                            // line in this class.
                            ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                                "." + MethodInfo.GetCurrentMethod().Name +
                                "(): forwarding event");       
                        }

                        // The proxy itself is passed as sender, so handlers see this object, not
                        // the remote source, as the origin of the change.
                        DataChangeEvent(this, data_src_ev_args);
                    }
                    else
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): no event arguments !?");
                }
            }
        }

        // --------------------------------------------------
        //  UTILITY FUNCTIONS
        // --------------------------------------------------
        public IDeviceList GetUserDevices(ISG3GuiClient client, ISG3User user)
        {
            // First attempt. On success the remote list is returned as is, and the catch block
            // below is skipped entirely.
            try
            {
                return m_service.GetUserDevices(client, user);
            }
            catch(Exception ex)
            {
                // Any exception type triggers the reconnect, not only connection errors. A remote
                // call that fails for another reason is therefore also sent a second time once
                // ReConnect reports true.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // Single retry with the same arguments. There is no loop, so at most two
                        // remote calls are made per invocation.
                        return m_service.GetUserDevices(client, user);
                    }
                    catch (Exception ex2)
                    {
                        // Only the retry's exception is written here. The first failure, ex, is
                        // not logged on this path.
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        // The thrown exception wraps ex, the first failure, not ex2. Callers
                        // inspecting InnerException see what went wrong before the reconnect.
                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                // Reached only when ReConnect returned false. The retry branch either returns or
                // throws, so it never falls through to here.
                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                // Callers see SG3ServiceException with the bare method name, for example
                // "GetUserDevices", and the original exception inside, instead of the remote
                // exception type.
                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);            
            }
        }

        /// <summary>
        /// Same call, reconnect and single-retry pattern as GetUserDevices, but takes only the
        /// client.
        /// </summary>
        public IDeviceList GetAllDevices(ISG3GuiClient client)
        {
            try
            {
                return m_service.GetAllDevices(client);
            }
            catch (Exception ex)
            {
                // A false result from ReConnect skips the retry and goes straight to logging ex
                // and throwing.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetAllDevices(client);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        // As in every method here, the wrapper holds the first exception while the
                        // retry's exception is only logged.
                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// Looks up one device by its Guid through the remote service. Whatever the service
        /// returns, including null if it gives that, is passed through without a check.
        /// </summary>
        public IDevice GetDeviceBySG3Id(ISG3GuiClient client, Guid device_id)
        {
            try
            {
                return m_service.GetDeviceBySG3Id(client, device_id);
            }
            catch (Exception ex)
            {
                // The lookup is repeated only after a successful reconnect, with the same client
                // and device_id.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetDeviceBySG3Id(client, device_id);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// Channel lookup by sensor_id. It follows the same pattern and adds no handling of its own
        /// for an unknown id.
        /// </summary>
        public ISensorChannel GetChannelBySG3ChannelId(ISG3GuiClient client,
                                                        Guid sensor_id)
        {
            try
            {
                return m_service.GetChannelBySG3ChannelId(client, sensor_id);
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // Second and final attempt. Its exception is logged, but the thrown
                        // wrapper still carries the first one.
                        return m_service.GetChannelBySG3ChannelId(client, sensor_id);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// Returns the channel and also fills device through the ref parameter. The device
        /// reference the caller sees is whatever m_service left in it after the call that
        /// completed.
        /// </summary>
        public ISensorChannel GetChannelAndDeviceBySG3ChannelId(
                    ISG3GuiClient client,
                    Guid sensor_id, 
                    ref IDevice device)
        {
            try
            {
                // device is passed by ref to the service, so the service can replace the caller's
                // reference directly.
                return m_service.GetChannelAndDeviceBySG3ChannelId(client, sensor_id, ref device);
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The retry passes device by ref again, starting from whatever value it
                        // held when the first call threw.
                        return m_service.GetChannelAndDeviceBySG3ChannelId(client, sensor_id, ref device);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// The bool from the remote DeleteDevice is returned unchanged. Only exceptions are
        /// translated; a false result passes through as false.
        /// </summary>
        public bool DeleteDevice(ISG3GuiClient client, IDevice device)
        {
            try
            {
                return m_service.DeleteDevice(client, device);
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // Retrying a delete means the device may be sent to the service for
                        // deletion twice if the first call failed after it reached the service.
                        return m_service.DeleteDevice(client, device);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// Takes no client, unlike most methods here. The bool result and the first_dt value
        /// written through ref both come from the service.
        /// </summary>
        public bool GetFirstValueDateTimeForSensor(ISensorChannel sensor, ref DateTime first_dt)
        {
            try
            {
                return m_service.GetFirstValueDateTimeForSensor(sensor, ref first_dt);
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // first_dt is passed by ref again on the retry, so a value the first
                        // attempt wrote before failing is what the retry starts from.
                        return m_service.GetFirstValueDateTimeForSensor(sensor, ref first_dt);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// Mirror of GetFirstValueDateTimeForSensor for the latest timestamp, with the same ref
        /// handling and error translation.
        /// </summary>
        public bool GetLastValueDateTimeForSensor(ISensorChannel sensor,
                                                   ref DateTime last_dt)
        {
            try
            {
                return m_service.GetLastValueDateTimeForSensor(sensor, ref last_dt);
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetLastValueDateTimeForSensor(sensor, ref last_dt);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// Device-level variant of the last-timestamp query. It passes dev and last_dt straight
        /// through to the service.
        /// </summary>
        public bool GetLastValueDateTimeForDevice(IDevice dev, ref DateTime last_dt)
        {
            try
            {
                return m_service.GetLastValueDateTimeForDevice(dev, ref last_dt);
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetLastValueDateTimeForDevice(dev, ref last_dt);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// The value_list out parameter is assigned only by m_service. Because every failure path
        /// ends in a throw, the method returns only after a remote call that set it.
        /// </summary>
        public bool ReadSensorValues(ISG3GuiClient client,
                                     Guid sensor_id,
                                     out ISensorValueList value_list,
                                     DateTime start_date,
                                     DateTime end_date)
        {
            try
            {
                // start_date and end_date are forwarded without any check that start comes before
                // end. Range handling is left to the service.
                return m_service.ReadSensorValues(client, sensor_id, out value_list,
                                                       start_date, end_date);
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // A successful retry fills value_list afresh. Nothing from the failed
                        // first attempt reaches the caller.
                        return m_service.ReadSensorValues(client, sensor_id, out value_list,
                                                           start_date, end_date);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// Returns nothing, so success is signalled only by the absence of an exception.
        /// invoke_change is forwarded unchanged to the service.
        /// </summary>
        public void UpdateDevicePollParams(ISG3GuiClient client,
                                              IDevice device, bool invoke_change)
        {
            try
            {
                // After a successful first call the try block ends, the catch is skipped, and the
                // method returns normally.
                m_service.UpdateDevicePollParams(client, device, invoke_change);
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        m_service.UpdateDevicePollParams(client, device, invoke_change);
                        // This return is needed because the method is void. Without it a
                        // successful retry would fall out of the if block into the logging and
                        // throw below, and the caller would get an exception despite the update
                        // succeeding.
                        return;
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// The bool from the remote SetDevice is returned unchanged. invoke_change is forwarded
        /// unchanged to the service.
        /// </summary>
        public bool SetDevice(ISG3GuiClient client,
                              IDevice device, bool invoke_change)
        {
            try
            {
                return m_service.SetDevice(client, device, invoke_change);
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // Like DeleteDevice, a retried SetDevice may apply the same device twice
                        // if the first call failed after reaching the service.
                        return m_service.SetDevice(client, device, invoke_change);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// Takes no arguments. It still goes through the full reconnect-and-retry pattern, so even
        /// this call can end in SG3ServiceException.
        /// </summary>
        public IDevice GetDummyDevice()
        {
            try
            {
                return m_service.GetDummyDevice();
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetDummyDevice();
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// Channel counterpart of GetDummyDevice, with identical error handling.
        /// </summary>
        public ISensorChannel GetDummyChannel()
        {
            try
            {
                return m_service.GetDummyChannel();
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetDummyChannel();
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }

        /// <summary>
        /// Void like UpdateDevicePollParams. Success means only that neither attempt threw.
        /// </summary>
        public void InstallDemoData(ISG3GuiClient client)
        {
            try
            {
                m_service.InstallDemoData(client);
            }
            catch (Exception ex)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // A second InstallDemoData call runs only after a successful reconnect. If
                        // the first attempt partly completed before failing, the service receives
                        // the request twice.
                        m_service.InstallDemoData(client);
                        // As in UpdateDevicePollParams, this early return keeps a successful retry
                        // from reaching the log-and-throw code that follows the if block.
                        return;
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                            "." + MethodInfo.GetCurrentMethod().Name +
                            "(): *** exception *** " + ex2);

                        throw new SG3ServiceException(
                            MethodInfo.GetCurrentMethod().Name,
                            ex);
                    }
                }

                ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType +
                              "." + MethodInfo.GetCurrentMethod().Name +
                              "(): *** exception *** " + ex);

                // Final failure path, reached when ReConnect returned false. It wraps the first
                // exception under the name "InstallDemoData".
                throw new SG3ServiceException(
                    MethodInfo.GetCurrentMethod().Name,
                    ex);                
            }
        }
    }
}
