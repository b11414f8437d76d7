/*
 * Installs one logger device with fixed identities and a fixed series of sample readings into the
 * data store for a GUI client. The device is built from a hard-coded configuration buffer and
 * given constant device and sensor Guids. It is then registered through SetDevice, and two of its
 * channels receive 36 readings each, spaced ten minutes apart from 11:00 on the current date. The
 * readings are written by SaveSensorValues only after all of them are in the channel lists, so the
 * steps run in this order: build, identify, register, fill, save. The method shares
 * DeviceSettings, SetDevice and SaveSensorValues with the rest of the partial DataStore class.
 */
using System;
using Lorlelio.SmartGraph3.BusinessLayer.Climate.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Climate.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoginDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GrowthChart.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Message.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.WareHouse.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.WareHouse.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Project.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Misc.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Misc.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Offline.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Offline.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Project.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.EEPROMDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DeviceConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DeviceConfig.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.CommunicationBase.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.Tools.StringUtils;
using Lorlelio.SmartGraph3.BackgroundServices.ExportImport.Model;
using Lorlelio.SmartGraph3.BackgroundServices.ExportImport.Implementation;

namespace Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation
{
    public partial class DataStore : ISG3DataSource, IDataSource, IIPCDataSource
    {
        #region Devices with Sensors

        /// <summary>
        /// Each call builds a new device object from the same buffer and the same ids, so repeated
        /// calls produce identical identities and timestamps on the same date; how the store treats
        /// such a repeat is decided by SetDevice and SaveSensorValues.
        /// </summary>
        public void InstallDemoDataOpus10(ISG3GuiClient client)
        {
            // The hex string is the device's raw configuration image; Hex2Byte converts it to
            // bytes, and the byte layout is interpreted only by CreateFromBuffer.
            byte[] blob = new StringUtility().Hex2Byte("010007000300030303261344656D6F4C6F67676572000054656D70657261747572000052656C2E2046657563687465FFFF00010000000A000000000001010000000001190000F0FF000070FEE803000003190000F0FF00000000E8030000FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFBF86");

            // The device takes the store's DeviceSettings; the lines below read ConfigData and
            // SensorList after CreateFromBuffer has loaded the buffer into this object.
            Logger_2CDevice device = new Logger_2CDevice(DeviceSettings);
            device.CreateFromBuffer(blob);

            // These assignments come after CreateFromBuffer, so they replace anything it set for
            // the same properties.
            device.ConfigData.DeviceSpecificId = 99999999;
            // SG3DeviceId and SG3DeviceNr are constants, so this device gets the same Guid and the
            // number 1 on every install.
            device.SG3DeviceId = new Guid("f6aae7ea-6204-4e7a-8d5e-563bcf9c137d");
            device.SG3DeviceNr = 1;

            // Every channel's current sensor name is set to an empty string, whatever the buffer
            // held for it.
            foreach (ISensorChannel sensorChannel in device.SensorList)
            {
                sensorChannel.ChannelGroupConfigData.CurrentValues.SensorName = "";
            }
                
            // Indexes 0 to 5 are hard-coded, so the buffer must produce at least six channels;
            // each channel gets a constant Guid, so the sensor identities are the same on every
            // install.
            device.SensorList[0].SG3SensorId = new Guid("7ac13156-d58f-45c7-997f-7d5deaba7331");
            device.SensorList[1].SG3SensorId = new Guid("036f1c90-a584-4a6b-afd0-4e0117f5ea2b");
            device.SensorList[2].SG3SensorId = new Guid("695233ec-faf0-4a4b-8d70-693c4f4a19b9");
            device.SensorList[3].SG3SensorId = new Guid("e24bf591-6f82-4294-9db7-3f45b026e588");
            device.SensorList[4].SG3SensorId = new Guid("2a2dc628-a255-4214-a1bb-9b90da80843f");
            device.SensorList[5].SG3SensorId = new Guid("a9098cbf-0197-4934-80a6-3833a723c984");

            // The device is handed to the store with its ids set but before any readings are
            // attached; the values added below go into the channel lists of this same device
            // object.
            SetDevice(client, device, false);

            // Only channels 0 and 3 receive readings; the other four channels get no values from
            // this method.
            ISensorChannel sensorChannel1 = device.SensorList[0];
            ISensorChannel sensorChannel2 = device.SensorList[3];

            // Only the year, month and day of the returned value are used, because the next step
            // rebuilds the time from them.
            DateTimeOffset measureTime = TimeIntervalInfo.IntervalStartsAt(DateTime.Now, TimeIVEnum.Day);
            // The hour is fixed at 11 and the offset at TimeSpan.Zero; for example, any result
            // falling on day D becomes day D at 11:00 +00:00, which is the first timestamp of the
            // series.
            measureTime = new DateTimeOffset(measureTime.Year, measureTime.Month, measureTime.Day, 11, 00, 00, TimeSpan.Zero);

            // First pair at 11:00: 21.3 on channel 0 and 31.6 on channel 3; every pair below
            // shares one timestamp, and ErrorCode is set to 0 for every sample.
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.3 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.6 });

            // DateTimeOffset.Ticks counts the clock time in its own offset, so adding ten minutes
            // of ticks moves 11:00 to 11:10; the resulting DateTime is converted implicitly back
            // to a DateTimeOffset on assignment, and this same step repeats between every pair.
            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            // Second pair at 11:10; the series holds 36 samples per channel, running from 11:00 to
            // 16:50 by clock time (11:00 plus 35 steps of 10 minutes).
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.2 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 32 });

            // Each repeat of this step adds exactly 6 000 000 000 ticks, that is 600 seconds at 10
            // 000 000 ticks per second.
            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.1 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 32 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.2 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 32 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.2 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 32 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.1 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 32 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.1 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.2 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 32 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            // Ninth pair at 12:20: channel 3 reads 31.7 after mostly holding 32 in the earlier
            // samples.
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.3 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.7 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.3 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.6 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.3 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.6 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.3 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 32 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            // Thirteenth pair at 13:00: channel 0 begins a climb from 22 towards 23.5, while
            // channel 3 stays near 31.5.
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 22 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.6 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 22.1 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 22.3 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 22.8 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 22.8 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.1 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            // Eighteenth pair at 13:50: channel 0 reaches 23, and channel 3 moves between 31.1 and
            // 31.6 around here.
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 23 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.3 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 23 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.4 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 23.2 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 23.2 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 23.4 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 23.2 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            // Twenty-fourth pair at 14:50: channel 0 holds its peak of 23.5 for three samples,
            // through 15:10.
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 23.5 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 23.5 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 23.5 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 31.6 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            // Twenty-seventh pair at 15:20: channel 0 drops from 23.5 to 21.6 and channel 3 from
            // 31.6 to 27.6; these are the largest single steps in either series.
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.6 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 27.6 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.2 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 28.1 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 20.7 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 29 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 20.6 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 29.1 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            // Thirty-first pair at 16:00: channel 0 reaches its lowest value, 20.1, then rises
            // again to 22.5 by the end.
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 20.1 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 29.5 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            // Thirty-second pair at 16:10: channel 0 jumps by 1.4 to 21.5, while channel 3 settles
            // at 29 for three samples.
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 21.5 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 29 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 22 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 29 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 22.2 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 29 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            // Thirty-fifth pair at 16:40: channel 3 starts rising again to 29.4, and then to 29.5
            // at the final sample.
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 22.5 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 29.4 });

            measureTime = new DateTime(measureTime.Ticks + TimeSpan.FromMinutes(10).Ticks);

            // Last pair at 16:50; both channel lists are complete at this point, and
            // SaveSensorValues is called next with the same client and device.
            sensorChannel1.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 22.5 });
            sensorChannel2.SensorValuesFromDevice.Add(new SensorValue() { MeasureDateTimeOffset = measureTime, ErrorCode = 0, Value = 29.5 });
            
            //Save
            
            SaveSensorValues(client, device);
        }
        #endregion
    }
}
