/*
 * Builds an in-memory demo logger with a temperature channel and a humidity channel, registers it
 * through SetDevice, then fills both channels with a fixed series of readings and hands the device
 * to SaveSensorValues. The device and its two channels are configured first, and each channel
 * passes through SetSensorTypeAndUnit before it is added to SensorList. After SetDevice, the same
 * newDevice object gets 37 readings per channel, one pair every ten minutes from 11:00 to 17:00 on
 * the current day, all with error code 0. The device and sensor GUIDs are fixed literals, so each
 * call produces the same ids; only the date and local offset of the series depend on when and
 * where it runs.
 */
using System;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.Tools.StringUtils;
using System.ServiceModel;
using Lorlelio.SmartGraph3.BusinessLayer.Device;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;

namespace Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation
{
    /// <summary>
    /// zentral Data (L2P Data)
    /// </summary>
    public partial class DataStore : ISG3DataSource, IDataSource, IIPCDataSource
    {
        /// <summary>
        /// Does the whole job in one pass: it configures the device, adds the sensors, registers
        /// the device, adds the readings and then saves them. The order matters because the
        /// readings are added to SensorList[0] and SensorList[1], so both channels must already be
        /// in the list. The client is passed unchanged to SetDevice and SaveSensorValues and is not
        /// read here otherwise.
        /// </summary>
        public void InstallDemoData(ISG3GuiClient client)
        {

            // The same DeviceSettings also builds the L2PDeviceConfigData below, so the device and
            // the helper that resolves sensor type and unit share one settings object.
            LoggerNGDevice newDevice = new LoggerNGDevice(DeviceSettings);

            // The description and the name are written to both EditedValues and CurrentValues, so
            // both sets hold "DemoLogger" and do not differ right after creation.
            newDevice.ConfigData.EditedValues.DeviceDescription = "DemoLogger";
            newDevice.ConfigData.CurrentValues.DeviceDescription = "DemoLogger";
            newDevice.ConfigData.EditedValues.DeviceName = "DemoLogger";
            newDevice.ConfigData.CurrentValues.DeviceName = "DemoLogger";

            // Fixed at the largest ulong value. Every demo device created here therefore carries
            // the same device-specific id.
            newDevice.ConfigData.DeviceSpecificId = ulong.MaxValue;
            // A literal GUID, so each call gives the demo device the same SG3DeviceId instead of a
            // new random one.
            newDevice.SG3DeviceId = new Guid("E95E9D53-9424-422E-8F4F-F3D747FE1678");
            newDevice.SG3DeviceNr = 1;

            #region __SensorList__

            // Declared as the interface type because SetSensorTypeAndUnit takes the variable by
            // ref. After that call the variable may point to a different object, and the Add
            // further down stores whatever it points to then.
            IL2PSensorChannel newSensor = new L2PSensorChannel();
            // Used only to call SetSensorTypeAndUnit for the two channels. It is not attached to
            // newDevice here.
            L2PDeviceConfigData newConfig = new L2PDeviceConfigData(DeviceSettings);
            // L2P Kanalgruppe vergeben
            // Kanalgruppen verwenden nicht zwangsläufig einen vom Gerät vorgegebenen Messkanal 
            // (Hin- und Rückkanal ist eine typische Gruppe ohne eigenen Messkanal)
            // => es muss deshalb die ID der Gruppe vergeben werden.
            // wichtig: 1 = 1.Kanalgruppe, 2 = 2.Kanalgruppe etc.
            // => nicht die Nummer des Messkanals verwenden, da dieser
            // u.U. auch einen höhere Nr. haben kann (bei LoggerNG)
            newSensor.ChannelGroupId = 1;

            // Datentyp in LoggerNG (0=int/Integer, 1==21=float/Single, 22=double/Double, 23==255=String(>> Länge siehe Doku: Kanalbeschreibung)
            newSensor.DataType = 22;
            // Kanalnummer wird im L2P für verschiedene Dinge verwendet (z.B. Limits)
            // wichtig: 1 = 1.Kanalgruppe, 2 = 2.Kanalgruppe etc.
            // => nicht die Nummer des Messkanals verwenden, da dieser
            // u.U. auch einen höhere Nr. haben kann (bei LoggerNG)
            newSensor.ChannelNr = 100;
            // Messwerttyp
            newSensor.MeasurementType = 16;
            // Sensor verwendet
            newSensor.IsActive = true;
            // Both the active flag and the config-active flag are set to true, and the humidity
            // channel below does the same.
            newSensor.IsConfigActive = true;
            // Grenzwerte
            newSensor.ValMin = -20;
            // The temperature limits span -20 to 50. Every demo temperature below, from 20.1 to
            // 23.5, falls inside this range.
            newSensor.ValMax = 50;
            // Wertetyp der Messkurve;
            // will ich Punkte auf der Kurve sehen? Sind die Werte normalerweise nahe beieinander? => Punkte zeigen
            // Zahlenformat: Ganze Zahl? Auflösung wichtig (wenig Nachkommastellen) => MCFixedPrePoint
            // sonst Variabel => MCVariablePrePoint
            newSensor.ValueType = new ValueTypeInfo
            {
                ValTypeEnum = ValueTypeEnum.Act
            };
            // messgröße = SI (siehe setSensorTypeAndUnit im L2P)
            newSensor.DeviceInternalSensorTypeName = "temperature";
            // The unit string is kept on the sensor and is also passed again as the second
            // argument of the call below.
            newSensor.DeviceInternalUnitString = "°C";
            // unbedingt ausführen (setzt nameid, unitid aus strings)            
            newConfig.SetSensorTypeAndUnit(ref newSensor, newSensor.DeviceInternalUnitString);

            // Assigned after SetSensorTypeAndUnit, so the id ends up on the object the variable
            // refers to once the ref call returns. If the id were set before the call and the call
            // replaced the object, the id would be lost.
            newSensor.SG3SensorId = new Guid("600590E2-3580-418E-A705-E18D95B03CDE");
            // This is the first Add, so if the list was empty beforehand the temperature channel
            // becomes SensorList[0], which is the index the readings below rely on.
            newDevice.SensorList.Add(newSensor);

            // Create Channel for humidity
            newSensor = new L2PSensorChannel();

            // Uses channel group 2, following the rule in the comment above that the group id
            // counts channel groups from 1.
            newSensor.ChannelGroupId = 2;

            // The data type, measurement type, flags and value type are set to the same values as
            // on the temperature channel. Only the group, channel number, limits, type name, unit
            // and id differ.
            newSensor.DataType = 22;
            // The channel number is 200 here, against 100 on the temperature channel.
            newSensor.ChannelNr = 200;
            newSensor.MeasurementType = 16;
            newSensor.IsActive = true;
            newSensor.IsConfigActive = true;
            // The humidity limits span 0 to 100 with unit "%". The demo humidities below, from
            // 27.6 to 32, fall inside this range.
            newSensor.ValMin = 0;
            newSensor.ValMax = 100;
            newSensor.ValueType = new ValueTypeInfo
            {
                ValTypeEnum = ValueTypeEnum.Act
            };
            // messgröße = SI (siehe setSensorTypeAndUnit im L2P)
            newSensor.DeviceInternalSensorTypeName = "Humidity";
            // The type name and unit are set before the call below, because that call reads them
            // to set the sensor's ids.
            newSensor.DeviceInternalUnitString = "%";

            // unbedingt ausführen (setzt nameid, unitid aus strings)            
            newConfig.SetSensorTypeAndUnit(ref newSensor, newSensor.DeviceInternalUnitString);

            // Set after the ref call for the same reason as the temperature channel's id. It is a
            // fixed literal, so it stays the same on every call.
            newSensor.SG3SensorId = new Guid("C8BA456E-BA4F-4BC8-AED3-B52D01C9B322");
            // The second Add makes the humidity channel SensorList[1], and every odd-numbered VAL
            // constant is stored in that channel.
            newDevice.SensorList.Add(newSensor);

            #endregion

            // Called once both channels are in SensorList but before any reading exists. The
            // readings are then added to the lists of this same newDevice object, and
            // SaveSensorValues gets them through it.
            SetDevice(client, newDevice, false);

            // The constants come in pairs: an even-numbered VAL is a temperature for
            // SensorList[0], and the odd one after it is the humidity for SensorList[1] at the
            // same time stamp. Pair n (VAL2n, VAL2n+1) is stored at 11:00 plus 10·n minutes; for
            // example, pair 0 at 11:00 is 21.3 and 31.6.
            const double VAL0 = 21.3;
            const double VAL1 = 31.6;

            // Pair 1 is stored at 11:10. The integer literal 32 is converted to the double 32.0
            // when the const is initialised.
            const double VAL2 = 21.2;
            const double VAL3 = 32;
            
            const double VAL4 = 21.1;
            const double VAL5 = 32;
            
            const double VAL6 = 21.2;
            const double VAL7 = 32;
            
            const double VAL8 = 21.2;
            const double VAL9 = 32;
            
            const double VAL10 = 21.2;
            const double VAL11 = 32;

            // Pair 6 is stored at 12:00 and gives 21.1 for temperature and 32 for humidity.
            const double VAL12 = 21.1;
            const double VAL13 = 32;
            
            const double VAL14 = 21.1;
            const double VAL15 = 31.5;
            
            const double VAL16 = 21.2;
            const double VAL17 = 32;
            
            const double VAL18 = 21.3;
            const double VAL19 = 31.7;
            
            const double VAL20 = 21.3;
            const double VAL21 = 31.6;

            const double VAL22 = 21.3;
            const double VAL23 = 31.6;
            
            const double VAL24 = 21.3;
            const double VAL25 = 32;
            
            // Pair 13 (13:10) is the first temperature at or above 22. From here the temperature
            // climbs in small steps to 23.5 at pairs 24 to 26 (15:00 to 15:20).
            const double VAL26 = 22;
            const double VAL27 = 31.6;
            
            const double VAL28 = 22.1;
            const double VAL29 = 31.5;

            const double VAL30 = 22.3;
            const double VAL31 = 31.5;
            
            const double VAL32 = 22.8;
            const double VAL33 = 31.5;
            
            const double VAL34 = 22.8;
            const double VAL35 = 31.1;
            
            // Pair 18 is stored at 14:00, when the temperature reaches 23.0 and the humidity is
            // 31.3.
            const double VAL36 = 23.0;
            const double VAL37 = 31.3;

            const double VAL38 = 23.0;
            const double VAL39 = 31.4;

            const double VAL40 = 23.2;
            const double VAL41 = 31.5;

            const double VAL42 = 23.2;
            const double VAL43 = 31.5;
            
            const double VAL44 = 23.4;
            const double VAL45 = 31.5;
            
            const double VAL46 = 23.2;
            const double VAL47 = 31.5;
            
            // Pairs 24, 25 and 26 (15:00, 15:10, 15:20) hold the highest temperature of the
            // series, 23.5.
            const double VAL48 = 23.5;
            const double VAL49 = 31.5;
            
            const double VAL50 = 23.5;
            const double VAL51 = 31.5;

            const double VAL52 = 23.5;
            const double VAL53 = 31.6;
            
            // Pair 27 (15:30) drops both channels at once: the temperature falls from 23.5 to 21.6
            // and the humidity from 31.6 to 27.6, which is the lowest humidity in the series.
            const double VAL54 = 21.6;
            const double VAL55 = 27.6;
            
            const double VAL56 = 21.2;
            const double VAL57 = 28.1;
            
            const double VAL58 = 20.7;
            const double VAL59 = 29;
            
            const double VAL60 = 20.6;
            const double VAL61 = 29.1;

            // Pair 31 (16:10) holds the lowest temperature, 20.1. After it, the temperature rises
            // again to 22.5 by the last pair.
            const double VAL62 = 20.1;
            const double VAL63 = 29.5;
            
            const double VAL64 = 21.5;
            const double VAL65 = 29;
            
            const double VAL66 = 22;
            const double VAL67 = 29;
            
            const double VAL68 = 22.2;
            const double VAL69 = 29;

            const double VAL70 = 22.5;
            const double VAL71 = 29.4;

            // Pair 36 is the last pair. It is stored at 17:00, which is 36 steps of 10 minutes
            // after 11:00.
            const double VAL72 = 22.5;
            const double VAL73 = 29.5;

            // Only the Year, Month and Day of this value are used in the next statement, so
            // whatever time of day IntervalStartsAt returns is discarded.
            DateTimeOffset measDateTime = (DateTimeOffset) TimeIntervalInfo.IntervalStartsAt(DateTime.Now, TimeIVEnum.Int24Hours);
            // The date comes from the start of the current day, and the time is fixed to
            // 11:00:00.000 local time, with the local offset as every later reading gets it.
            // Running the method on another day moves the whole series to that day.
            measDateTime = new DateTime(measDateTime.Year, measDateTime.Month, measDateTime.Day, 11, 00, 00, 00);

            // Every one of the 74 readings below uses this code.
            const int NO_MEAS_ERROR = 0x0;

            // Pair 0 at 11:00. The index 0 assumes that SensorList held nothing before the two
            // Adds above. DateTimeOffset is a struct, so each SensorValue keeps its own copy of
            // the stamp, and later reassignments of measDateTime do not move readings that are
            // already stored.
            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL0,
            });

            // The humidity reading uses exactly the same stamp as the temperature reading above,
            // so the two channels line up point for point.
            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL1
            });

            // Each step rebuilds the stamp from raw ticks, so the clock time moves forward but the
            // offset is dropped. A DateTime made from ticks has Kind Unspecified, and casting it
            // to DateTimeOffset applies the machine's local offset, as for the 11:00 reading.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // Two 5-minute steps add up to one 10-minute step between pairs: 11:00 becomes 11:05
            // and then 11:10, the time of pair 1 below.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            // Pair 1 at 11:10: temperature 21.2.
            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL2,
            });

            // Pair 1 at 11:10: humidity 32.
            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL3
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves from 11:10 to 11:20 for pair 2.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL4,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL5
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 11:30 for pair 3.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL6,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL7
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 11:40 for pair 4.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL8,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL9
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 11:50 for pair 5.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL10,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL11
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 12:00 for pair 6, and the date stays the same.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL12,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL13
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 12:10 for pair 7, with values 21.1 and 31.5.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL14,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL15
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 12:20 for pair 8.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL16,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL17
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 12:30 for pair 9.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL18,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL19
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 12:40 for pair 10.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL20,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL21
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 12:50 for pair 11.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL22,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL23
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 13:00 for pair 12.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL24,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL25
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 13:10 for pair 13, where the temperature first reaches 22.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL26,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL27
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 13:20 for pair 14.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL28,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL29
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 13:30 for pair 15.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL30,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL31
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 13:40 for pair 16, and the temperature jumps from 22.3 to 22.8.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL32,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL33
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 13:50 for pair 17. The humidity of 31.1 here is the lowest before
            // the drop at 15:30.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL34,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL35
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 14:00 for pair 18.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL36,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL37
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 14:10 for pair 19.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL38,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL39
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 14:20 for pair 20.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL40,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL41
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 14:30 for pair 21.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL42,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL43
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 14:40 for pair 22, with a temperature of 23.4.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL44,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL45
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 14:50 for pair 23, and the temperature dips back to 23.2.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL46,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL47
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 15:00 for pair 24, the first pair at 23.5.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL48,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL49
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 15:10 for pair 25.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL50,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL51
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 15:20 for pair 26, the last pair at 23.5.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL52,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL53
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 15:30 for pair 27, where both channels drop.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL54,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL55
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 15:40 for pair 28. The temperature keeps falling, to 21.2, while
            // the humidity rises to 28.1.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL56,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL57
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 15:50 for pair 29.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL58,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL59
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 16:00 for pair 30.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL60,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL61
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 16:10 for pair 31, the lowest temperature at 20.1.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL62,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL63
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 16:20 for pair 32, and the temperature recovers to 21.5.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL64,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL65
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 16:30 for pair 33.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL66,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL67
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 16:40 for pair 34.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL68,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL69
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 16:50 for pair 35.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL70,
            });

            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL71
            });

            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));
            // The time moves to 17:00 for pair 36, the final stamp. Over the run, 36 double steps
            // add 360 minutes to 11:00.
            measDateTime = ((DateTimeOffset)new DateTime(measDateTime.Ticks + TimeSpan.FromMinutes(5).Ticks));

            newDevice.SensorList[0].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL72,
            });

            // This is the 37th reading on the humidity channel, which matches the 37 readings on
            // the temperature channel. The save that follows receives both full series through
            // newDevice.
            newDevice.SensorList[1].SensorValuesFromDevice.Add(new SensorValue
            {
                MeasureDateTimeOffset = measDateTime,
                ErrorCode = NO_MEAS_ERROR,
                Value = VAL73
            });

            // sensorvalues saven
            SaveSensorValues(client, newDevice);
        }
    }
}
