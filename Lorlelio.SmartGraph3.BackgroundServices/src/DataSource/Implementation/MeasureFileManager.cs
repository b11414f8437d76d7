/*
 * Keeps, per sensor id, an in-memory index of the daily .bin measurement files under the sensor
 * folder's Data\YYYY\MM tree, plus the values read from the earliest and latest of those files.
 * UpdateFilesForSensor rebuilds one sensor's index by walking year and month folders in ordinal
 * name order, which makes the list chronological, then reads a first value from its head and a
 * last value from its tail. GetSensorDataFiles filters that list by time overlap, and the two
 * getters return the cached boundary values. Until a sensor is scanned, or after Clear or
 * DeleteSensor, lookups yield null or an empty list.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.StopWatch;

namespace Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation;

internal class MeasureFileManager
{
    /// <summary>
    /// One sensor's day files in scan order (year folder, month folder, file name, each sorted
    /// ordinally), so index 0 is the earliest day and the last index the latest.
    /// UpdateFilesForSensor fills FirstValue and LastValue with SetFromSensorValue or empties them
    /// with Clear.
    /// </summary>
    private class MeasureFileInfoList : List<MeasureFileInfo>
    {
        private SensorValue m_first_value = new SensorValue();
        private SensorValue m_last_value = new SensorValue();

        public SensorValue FirstValue
        {
            get { return m_first_value; }
            set { m_first_value = value; }
        }

        public SensorValue LastValue
        {
            get { return m_last_value; }
            set { m_last_value = value; }
        }
    }

    /// <summary>
    /// One day file: StartDateTime is 00:00:00 UTC and EndDateTime 23:59:59 UTC of the day taken
    /// from the folder names and the file name.
    /// </summary>
    private class MeasureFileInfo
    {
        public DateTimeOffset StartDateTime { get; set; }
        public DateTimeOffset EndDateTime { get; set; }
        public FileInfo Info { get; set; }
    }

    /// <summary>
    /// An entry is added the first time UpdateFilesForSensor runs for a sensor and is removed only
    /// by DeleteSensor or Clear.
    /// </summary>
    private readonly Dictionary<Guid, MeasureFileInfoList> m_sensor_data_files_dict = new();

    /// <summary>
    /// Returns null for a sensor that was never scanned; after a scan that found no files or could
    /// not read a first value, it returns the cleared value object instead of null.
    /// </summary>
    public ISensorValue GetFirstValueForSensor(Guid sensor_id)
    {
        if (m_sensor_data_files_dict.ContainsKey(sensor_id))
        {
            var m = m_sensor_data_files_dict[sensor_id];
            if (m != null)
                return m.FirstValue;
        }
        return null;
    }

    /// <summary>
    /// Same rules as GetFirstValueForSensor, but for the value read from the latest indexed file.
    /// </summary>
    public ISensorValue GetLastValueForSensor(Guid sensor_id)
    {
        if (m_sensor_data_files_dict.ContainsKey(sensor_id))
        {
            var m = m_sensor_data_files_dict[sensor_id];
            if (m != null)
                return m.LastValue;
        }
        return null;
    }

    /// <summary>
    /// Returns every indexed file whose day overlaps the inclusive range, in index order. Example:
    /// a range from noon on one day to 06:00 the next keeps both days, because the first day's
    /// 23:59:59 end is after noon and the second day's 00:00:00 start is before 06:00.
    /// </summary>
    public List<FileInfo> GetSensorDataFiles(Guid sensor_id, DateTime start_time, DateTime end_time)
    {
        var sencor_data_file_list = new List<FileInfo>();
        try
        {
            DateTimeOffset dobStartTime;
            // DateTime.MinValue and MaxValue are mapped straight to the DateTimeOffset extremes
            // rather than converted, which leaves that side of the range open. Other values keep
            // their Kind: Utc gets offset zero, Local or Unspecified gets the local offset, and
            // DateTimeOffset comparisons run on the UTC instant.
            if ((start_time > DateTime.MinValue) && (start_time < DateTime.MaxValue))
                dobStartTime = new DateTimeOffset(start_time);
            else
                dobStartTime = DateTimeOffset.MinValue;

            DateTimeOffset dobEndTime;
            if ((end_time > DateTime.MinValue) && (end_time < DateTime.MaxValue))
                dobEndTime = new DateTimeOffset(end_time);
            else
                dobEndTime = DateTimeOffset.MaxValue;

            if (m_sensor_data_files_dict.ContainsKey(sensor_id))
            {
                foreach (var one_file_info in m_sensor_data_files_dict[sensor_id])
                {
                    // File begins at or after the range start: it is kept when the range end
                    // reaches at least its start, since EndDateTime is never before StartDateTime.
                    if (dobStartTime <= one_file_info.StartDateTime)
                    {
                        if (dobEndTime >= one_file_info.EndDateTime)
                        {
                            sencor_data_file_list.Add(one_file_info.Info);
                        }
                        else if (dobEndTime >= one_file_info.StartDateTime)
                        {
                            sencor_data_file_list.Add(one_file_info.Info);
                        }
                        else
                        {
                            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
                                ErrorLog.WriteLog("data start {0} data end {1} file start {2} file end {3} not adding....", dobStartTime, dobEndTime, one_file_info.StartDateTime, one_file_info.EndDateTime);
                        }
                    }
                    else
                    {
                        // File starts before the range; it still overlaps unless it ended before
                        // the range began.
                        if (!(one_file_info.EndDateTime < dobStartTime))
                        {
                            sencor_data_file_list.Add(one_file_info.Info);
                        }
                        else
                        {
                            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
                                ErrorLog.WriteLog("data start {0} data end {1} file start {2} file end {3} not adding....", dobStartTime, dobEndTime, one_file_info.StartDateTime, one_file_info.EndDateTime);
                        }
                    }
                }
            }
            else
            {
                // Sensor never scanned, so the list stays empty.
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                      MethodBase.GetCurrentMethod().Name + "() :no entry for sensor id {0} ?", sensor_id);
                }

            }

            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name +
                                  "() :found {0} files for sensor id {1} start_time {2} end time {3}",
                    sencor_data_file_list.Count, sensor_id, start_time, end_time);
            }
        }
        catch (Exception ex)
        {
			// An exception ends the loop, and the files collected up to that point are still
			// returned.
			ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
							  MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
        }
        return sencor_data_file_list;
    }

    /// <summary>
    /// Rebuilds the index for one sensor from disk and refreshes its first and last values;
    /// protocol_manager is passed on to the file reads only. The list is cleared first, so a rescan
    /// replaces the old entries instead of adding to them.
    /// </summary>
    public void UpdateFilesForSensor(IProtocolManager protocol_manager, Guid sensor_id, string sensor_dir)
    {
        try
        {
            var stopwatch = new StopWatch();
            stopwatch.Start();

            if (!m_sensor_data_files_dict.ContainsKey(sensor_id))
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() :adding new info entry for sensor id {0}", sensor_id);
                }
                m_sensor_data_files_dict.Add(sensor_id, new MeasureFileInfoList());
            }

            MeasureFileInfoList infolist = m_sensor_data_files_dict[sensor_id];

            infolist.Clear();

            int iYear_num = 0;
            int iMonth_num = 0;
            int iDay_num = 0;

            // Paths are built with backslashes, giving sensor_dir\Data\ whether or not the caller
            // ended sensor_dir with one.
            if (!sensor_dir.EndsWith("\\")) sensor_dir += "\\";
            string dataDir = sensor_dir + "Data\\";
            var dataDirInfo = new DirectoryInfo(dataDir);
            // Returning here leaves the list empty but FirstValue and LastValue as the previous
            // scan left them.
            if (!dataDirInfo.Exists)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() :no data for sensor id {0} folder {1}", sensor_id, dataDir);
                }
                return;
            }

            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() :parsing data files for sensor id {0} folder {1}", sensor_id, dataDir);
            }

            var dirs = dataDirInfo.GetDirectories();
            // Ordinal sorting puts fixed-width numeric names in chronological order, which the
            // first and last reads below depend on.
            Array.Sort(dirs, delegate (DirectoryInfo d1, DirectoryInfo d2) { return System.String.CompareOrdinal(d1.Name, d2.Name); });

            foreach (var year_dir in dirs)
            {
                bool skip_year_dir = false;
                // A year folder is used only if its name has four characters and Convert.ToInt32
                // parses it; anything else is skipped.
                if (year_dir.Name.Length != 4)
                {
                    skip_year_dir = true;
                }
                else
                {
                    try
                    {
                        iYear_num = Convert.ToInt32(year_dir.Name);
                    }
                    catch (Exception ex)
                    {
                        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
                        {
                            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "():  error converting year from directory name {0} - {1} - skipping", year_dir.FullName, ex.Message);
                        }
                        skip_year_dir = true;
                    }
                }

                if (!skip_year_dir)
                {
                    var dirs2 = year_dir.GetDirectories();
                    Array.Sort(dirs2, delegate (DirectoryInfo d1, DirectoryInfo d2) { return System.String.CompareOrdinal(d1.Name, d2.Name); });

                    foreach (var month_dir in dirs2)
                    {
                        bool skip_month_dir = false;
                        // A month folder needs a two-character name that parses as an integer.
                        if (month_dir.Name.Length != 2)
                        {
                            skip_month_dir = true;
                        }
                        else
                        {
                            try
                            {
                                iMonth_num = Convert.ToInt32(month_dir.Name);
                            }
                            catch (Exception ex)
                            {
                                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
                                {
                                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "():  error converting month from directory name {0} - {1} - skipping", month_dir.FullName, ex.Message);
                                }
                                skip_month_dir = true;
                            }
                        }

                        if (!skip_month_dir)
                        {
                            var files = month_dir.GetFiles();
                            Array.Sort(files, delegate (FileInfo d1, FileInfo d2) { return System.String.CompareOrdinal(d1.Name, d2.Name); });

                            foreach (var data_file in files)
                            {
                                bool skip_file = false;
                                // A 12-character name with a .bin extension leaves an 8-character
                                // stem, read as YYYYMMDD.
                                if (data_file.Name.Length != 12)
                                {
                                    skip_file = true;
                                }
                                else if (data_file.Extension != ".bin")
                                {
                                    skip_file = true;
                                }

                                if (!skip_file)
                                {
                                    // The stem must begin with the zero-padded year and month of
                                    // its folders, so a file stored under the wrong folder is
                                    // skipped.
                                    string needed_prefix = $"{iYear_num:D4}{iMonth_num:D2}";
                                    if (!data_file.Name.StartsWith(needed_prefix))
                                    {
                                        skip_file = true;
                                    }
                                }

                                if (!skip_file)
                                {
                                    // The two characters after the YYYYMM prefix give the day. A
                                    // number the month lacks (31 in folder 04, or folder 13)
                                    // passes this parse but makes the DateTime constructor below
                                    // throw; the outer catch then ends the whole scan with only
                                    // the files added so far.
                                    string day_string = data_file.Name.Substring(6, 2);
                                    try
                                    {
                                        iDay_num = Convert.ToInt32(day_string);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
                                        {
                                            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "():  error converting day from file name {0} - {1} - skipping", data_file.FullName, ex.Message);
                                        }
                                        skip_file = true;
                                    }
                                }

                                if (!skip_file)
                                {
									var one_measure_file = new MeasureFileInfo();
									one_measure_file.Info = data_file;
									// A Utc DateTime converts to a DateTimeOffset with offset
									// zero, so each file covers one UTC calendar day.
									one_measure_file.StartDateTime = new DateTime(iYear_num, iMonth_num, iDay_num, 0, 0, 0, DateTimeKind.Utc);

									one_measure_file.EndDateTime = new DateTime(iYear_num, iMonth_num, iDay_num, 23, 59, 59, DateTimeKind.Utc);

									infolist.Add(one_measure_file);

                                    if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
                                    {
										ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() :adding data file for sensor id {0} file {1} StartDateTime {2} EndDateTime {3}", sensor_id, data_file.FullName, one_measure_file.StartDateTime, one_measure_file.EndDateTime);
                                    }
                                }
                            }

                        }
                    }
                }
            }

			// The boundary values come from the first and last files only; files in between are
			// never opened here.
			if (infolist.Count > 0)
			{
				// One reader serves both reads and is closed in the finally block below.
				ISensorValueFile f = new SensorValueFile();
				FileInfo one_info = infolist[0].Info;

				ISensorValue tempValue = new SensorValue();

				try
				{
					if (f.ReadFirstValue(protocol_manager, one_info.FullName, ref tempValue))
					{
						infolist.FirstValue.SetFromSensorValue(tempValue);
						if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
						{
							ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name +
											  "() :first value for sensor id {0} file {1} is {2} ", sensor_id, one_info.FullName,
								tempValue.MeasureTime);
						}
					}
					else
					{
						infolist.FirstValue.Clear();
						if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
						{
							ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name +
											  "() :NO first value for sensor id {0}", sensor_id);
						}
					}

					one_info = infolist[infolist.Count - 1].Info;
					// The second read starts from an emptied value rather than the first file's
					// value.
					tempValue.Clear();
					if (f.ReadLastValue(protocol_manager, one_info.FullName, ref tempValue))
					{
						if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
						{
							ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name +
											  "() :last value for sensor id {0} file {1} is {2} ", sensor_id, one_info.FullName,
								tempValue.MeasureTime);
						}
						infolist.LastValue.SetFromSensorValue(tempValue);
					}
					else
					{
						infolist.LastValue.Clear();
						if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
						{
							ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name +
											  "() :NO last value for sensor id {0}", sensor_id);
						}
					}
				}
				catch (Exception ex)
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
									  MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
				}
				finally
				{
					// Nested so that a failing CloseFile is logged instead of escaping the method.
					try
					{
						if (f != null)
							f.CloseFile();
					}
					catch (Exception ex)
					{
						ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
										  MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
					}
				}

			}
			else
			{
				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() :NO value files for sensor id {0} - no first/last value", sensor_id);
				}
				// With no files, both values are emptied so the getters do not return values from
				// an earlier scan.
				infolist.FirstValue.Clear();
				infolist.LastValue.Clear();
			}

			if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
            {
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): updated measure file data for sensor after {0} sec", stopwatch.Elapsed);
			}

        }
        catch (Exception ex)
        {
            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
        }
    }

    /// <summary>
    /// Forgets every sensor; getters return null and GetSensorDataFiles returns an empty list until
    /// the next scan.
    /// </summary>
    public void Clear()
    {
        m_sensor_data_files_dict.Clear();
    }

    /// <summary>
    /// An unknown id is ignored.
    /// </summary>
    public void DeleteSensor(Guid sensor_id)
    {
		if (m_sensor_data_files_dict.ContainsKey(sensor_id))
            m_sensor_data_files_dict.Remove(sensor_id);
    }
}
