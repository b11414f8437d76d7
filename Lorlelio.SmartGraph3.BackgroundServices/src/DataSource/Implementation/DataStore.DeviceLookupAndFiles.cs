/*
 * Answers device and sensor-channel lookups against the shared device list and manages device
 * folders and files on disk. The lookups hold m_critical_section_device_list while reading
 * m_device_list, except GetChannelBySG3IdNoLock, which leaves locking to its caller; two of them
 * rebuild a null or empty list first. To retire a device folder, RemoveDataDir retries
 * InternalRemoveDataDir, which calls CheckNumDirs to prune old numbered backup siblings and then
 * deletes the folder or renames it to the next backup number. Device files go into a DeviceFiles
 * subfolder, and each save advances the device's last file time.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;

using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;

using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;


namespace Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation
{
	public partial class DataStore : ISG3DataSource
	{
		#region ISG3DataSource Member

		/// <summary>
		/// Finds a sensor channel by its SG3 id and hands back the owning device through the ref
		/// parameter. It returns null when the lock cannot be taken, which also records a
		/// CriticalSectionLockTimeout event for the client. It also returns null when the list is
		/// still null after a rebuild, or when an exception is thrown; the exception is logged, not
		/// rethrown.
		/// </summary>
		public ISensorChannel GetChannelAndDeviceBySG3ChannelId(ISG3GuiClient client, Guid sensor_id, ref IDevice device)
		{
			// critical section needed  - unless we constructed the device list while holding the critical section !
			if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name))
			{
				this.ProtocolManager.AddEvent(
					client,
					true,
					ElementTypeEnum.System,
					Guid.Empty,
					EventTypeEnum.CriticalSectionLockTimeout,
					SG3ErrorCodeEnum.ErrorLockingCriticalSection,
					"",
					"error locking device list",
					true,
					true);

				// The lock was not acquired, so returning before the try keeps the finally block
				// from releasing a section this thread does not hold.
				return null;
			}

			try
			{
				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
				}

				// A null or empty list is rebuilt while the lock is held, so the locked lookups
				// never read a half-built list; the null check after it still covers a rebuild
				// that leaves the list null.
				if (this.m_device_list == null || this.m_device_list.Count == 0)
				{
					// reconstruct device list
					this.RebuildDeviceList(client);
				}

				if (this.m_device_list != null)
				{
					return this.m_device_list.GetChannelBySG3Id(sensor_id, ref device);
				}

				return null;
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
				return null;
			}
			finally
			{
				// Released in finally so the section is freed on every path after a successful
				// lock, including exceptions and the early returns inside the try.
				m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);

				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): done");
				}
			}
		}

		/// <summary>
		/// Same lookup as GetChannelAndDeviceBySG3ChannelId, but it neither takes the device-list
		/// lock nor rebuilds an empty list. A caller that does not already hold the section reads
		/// m_device_list unprotected. A null list or any exception yields null.
		/// </summary>
		public ISensorChannel GetChannelBySG3IdNoLock(Guid sensor_id, ref IDevice device)
		{
			// don't lock the critical section - otherwise we run into deadlock !

			try
			{
				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
				}

				if (this.m_device_list != null)
				{
					return this.m_device_list.GetChannelBySG3Id(sensor_id, ref device);
				}

				return null;
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
				return null;
			}
			finally
			{
				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): done");
				}
			}
		}

		/// <summary>
		/// Asks the device list to match a device by the attributes of the passed device, under the
		/// lock. Unlike the channel lookup it never rebuilds, so an empty list is searched as it
		/// is; a null list, a lock timeout or an exception gives null.
		/// </summary>
		public IDevice GetDeviceByDeviceSpecificAttributes(ISG3GuiClient client, IDevice device)
		{
			// critical section needed  - unless we constructed the device list while holding the critical section !
			if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name))
			{
				this.ProtocolManager.AddEvent(
					client,
					true,
					ElementTypeEnum.System,
					Guid.Empty,
					EventTypeEnum.CriticalSectionLockTimeout,
					SG3ErrorCodeEnum.ErrorLockingCriticalSection,
					"",
					"error locking device list",
					true,
					true);

				return null;
			}

			try
			{
				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
				}

				if (this.m_device_list != null)
				{
					return this.m_device_list.GetDeviceByDeviceSpecificAttributes(device);
				}

				return null;
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
				return null;
			}
			finally
			{
				m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);

				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): done");
				}
			}
		}

		/// <summary>
		/// Returns the device owning the given sensor id, under the device-list lock and without
		/// rebuilding; a lock failure or exception gives null, and the lock failure also records a
		/// timeout event.
		/// </summary>
		public IDevice GetDeviceForSensor(ISG3GuiClient client, Guid sensor_id)
		{
			// critical section needed  - unless we constructed the device list while holding the critical section !
			if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name))
			{
				this.ProtocolManager.AddEvent(
					client,
					true,
					ElementTypeEnum.System,
					Guid.Empty,
					EventTypeEnum.CriticalSectionLockTimeout,
					SG3ErrorCodeEnum.ErrorLockingCriticalSection,
					"",
					"error locking device list",
					true,
					true);

				return null;
			}

			try
			{
				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
				}

				if (this.m_device_list != null)
				{
					return this.m_device_list.GetDeviceForSensor(sensor_id);
				}

				return null;
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
				return null;
			}
			finally
			{
				m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);

				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): done");
				}
			}
		}

		/// <summary>
		/// Looks a device up by its numeric device-specific id and DeviceTypeEnum; this overload
		/// rebuilds a null or empty list first, like the channel lookup.
		/// </summary>
		public IDevice GetDeviceByDeviceSpecificId(ISG3GuiClient client, UInt64 device_id, DeviceTypeEnum dev_type)
		{
			// critical section needed  - unless we constructed the device list while holding the critical section !
			if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name))
			{
				this.ProtocolManager.AddEvent(
					client,
					true,
					ElementTypeEnum.System,
					Guid.Empty,
					EventTypeEnum.CriticalSectionLockTimeout,
					SG3ErrorCodeEnum.ErrorLockingCriticalSection,
					"",
					"error locking device list",
					true,
					true);

				return null;
			}

			try
			{
				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
				}

				if (this.m_device_list == null || this.m_device_list.Count == 0)
				{
					// reconstruct device list
					this.RebuildDeviceList(client);
				}

				if (this.m_device_list != null)
				{
					return this.m_device_list.GetDeviceByDeviceSpecificId(device_id, dev_type);
				}

				return null;
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
				return null;
			}
			finally
			{
				m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);

				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): done");
				}
			}
		}

		/// <summary>
		/// Overload taking a System.Type instead of the enum; it does not rebuild, so on an empty
		/// list it searches the empty list where the enum overload would rebuild first.
		/// </summary>
		public IDevice GetDeviceByDeviceSpecificId(ISG3GuiClient client, UInt64 device_id, Type dev_type)
		{
			// critical section needed  - unless we constructed the device list while holding the critical section !
			if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name))
			{
				this.ProtocolManager.AddEvent(
					client,
					true,
					ElementTypeEnum.System,
					Guid.Empty,
					EventTypeEnum.CriticalSectionLockTimeout,
					SG3ErrorCodeEnum.ErrorLockingCriticalSection,
					"",
					"error locking device list",
					true,
					true);

				return null;
			}

			try
			{
				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
				}

				if (this.m_device_list != null)
				{
					return this.m_device_list.GetDeviceByDeviceSpecificId(device_id, dev_type);
				}

				return null;
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
				return null;
			}
			finally
			{
				m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);

				if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): done");
				}
			}
		}

		/// <summary>
		/// True when dir_name is device_name + "_" + digits + ".bak".
		/// </summary>
		private static bool IsBackupDirName(string dir_name, string device_name)
		{
			string prefix = device_name + "_";
			// The length test demands at least one character between prefix and suffix: for device
			// "Dev", "Dev_.bak" has length 8 = 4 + 4 and is rejected, while "Dev_7.bak" goes on to
			// the digit check.
			if (!dir_name.StartsWith(prefix) || !dir_name.EndsWith(".bak") || dir_name.Length <= prefix.Length + 4)
			{
				return false;
			}
			// Cuts out the middle part, e.g. "0000000012" from "Dev_0000000012.bak"; only ASCII
			// '0' to '9' pass, so "Dev_12a.bak" is rejected.
			string num = dir_name.Substring(prefix.Length, dir_name.Length - prefix.Length - 4);
			foreach (char c in num)
			{
				if (c < '0' || c > '9')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Counts the numbered backup folders beside the device directory, reports the highest
		/// backup number through max_file_nr, and deletes the oldest when the count reaches
		/// m_max_device_backup_dirs. max_file_nr stays 0 when the directory has no parent or no
		/// backup number parses.
		/// </summary>
		private void CheckNumDirs(string device_dir_name, out uint max_file_nr)
		{
			DirectoryInfo di = new DirectoryInfo(device_dir_name);
			DirectoryInfo root_di = di.Parent;
			int num_backup_dirs = 0;
			max_file_nr = 0;
			// Index in the sorted array of the first backup folder, -1 until one is found.
			int backup_start = -1;
			int i = 0;

			if (root_di != null)
			{
				// enough room for backup directory ? If not, delete
				// the oldest here
				DirectoryInfo[] dirs = root_di.GetDirectories();
				// Sorted by name, as NTFS returns them: the backups of a device then lie next to
				// each other, oldest first (other file systems return them in any order).
				Array.Sort(dirs, delegate (DirectoryInfo d1, DirectoryInfo d2) { return String.CompareOrdinal(d1.Name, d2.Name); });

				foreach (DirectoryInfo file_dir in dirs)
				{
					i++;
					// Any sibling named device name + "_" + digits + ".bak" counts as a backup.
					if (IsBackupDirName(file_dir.Name, di.Name))
					{
						// file is in data directory
						num_backup_dirs++;
						if (backup_start == -1)
						{
							// i was incremented before the test, so i - 1 is the array index of
							// this entry.
							backup_start = i - 1;
						}

						try
						{
							// directory name is device name + "_" + "0
							string file_num = file_dir.Name.Substring(di.Name.Length + 1);
							// strip ".bak" at the end of the name
							if (file_num.Length > 4)
							{
								// A number above UInt32.MaxValue makes Parse throw; that is logged
								// only in debug mode, and max_file_nr keeps the value parsed from
								// the previous backup.
								file_num = file_num.Remove(file_num.Length - 4);
								// Each parse overwrites the previous one; in name order the last
								// match has the largest number.
								max_file_nr = UInt32.Parse(file_num);
							}
						}
						catch (Exception exc)
						{
							if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
							{
								ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
							}
						}
					}
				}

				// Pruning starts when the count reaches the limit, not only when it exceeds it.
				// With a limit above zero this branch means at least one backup was found, so
				// backup_start is a valid index.
				if (num_backup_dirs >= this.m_max_device_backup_dirs)
				{
					// we have too many directories stored
					// remove enough old ones to be able
					// to store new values again
					// remove one more if not all are removed
					int num_to_remove = num_backup_dirs + 1 - this.m_max_device_backup_dirs;

					if (this.m_max_device_backup_dirs == 0)
					{
						// With no backups kept, deletion starts at the first directory, and the
						// test below also accepts the device folder itself.
						backup_start = 0;
					}

					// Example: limit 3 and 4 backups give num_to_remove = 4 + 1 - 3 = 2, so two
					// entries from backup_start are deleted, leaving 2, and the rename that
					// follows makes 3 again. The range assumes the backups sit next to each other
					// in name order; an entry in it that is not a backup is logged and kept, and
					// the range is not extended.
					for (int j = backup_start; j < backup_start + num_to_remove; j++)
					{
						// we are deleting a replaced device
						// the name of the old directory has to be changed
						try
						{
							string old_dir_name = dirs[j].FullName;

							// With a limit of 0 the device folder itself can be deleted here,
							// which is why InternalRemoveDataDir then counts a missing folder as
							// success. Any exception for one entry is caught so the loop moves on
							// to the next.
							if (IsBackupDirName(dirs[j].Name, di.Name) ||
								dirs[j].Name == di.Name && this.m_max_device_backup_dirs == 0)
							{
								Directory.Delete(old_dir_name, true);

								if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
								{
									ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): deleted directory {0}", old_dir_name);
								}
							}
							else
							{
								if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
								{
									ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): directory name {0} does not match ", old_dir_name);
								}
							}
						}
						catch (Exception exc)
						{
							if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
							{
								ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Retries InternalRemoveDataDir up to 10 times, sleeping one second after each failure, so
		/// a folder that stays busy blocks the caller for about 10 seconds before an
		/// ErrorMovingDirectory event is recorded for the device and false is returned. Each retry
		/// runs the backup pruning in CheckNumDirs again.
		/// </summary>
		private bool RemoveDataDir(ISG3GuiClient client, IDevice device, string device_dir_name)
		{
			int try_num = 0;

			do
			{
				if (this.InternalRemoveDataDir(device_dir_name))
				{
					return true;
				}

				try_num++;

				// wait on second between tries !
				Thread.Sleep(1000);
			} while (try_num < 10);

			this.ProtocolManager.AddEvent(
				client,
				true,
				ElementTypeEnum.Device,
				device.SG3DeviceId,
				EventTypeEnum.FileError,
				SG3ErrorCodeEnum.ErrorMovingDirectory,
				device_dir_name,
				"",
				true,
				true);

			return false;
		}

		/// <summary>
		/// Retires a device folder: with a backup limit of 0 it deletes the folder, otherwise it
		/// renames it to the next free numbered backup name.
		/// </summary>
		private bool InternalRemoveDataDir(string device_dir_name)
		{
			string old_dir_name = device_dir_name;
			uint max_backup_nr = 0;

			// One trailing backslash is removed so the backup name is built from the bare folder
			// path, e.g. "data\Dev\" becomes "data\Dev".
			if (old_dir_name.EndsWith("\\"))
			{
				old_dir_name = old_dir_name.Remove(old_dir_name.Length - 1, 1);
			}

			this.CheckNumDirs(device_dir_name, out max_backup_nr);

			if (this.m_max_device_backup_dirs == 0)
			{
				// just delete the directory
				bool ret = false;
				try
				{
					// A missing folder counts as deleted, since CheckNumDirs may already have
					// removed it under the same limit of 0.
					if (Directory.Exists(device_dir_name))
					{
						Directory.Delete(device_dir_name, true);
						ret = true;
					}
					else
					{
						ret = true;
					}
				}
				catch (Exception exc)
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
					ret = false;
				}

				return ret;
			}

			// rename instead
			string new_name = null;
			uint file_num = max_backup_nr + 1;

			do
			{
				// The number is zero-padded to ten digits, enough for any UInt32, so ordinal name
				// order matches numeric order as CheckNumDirs expects. With max_backup_nr 3,
				// "data\Dev" becomes "data\Dev_0000000004.bak"; while that name exists, the loop
				// tries 5, 6 and so on.
				new_name = String.Format("{0}_{1:d10}.bak", old_dir_name, file_num);
				file_num++;
			} while (Directory.Exists(new_name));
			old_dir_name = new_name + "\\";

			bool ok = false;

			try
			{
				// Move throws when, for example, the source folder is missing or in use; the
				// exception is logged and false lets RemoveDataDir retry.
				Directory.Move(device_dir_name, old_dir_name);
				ok = true;
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
				ok = false;
			}

			return ok;
		}

		/// <summary>
		/// Builds the path of a device file inside the DeviceFiles subfolder of the device data
		/// directory, creating that folder on demand. A failure to create it is logged and recorded
		/// as an ErrorCreatingDirectory event but does not stop the method. Returns null when the
		/// device has no data directory or the file name resolves outside DeviceFiles.
		/// </summary>
		public string GetDeviceFileLocalName(ISG3GuiClient client, IDevice device, IDeviceFile device_file)
		{
			string data_dir = this.GetDeviceDataDirectory(client, device, false);

			if (String.IsNullOrEmpty(data_dir))
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): data_dir is null or empty !?");
				return null;
			}

			if (!data_dir.EndsWith("\\"))
			{
				data_dir += "\\";
			}
			data_dir += @"DeviceFiles\";

			if (!Directory.Exists(data_dir))
			{
				try
				{
					Directory.CreateDirectory(data_dir);
				}
				catch (Exception exc)
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0} creating directory {1}", exc.ToString(), data_dir);
					this.ProtocolManager.AddEvent(
						client,
						true,
						ElementTypeEnum.System,
						Guid.Empty,
						EventTypeEnum.FileError,
						SG3ErrorCodeEnum.ErrorCreatingDirectory,
						data_dir,
						exc.Message,
						true,
						true);
				}
			}

			string local_name = data_dir + device_file.FileName;

			try
			{
				string full_dir = Path.GetFullPath(data_dir);
				string full_name = Path.GetFullPath(local_name);

				// GetFullPath resolves ".." segments; because full_dir ends with a backslash, a
				// name like "..\DeviceFiles2\x" fails the prefix test. The case-insensitive
				// compare follows Windows path rules, and a name GetFullPath rejects also gives
				// null.
				if (!full_name.StartsWith(full_dir, StringComparison.OrdinalIgnoreCase))
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): file name {0} is outside of directory {1}", device_file.FileName, data_dir);
					return null;
				}
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0} checking file name {1}", exc.ToString(), device_file.FileName);
				return null;
			}

			return local_name;
		}

		/// <summary>
		/// Writes the whole FileData blob to the local path, replacing any existing file, then
		/// optionally raises a NewDataForDevice event and updates the device's last file time. If
		/// opening fails, including for a null path from GetDeviceFileLocalName, it returns false
		/// at once with no event and no time update.
		/// </summary>
		public bool SaveDeviceFile(ISG3GuiClient client, IDevice device, IDeviceFile file, List<UInt16> channel_list, uint first_measure_time, uint last_measure_time, bool raise_event)
		{
			FileStream file_stream = null;
			string file_name = this.GetDeviceFileLocalName(client, device, file);
			bool ok = true;

			try
			{
				// FileShare.Read lets other readers open the file while it is being written.
				file_stream = File.Open(file_name, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read);
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error opening file {0} - {1}", file_name, exc.ToString());
				return false;
			}

			try
			{
				// write whole blob to file
				file_stream.Write(file.FileData, 0, file.FileData.Length);
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error writing file {0} - {1}", file_name, exc.ToString());
				ok = false;
			}

			try
			{
				file_stream.Close();
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error closing file {0} - {1}", file_name, exc.ToString());
				ok = false;
			}

			// Once the file was opened, the event and the last-file-time update run even if the
			// write or close failed; a SmartGraphException thrown by the update propagates out of
			// this method.
			if (raise_event)
			{
				InvokeDeviceDataChangeEvent(
					client,
					device.SG3DeviceId,
					DeviceEventTypeEnum.EventTypeNewDataForDevice,
					channel_list,
					first_measure_time,
					last_measure_time,
					file.FileName);
			}

			// update device last file time
			this.UpdateDeviceLastFileTime(client, device, file);

			return ok;
		}

		/// <summary>
		/// Deletes only the DeviceFiles subfolder and everything under it, leaving the rest of the
		/// device data directory; a missing subfolder counts as success, while a missing data
		/// directory or a delete error returns false.
		/// </summary>
		public bool DeleteDeviceFiles(ISG3GuiClient client, IDevice device)
		{
			string data_dir = this.GetDeviceDataDirectory(client, device, false);

			if (String.IsNullOrEmpty(data_dir))
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): data_dir is null or empty !?");
				return false;
			}

			if (!data_dir.EndsWith("\\"))
			{
				data_dir += "\\";
			}
			data_dir += @"DeviceFiles\";

			if (!Directory.Exists(data_dir))
			{
				return true;
			}

			try
			{
				Directory.Delete(data_dir, true);
				return true;
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error deleting directory {0} - {1}", data_dir, exc.ToString());
				return false;
			}
		}

		/// <summary>
		/// Null device, a device-specific id of 0, an empty sensor list or a missing data directory
		/// are logged and ignored; only an empty m_data_root throws, as a SmartGraphException.
		/// </summary>
		public void UpdateDeviceLastFileTime(ISG3GuiClient client, IDevice device, IDeviceFile device_file)
		{
			if (device == null)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): device is null !?");
				return;
			}

			if (device.ConfigData.DeviceSpecificId == 0)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): device specific id is 0 !?");
				return;
			}

			if (device.SensorList.Count == 0)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): device without sensor channels !?");
				return;
			}

			if (String.IsNullOrEmpty(this.m_data_root))
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): store not initialized !");
				throw new SmartGraphException(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "():  store not initialized !");
			}

			// Passes true here, while the file path and delete methods pass false.
			string file_dir = this.GetDeviceDataDirectory(client, device, true);

			if (String.IsNullOrEmpty(file_dir))
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error getting directory for device !");
				return;
			}

			// only newer file times are stored
			if (device_file.FileTime > device.ConfigData.LastDeviceFileTime)
			{
				// Runs only for strictly newer times, so an equal or older FileTime leaves the
				// stored value and files saved out of order cannot move it back.
				device.UpdateDeviceLastFileTime(file_dir, device_file);
			}
		}

		#endregion
	}
}
