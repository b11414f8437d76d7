/////////////////////////////////////////////////////////////////////////
// <summary>
// Sensor value class
//
// Class to provide access to sensor value files
///////////////////////////////////////////////////////////////////////////
#region Imports

using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

#endregion

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
    /// <summary>
    /// Stores sensor values as fixed-size records of SensorValue.ByteLength bytes in a file and
    /// reads them back, keeping one FileStream open between calls. Every public read or write first
    /// goes through OpenFile, which reuses the open stream when the file name and access mode
    /// match, and otherwise closes it and opens the requested file, retrying failed opens.
    /// WriteSensorValue walks the records to find where a new value belongs: it appends it,
    /// replaces the first record whose timestamp is the same or later, or skips an identical
    /// record, so a file in ascending timestamp order stays in that order. ReadFirstValue and
    /// ReadLastValue read one record at either end, and ReadSensorValues collects a timestamp
    /// range, stopping at the first record past the upper bound. Failures are logged and, when a
    /// protocol manager is passed, reported as events, and the methods return false.
    /// </summary>
    [Serializable]
    public class SensorValueFile : ISensorValueFile
    {
        #region Data-members ...

        /// <summary>
        /// file name of currently opened file
        /// </summary>
        private string m_filename = "";

        /// <summary>
        /// file stream of currently opened file
        /// </summary>
        private System.IO.FileStream m_fs;

        /// <summary>
        /// flag is set to true when the file is opened for writing access to enable re-opening when required
        /// </summary>
        private bool m_write_access;

        #endregion

        #region Public members ...

        #region IsOpen() ...
        /// <summary>
        /// checks if a file is already open
        /// </summary>
        /// <returns>true if already open</returns>
        public bool IsOpen()
        {
            // This reflects only whether a stream is held, and CloseFile always resets m_fs to
            // null, so it reads false after any CloseFile, even one whose Close call threw.
            return (m_fs != null);
        }
        #endregion

        #region CloseFile() ...
        /// <summary>
        /// closes previously opened file if open
        /// </summary>
        public void CloseFile()
        {
            // Calling this with no open file does nothing, so _OpenFile and ReCreateCorruptFile
            // can call it before opening without checking first.
            if (m_fs != null)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.Detail))
                {
                    ErrorLog.WriteLog(string.Format("{0}.{1}(): closing file {2}",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        m_filename));
                }
                // Flush and close sit in separate try blocks so a failed flush is logged and the
                // stream is still closed.
                try
                {
                    m_fs.Flush();
                }
                catch (System.Exception ex)
                {
                    // log error
                    ErrorLog.WriteLog(string.Format("{0}.{1}(): error flushing file {2} - {3}",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        m_filename, ex.ToString()));
                }
                try
                {
                    m_fs.Close();
                    m_fs.Dispose();
                }
                catch (System.Exception ex)
                {
                    // log error
                    ErrorLog.WriteLog(string.Format("{0}.{1}(): error closing file {2} - {3}",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        m_filename, ex.ToString()));
                }

                // clear
                m_fs = null;
                // The name is cleared together with the stream so _OpenFile's reuse check cannot
                // match a closed file; m_write_access keeps its value, which does not matter
                // because that check first requires m_fs.
                m_filename = "";
            }
        }
        #endregion

        #region Read/write functions ...

        /// <summary>
        /// protocol_manager may be null: then no event is added, here or on the paths below.
        /// </summary>
        private bool OpenFile(IProtocolManager protocol_manager, string filename, bool write_access)
        {
            // Each attempt goes through _OpenFile. A failure with ErrorOpeningFile is retried
            // after a 250 ms pause, up to 10 attempts, so a file that stays unavailable costs
            // about 2.5 seconds before false is returned. For example, reading a missing file
            // makes File.Open with FileMode.Open throw FileNotFoundException, which is reported as
            // ErrorOpeningFile and goes through all 10 attempts. When the folder is missing, the
            // first attempt creates it and the retry opens the file.
            int tries = 0;
            string err_msg = "";
            SG3ErrorCodeEnum sg3_error_code = SG3ErrorCodeEnum.NoError;
            do
            {
                if (_OpenFile(filename, write_access, ref sg3_error_code, ref err_msg))
                    return (true);
                else
                {
                    if (sg3_error_code == SG3ErrorCodeEnum.ErrorOpeningFile)
                    {
                        Thread.Sleep(250);
                        tries++;
                    }
                    else
                        break;
                }
            } while (tries < 10);

            // protocol opening error
            if (protocol_manager != null)
            {
                // This is reached only after the loop ends without success, so the event carries
                // the error code and message of the last attempt.
                protocol_manager.AddEvent(
                    null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.Exception,
                    sg3_error_code, filename, err_msg, true, true);
            }
            return (false);
        }

        /// <summary>
        /// Makes one attempt to point m_fs at filename in the requested mode; on failure it returns
        /// false with sg3_error_code and err_msg filled in for OpenFile and ReCreateCorruptFile.
        /// </summary>
        private bool _OpenFile(string filename, bool write_access, ref SG3ErrorCodeEnum sg3_error_code, ref string err_msg)
        {
            if (m_fs != null)
            {
                // A reused stream keeps whatever position the previous call left, so callers that
                // need a fixed start set Position themselves. Names are compared as exact strings,
                // so two spellings of one path count as different files and cause a close and
                // reopen, as does switching between read and write mode on the same file.
                if (filename == m_filename && m_write_access == write_access)
                    return (true);
                else
                    CloseFile();
            }

            try
            {
                if (write_access)
                {
                    // Write mode creates the file if it does not exist and lets other handles only
                    // read it while it is open; a new stream starts at position 0.
                    m_fs = System.IO.File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.Detail))
                    {
                        ErrorLog.WriteLog(string.Format("{0}.{1}(): file {2} opened for write access",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name,
                            filename));
                    }
                }
                else
                {
                    // Read mode requires the file to exist and lets other handles read and write
                    // it while it is open.
                    m_fs = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.Detail))
                    {
                        ErrorLog.WriteLog(string.Format("{0}.{1}(): file {2} opened for read access",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name,
                            filename));
                    }
                }
                // The name and mode are stored only after a successful open, because these are
                // what the reuse check compares.
                m_filename = filename;
                m_write_access = write_access;
                return (true);
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                // A missing folder is created here and false is returned with ErrorOpeningFile, so
                // OpenFile's next attempt does the actual open. If the folder already exists or
                // creating it throws, false is returned with the same code.
                try
                {
                    err_msg = ex.Message;
                    sg3_error_code = SG3ErrorCodeEnum.ErrorOpeningFile;
                    FileInfo fi = new FileInfo(filename);
                    if (fi.DirectoryName != null)
                    {
                        if (!System.IO.Directory.Exists(fi.DirectoryName))
                        {
                            System.IO.Directory.CreateDirectory(fi.DirectoryName);
                            return (false);
                        }
                    }
                }
                catch (System.Exception)
                {
                    return (false);
                }
            }
            catch (System.Exception ex)
            {
                // Any other open failure, such as a missing file in read mode or a sharing
                // conflict, is logged and reported as ErrorOpeningFile, which OpenFile retries.
                ErrorLog.WriteLog(string.Format("{0}.{1}(): error opening file {2} - {3}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name,
                    filename, ex.ToString()));
                err_msg = ex.Message;
                sg3_error_code = SG3ErrorCodeEnum.ErrorOpeningFile;
            }
            return (false);
        }

        /// <summary>
        /// Closes the stream, moves the corrupt file aside and reopens the original name with a
        /// single _OpenFile attempt and no retry loop. In write mode FileMode.OpenOrCreate then
        /// gives a new empty file with the stream at position 0.
        /// </summary>
        private bool ReCreateCorruptFile(string file_name, bool write_access, ref SG3ErrorCodeEnum sg3_error_code, ref string err_msg)
        {
            CloseFile();
            DateTime d = DateTime.Now;
            // The new name is the old name, an underscore, the year as four digits, month, day,
            // hour, minute and second as two digits each, the milliseconds without padding, and
            // ".Error". For example, a time of 07:05:03 with 42 ms ends in "070503" followed by
            // "42" and ".Error".
            string newName = string.Format("{0}_{1:d4}{2:d2}{3:d2}{4:d2}{5:d2}{6:d2}{7}.Error",
                file_name, d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second, d.Millisecond);
            try
            {
                // If the move throws, the corrupt file stays in place with the stream already
                // closed, and ErrorMovingFile is returned.
                System.IO.File.Move(file_name, newName);
            }
            catch (System.Exception ex)
            {
                ErrorLog.WriteLog(string.Format("{0}.{1}(): error renaming corrupt file {2} to {3} - {4}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name,
                    file_name, newName, ex.ToString()));
                err_msg = ex.Message;
                sg3_error_code = SG3ErrorCodeEnum.ErrorMovingFile;
                return (false);
            }
            ErrorLog.WriteLog(string.Format("{0}.{1}(): renamed corrupt file {2} to {3}",
                MethodBase.GetCurrentMethod().DeclaringType,
                MethodBase.GetCurrentMethod().Name,
                file_name, newName));
            return (_OpenFile(file_name, write_access, ref sg3_error_code, ref err_msg));
        }

        #region WriteSensorValue() ...
        /// <summary>
        /// writes a measure value into a sensor file, adding the value at the end or overwriting an existing
        /// value in the file is one exists at the same time - (used to cleanup possible redundant data)
        /// </summary>
        /// <param name="file_name">file to use</param>
        /// <param name="val">sensor value to fill into the file</param>
        /// <returns>true if success</returns>
        public bool WriteSensorValue(IProtocolManager protocol_manager, string file_name, ISensorValue val)
        {
            // fromfile is refilled by each record read during the walk.
            SensorValue fromfile = new SensorValue();
            byte[] b = new byte[SensorValue.ByteLength];
            // offset counts the records read during the walk, 1 for the first, and is used only in
            // log messages.
            long offset = 0;

            SG3ErrorCodeEnum sg3_error_code = SG3ErrorCodeEnum.NoError;
            string err_msg = "";

            // The write stream stays open after this method returns, so consecutive writes to the
            // same file skip the reopen.
            if (!OpenFile(protocol_manager, file_name, true))
                return (false);
            try
            {
                // The walk starts at the current position. That is 0 on a freshly opened stream.
                // On a reused stream whose last write was an append, Position equals Length, so
                // the code goes straight to the append. After an overwrite in the middle, the walk
                // resumes from the record after it. An empty file also goes straight to the write
                // at offset 0.
                if (m_fs.Position != m_fs.Length)
                {
                    // data already in file - walk down the list to see if the value already exists
                    bool ready = false;

                    do
                    {
                        offset++;
                        // read next value; a partial trailing record counts as corrupt
                        if (m_fs.Read(b, 0, SensorValue.ByteLength) != SensorValue.ByteLength || !fromfile.FromByteArray(b))
                        {
                            ErrorLog.WriteLog(string.Format("{0}.{1}() error converting sensor value from file {2} ! file corrupt !?",
                                MethodBase.GetCurrentMethod().DeclaringType,
                                MethodBase.GetCurrentMethod().Name,
                                file_name));
                            // protocol file corrupt error
                            protocol_manager?.AddEvent(
                                null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                                SG3ErrorCodeEnum.ErrorFileCorrupt, file_name, "", true, true);

                            // After a successful recreate the file is empty and the stream is at
                            // position 0, so the new value becomes its first record.
                            if (!ReCreateCorruptFile(file_name, true, ref sg3_error_code, ref err_msg))
                            {
                                // protocol error
                                protocol_manager?.AddEvent(
                                    null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                                    sg3_error_code, file_name, err_msg, true, true);
                                return (false);
                            }
                            // skip to writer
                            ready = true;
                        }
                        else
                        {
                            // analyze measure date/time
                            if (fromfile.MeasureDateTimeOffset >= val.MeasureDateTimeOffset)
                            {
                                // Equal timestamps compare Value with object.Equals, and IsValid
                                // directly. A differing record is rewritten in place, and an
                                // identical one leaves the file untouched and returns true. For
                                // example, with records at 10, 20 and 30 and a new value at 20,
                                // record 1 is earlier and passed over, and record 2 is the match.
                                if (fromfile.MeasureDateTimeOffset == val.MeasureDateTimeOffset)
                                {
                                    // same value - overwrite if the value differ
                                    if (!object.Equals(fromfile.Value, val.Value) || fromfile.IsValid != val.IsValid)
                                    {
                                        // value differs - overwrite at the same position
                                        if (ErrorLog.IsDebugLevelActive(DebugFlags.Detail))
                                        {
                                            ErrorLog.WriteLog(string.Format("{0}.{1}(): overwriting old value {2} with new value {3} at offset {4} (same timestamp, but different values)",
                                                MethodBase.GetCurrentMethod().DeclaringType,
                                                MethodBase.GetCurrentMethod().Name,
                                                fromfile, val, offset));
                                        }
                                        // Stepping back one record puts the position at the start
                                        // of the record just read, so the Write after the loop
                                        // replaces that record.
                                        m_fs.Seek(-1 * SensorValue.ByteLength, SeekOrigin.Current);
                                        ready = true;
                                    }
                                    else
                                    {
                                        // old equals new - so don't write it
                                        if (ErrorLog.IsDebugLevelActive(DebugFlags.Detail))
                                        {
                                            ErrorLog.WriteLog(string.Format("{0}.{1}(): old value {2} matches new value {3} at offset {4} (not writing)",
                                                MethodBase.GetCurrentMethod().DeclaringType,
                                                MethodBase.GetCurrentMethod().Name,
                                                fromfile, val, offset));
                                        }
                                        // Nothing is written; the stream stays open and is
                                        // positioned after the matching record.
                                        return (true);
                                    }
                                }
                                else
                                {
                                    // a later value is already in the file - overwrite it at this position
                                    if (ErrorLog.IsDebugLevelActive(DebugFlags.Detail))
                                    {
                                        ErrorLog.WriteLog(string.Format("{0}.{1}(): overwriting old value {2} with new value {3} at offset {4} (different timestamp !!)",
                                            MethodBase.GetCurrentMethod().DeclaringType,
                                            MethodBase.GetCurrentMethod().Name,
                                            fromfile, val, offset));
                                    }
                                    // Replacing the first later record keeps ascending order, but
                                    // that record's old value is gone. For example, records at 10,
                                    // 20 and 30 with a new value at 25 become 10, 20 and 25.
                                    m_fs.Seek(-1 * SensorValue.ByteLength, SeekOrigin.Current);
                                    ready = true;
                                }
                            }
                            // After a seek-back the position is at the start of an existing
                            // record, below Length, so this fires only when the record just read
                            // was the last one and was earlier than val. For example, records at
                            // 10, 20 and 30 with a new value at 40 reach this point after the
                            // third read, and the value is appended.
                            if (m_fs.Position >= m_fs.Length)
                            {
                                // no matching value found so append
                                if (ErrorLog.IsDebugLevelActive(DebugFlags.Detail))
                                {
                                    ErrorLog.WriteLog(string.Format("{0}.{1}(): end of file reached with old value {2} - new value {3} at offset {4} (appending data)",
                                        MethodBase.GetCurrentMethod().DeclaringType,
                                        MethodBase.GetCurrentMethod().Name,
                                        fromfile, val, offset));

                                }
                                ready = true;
                                // exit the walk of the current file and write the new value at the end
                            }
                        }
                    } while (!ready);
                }
                // Exactly one record is written at the position the walk left: a record start for
                // an overwrite, the end for an append, or offset 0 for an empty or recreated file.
                m_fs.Write(val.ToByteArray(), 0, SensorValue.ByteLength);
                return (true);
            }
            catch (System.Exception ex)
            {
                // Exceptions from the walk's reads and seeks, as well as from the write itself,
                // are all reported as ErrorWritingFile; the stream is left open.
                ErrorLog.WriteLog(string.Format("{0}.{1}() error writing to file {2} - {3}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name,
                    file_name, ex.ToString()));

                // protocol err write error
                protocol_manager?.AddEvent(
                    null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                    SG3ErrorCodeEnum.ErrorWritingFile, file_name, ex.Message, true, true);

                return (false);
            }
        }
        #endregion
        #region ReadFirstValue() ...
        /// <summary>
        /// Reads the first (oldest) value from a sensor value file
        /// </summary>
        /// <param name="file_name">file to open</param>
        /// <param name="value">optional value to fill</param>
        /// <returns>true if success</returns>
        public bool ReadFirstValue(IProtocolManager protocol_manager, string file_name, ref ISensorValue value)
        {
            byte[] b = new byte[SensorValue.ByteLength];

            // If this instance holds the same file open for writing, that stream is closed and
            // reopened read-only.
            if (!OpenFile(protocol_manager, file_name, false))
                return (false);

            try
            {
                // A file shorter than one record returns false without an event, so only the
                // events tell an empty file apart from an error.
                if (m_fs.Length < SensorValue.ByteLength)
                {
                    // no data in file
                    return (false);
                }
                // The position is reset because a reused stream may have been left anywhere.
                m_fs.Position = 0;
                // value is passed by ref: a null argument gets a new SensorValue, which the caller
                // receives, and otherwise the caller's object is cleared and then refilled in
                // place.
                if (value == null)
                    value = new SensorValue();
                else
                    value.Clear();
                // read 1st value
                int read = m_fs.Read(b, 0, SensorValue.ByteLength);
                if (read != SensorValue.ByteLength)
                {
                    // protocol read error
                    ErrorLog.WriteLog(string.Format("{0}.{1}(): error reading from file - expected {2} but got {3} bytes !",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        SensorValue.ByteLength, read));
                    protocol_manager?.AddEvent(
                        null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                        SG3ErrorCodeEnum.ErrorReadingFile, file_name, "", true, true);
                    return (false);
                }
                // Here the bytes were read in full but do not form a valid value; unlike
                // WriteSensorValue, this method does not rename or recreate the file.
                if (!value.FromByteArray(b))
                {
                    ErrorLog.WriteLog(string.Format("{0}.{1}(): error converting sensor value from file {2}! file corrupt !?",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        file_name));
                    // protocol file corrupt error
                    protocol_manager?.AddEvent(
                        null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                        SG3ErrorCodeEnum.ErrorFileCorrupt, file_name, "", true, true);
                    return (false);
                }
                // On success the stream stays open in read mode for the next call.
                return (true);
            }
            catch (System.Exception ex)
            {
                ErrorLog.WriteLog(string.Format("{0}.{1}(): exception {2}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name,
                    ex.ToString()));
                // protocol read error
                protocol_manager?.AddEvent(
                    null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                    SG3ErrorCodeEnum.ErrorReadingFile, file_name, ex.Message, true, true);
                return (false);
            }
        }
        #endregion
        #region ReadLastValue() ...
        /// <summary>
        /// Reads the last (newest) value from a sensor value file
        /// </summary>
        /// <param name="file_name">file to open</param>
        /// <param name="value">optional value to fill</param>
        /// <returns>true if success</returns>
        public bool ReadLastValue(IProtocolManager protocol_manager, string file_name, ref ISensorValue value)
        {
            byte[] b = new byte[SensorValue.ByteLength];

            if (!OpenFile(protocol_manager, file_name, false))
                return (false);

            try
            {
                if (m_fs.Length < SensorValue.ByteLength)
                {
                    // no data in file
                    return (false);
                }
                // This reads the last ByteLength bytes, which form the last record only when
                // Length is a whole multiple of ByteLength. For a record size of 16, a 40-byte
                // file would be read from byte 24.
                m_fs.Position = m_fs.Length - SensorValue.ByteLength;
                // The ref handling is the same as in ReadFirstValue: either a new object or the
                // caller's cleared object.
                if (value == null)
                    value = new SensorValue();
                else
                    value.Clear();
                // read last value
                int read = m_fs.Read(b, 0, SensorValue.ByteLength);
                if (read != SensorValue.ByteLength)
                {
                    // protocol read error
                    ErrorLog.WriteLog(string.Format("{0}.{1}(): error reading from file - expected {2} but got {3} bytes !",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        SensorValue.ByteLength, read));
                    protocol_manager?.AddEvent(
                        null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                        SG3ErrorCodeEnum.ErrorReadingFile, file_name, "", true, true);
                    return (false);
                }
                if (!value.FromByteArray(b))
                {
                    ErrorLog.WriteLog(string.Format("{0}.{1}(): error converting sensor value from file {2}! file corrupt !?",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        file_name));
                    // protocol file corrupt error
                    protocol_manager?.AddEvent(
                        null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                        SG3ErrorCodeEnum.ErrorFileCorrupt, file_name, "", true, true);
                    return (false);
                }
                return (true);
            }
            catch (System.Exception ex)
            {
                ErrorLog.WriteLog(string.Format("{0}.{1}(): exception {2}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name,
                    ex.ToString()));
                // protocol read error
                protocol_manager?.AddEvent(
                    null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                    SG3ErrorCodeEnum.ErrorReadingFile, file_name, ex.Message, true, true);
                return (false);
            }
        }
        #endregion
        #region ReadSensorValues() ...
        /// <summary>
        /// Reads sensor values in a specific date/time range from a sensor data file
        /// Reads all values if the start/end date is not set
        /// </summary>
        /// <param name="file_name">name of the file to read data from</param>
        /// <param name="start_date">lower date value</param>
        /// <param name="end_date">upper date value</param>
        /// <returns>true if success</returns>
        public bool ReadSensorValues(IProtocolManager protocol_manager, string file_name, DateTime start_date, DateTime end_date, ISensorValueList value_list)
        {
            // val is refilled by each read until it is added to the list.
            SensorValue val = new SensorValue();
            byte[] b = new byte[SensorValue.ByteLength];
            DateTimeOffset low;
            // A start of DateTime.MinValue or DateTime.MaxValue means no lower bound. Any other
            // start is converted implicitly to DateTimeOffset, which applies the local offset for
            // Local and Unspecified kinds.
            if (start_date > DateTime.MinValue && !start_date.Equals(DateTime.MaxValue))
                low = start_date;
            else
                low = DateTimeOffset.MinValue;

            DateTimeOffset hi;
            // An end of MaxValue or MinValue means no upper bound, so passing MinValue for both
            // dates reads the whole file.
            if (end_date < DateTime.MaxValue && !end_date.Equals(DateTime.MinValue))
                hi = end_date;
            else
                hi = DateTimeOffset.MaxValue;

            // The list is checked before opening, so a null list leaves any open stream as it was.
            if (value_list == null)
            {
                ErrorLog.WriteLog(string.Format("{0}.{1}(): value list is null !?",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name));
                return (false);
            }

            // open file
            if (!OpenFile(protocol_manager, file_name, false))
                return (false);

            try
            {
                bool ready = false;
                // The length is taken once, so data appended by another handle during this pass is
                // not read.
                long file_len = m_fs.Length;
                int read = 0;
                // start at the beginning even if the file was left open at another position
                m_fs.Position = 0;
                // An empty file makes the first Read return 0, which is reported as
                // ErrorReadingFile. A trailing partial record is also a read error rather than
                // corruption, and values already added stay in value_list when false is returned.
                do
                {
                    // read next value if not EOF
                    read = m_fs.Read(b, 0, SensorValue.ByteLength);

                    if (read != SensorValue.ByteLength)
                    {
                        // protocol read error
                        ErrorLog.WriteLog(string.Format("{0}.{1}(): error reading from file - expected {2} but got {3} bytes !",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name,
                            SensorValue.ByteLength, read));
                        protocol_manager?.AddEvent(
                            null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                            SG3ErrorCodeEnum.ErrorReadingFile, file_name, "", true, true);
                        return (false);
                    }
                    if (!val.FromByteArray(b))
                    {
                        ErrorLog.WriteLog(string.Format("{0}.{1}(): error converting sensor value from file {2}! file corrupt !?",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name,
                            file_name));
                        // protocol file corrupt error
                        protocol_manager?.AddEvent(
                            null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                            SG3ErrorCodeEnum.ErrorFileCorrupt, file_name, "", true, true);
                        return (false);
                    }
                    // analyze value
                    if (val.MeasureTicks >= low.Ticks)
                    {
                        // Both bounds are inclusive and compare DateTimeOffset.Ticks, which count
                        // clock time without the offset. Records below low are skipped and the
                        // loop continues. For example, records at 10, 20, 30 and 40 with a range
                        // of 20 to 30 add 20 and 30, and the loop stops after reading 40. Stopping
                        // early relies on the ascending order that WriteSensorValue keeps.
                        if (val.MeasureTicks <= hi.Ticks)
                        {
                            // value is in range
                            value_list.Add(val);
                            // create new value - just for safety
                            val = new SensorValue();
                        }
                        else
                            // value is already greater than high limit
                            ready = true;
                    }
                    // Reaching file_len ends the loop after the last full record, whether or not
                    // it was in range.
                    if (m_fs.Position >= file_len)
                    {
                        // last value read
                        ready = true;
                    }
                } while (!ready);
                // Unlike ReadFirstValue and ReadLastValue, this method closes the file after a
                // full pass, so the next call reopens it.
                CloseFile();
                return (true);
            }
            catch (System.Exception ex)
            {
                // log error
                ErrorLog.WriteLog(string.Format("{0}.{1}(): error reading values from file {2} - {3}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name,
                    file_name, ex.ToString()));

                // protocol read error
                protocol_manager?.AddEvent(
                    null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError,
                    SG3ErrorCodeEnum.ErrorReadingFile, file_name, ex.Message, true, true);

                // The stream is closed here too, so a failed pass does not leave the file held
                // open.
                CloseFile();
                return (false);
            }
        }
        #endregion

        #endregion

        #endregion
    }
}
