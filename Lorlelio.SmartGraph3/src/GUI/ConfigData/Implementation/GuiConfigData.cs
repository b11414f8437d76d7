/*
 * Holds the complete view layout: device data displays and user data displays, each keyed by
 * display id, plus the ids of the selected display, page and diagram. It saves and loads the
 * layout as one XML file. The lookups walk down from the displays: a diagram id is resolved to its
 * page by scanning every page, the page to its display, and from there to the diagram and its
 * curves. Device displays are always searched before user displays. File errors are not thrown;
 * they go to the error log and to the protocol as a ConfigFileError event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
	/// <summary>
	/// The whole saved layout: the device and user data displays with their pages, diagrams and
	/// curves, and what was selected. GuiConfigDataProxy reads and writes it as ViewConfiguration.xml.
	/// </summary>
	public class GuiConfigData : IGuiConfigData
	{
		private const string XML_TAG_ROOT = "ViewConfiguration";
		/// <summary>
		/// These are the same element names as in DataDisplayConfigData;
		/// ReadDataDisplayXmlConfigFile picks the subclass to create by them.
		/// </summary>
		private const string XML_TAG_DEVICE_DATA_DISPLAY = "DeviceDataDisplay";
		private const string XML_TAG_USER_DATA_DISPLAY = "UserDataDisplay";

		private readonly IProtocolManager m_protocol_manager;
		private readonly IAppSettings m_app_settings;

		public GuiConfigData(IProtocolManager protocol_manager, IAppSettings app_settings)
		{
			m_protocol_manager = protocol_manager;
			m_app_settings = app_settings;
			DeviceDataDisplayConfigList = new Dictionary<Guid, DeviceDataDisplayConfigData>();
			UserDataDisplayConfigList = new Dictionary<Guid, UserDataDisplayConfigData>();
		}

		public Guid SelectedDataDisplayId { get; set; }
		public Guid SelectedPageId { get; set; }
		public Guid SelectedDiagramId { get; set; }
		public Dictionary<Guid, DeviceDataDisplayConfigData> DeviceDataDisplayConfigList { get; private set; }
		public Dictionary<Guid, UserDataDisplayConfigData> UserDataDisplayConfigList { get; private set; }

		private IDiagramSettings DiagramSettings { get { return m_app_settings.DiagramSettings; } }

		private IEnumerable<DataDisplayConfigData> AllDataDisplays
		{
			// Cast gives the device displays the base element type so that Concat can append the
			// user displays; device displays come first.
			get { return DeviceDataDisplayConfigList.Values.Cast<DataDisplayConfigData>().Concat(UserDataDisplayConfigList.Values); }
		}

		public void SortDeviceDataDisplays()
		{
			List<DeviceDataDisplayConfigData> sorted = DeviceDataDisplayConfigList.Values.ToList();
			sorted.Sort(DeviceDataDisplayConfigData.CompareBySG3Nr);
			// The displays are taken out, sorted with CompareBySG3Nr and put back in that order
			// under the same ids.
			DeviceDataDisplayConfigList.Clear();
			foreach (DeviceDataDisplayConfigData data_display in sorted)
				DeviceDataDisplayConfigList.Add(data_display.DataDisplayId, data_display);
		}

		public IPageConfigData GetPageConfig(Guid page_id)
		{
			DataDisplayConfigData data_display = GetPageDataDisplayConfig(page_id);
			// The indexer cannot miss, since GetPageDataDisplayConfig only returns a display whose
			// pages contain page_id.
			return data_display != null ? data_display.PageConfigDataList[page_id] : null;
		}

		public Guid GetDiagramPageId(Guid diagram_id)
		{
			foreach (DataDisplayConfigData data_display in AllDataDisplays)
				foreach (IPageConfigData page in data_display.PageConfigDataList.Values)
					if (page.DiagramConfigDataList.ContainsKey(diagram_id))
						return page.PageId;
			// Returns Guid.Empty when no page of any display holds the diagram.
			return Guid.Empty;
		}

		public Guid GetPageDataDisplayId(Guid page_id)
		{
			DataDisplayConfigData data_display = GetPageDataDisplayConfig(page_id);
			return data_display != null ? data_display.DataDisplayId : Guid.Empty;
		}

		public DataDisplayConfigData GetPageDataDisplayConfig(Guid page_id)
		{
			return AllDataDisplays.FirstOrDefault(data_display => data_display.PageConfigDataList.ContainsKey(page_id));
		}

		public Guid GetDiagramDataDisplayId(Guid diagram_id)
		{
			DataDisplayConfigData data_display = GetDiagramDataDisplay(diagram_id);
			return data_display != null ? data_display.DataDisplayId : Guid.Empty;
		}

		public DataDisplayConfigData GetDiagramDataDisplay(Guid diagram_id)
		{
			// Resolves the diagram to its page, then the page to its display; each step scans all
			// displays.
			return GetPageDataDisplayConfig(GetDiagramPageId(diagram_id));
		}

		public DiagramConfigData GetDiagramConfig(Guid diagram_id)
		{
			IPageConfigData page = GetPageConfig(GetDiagramPageId(diagram_id));
			return page != null ? page.DiagramConfigDataList[diagram_id] : null;
		}

		public CurveConfigData GetCurveConfigData(Guid diagram_id, Guid sensor_id)
		{
			DiagramConfigData diagram = GetDiagramConfig(diagram_id);
			CurveConfigData curve = null;
			if (diagram != null)
				diagram.CurveConfigDataList.TryGetValue(sensor_id, out curve);
			return curve;
		}

		public bool DeleteCurveFromConfig(Guid diagram_id, Guid sensor_id)
		{
			DiagramConfigData diagram = GetDiagramConfig(diagram_id);
			// False when the diagram is unknown or has no curve for the sensor.
			return diagram != null && diagram.CurveConfigDataList.Remove(sensor_id);
		}

		public DataDisplayConfigData GetDataDisplayConfig(Guid data_display_id)
		{
			// The device list is asked first; the user list is asked only when the id is not a
			// device display.
			return (DataDisplayConfigData)GetDeviceDataDisplayConfig(data_display_id) ?? GetUserDataDisplayConfig(data_display_id);
		}

		public DeviceDataDisplayConfigData GetDeviceDataDisplayConfig(Guid data_display_id)
		{
			DeviceDataDisplayConfigData data_display;
			DeviceDataDisplayConfigList.TryGetValue(data_display_id, out data_display);
			return data_display;
		}

		public UserDataDisplayConfigData GetUserDataDisplayConfig(Guid data_display_id)
		{
			UserDataDisplayConfigData data_display;
			UserDataDisplayConfigList.TryGetValue(data_display_id, out data_display);
			return data_display;
		}

		public void DeleteDeviceFromConfig(Guid device_id)
		{
			// ToList collects the matches before any of them is removed, so no removal runs while
			// the dictionary is being enumerated; every display of the device is removed, not only
			// the first.
			foreach (DeviceDataDisplayConfigData data_display in DeviceDataDisplayConfigList.Values.Where(d => d.DeviceId.Equals(device_id)).ToList())
				DeviceDataDisplayConfigList.Remove(data_display.DataDisplayId);
		}

		public void DeletePageFromConfig(Guid page_id)
		{
			DataDisplayConfigData data_display = GetPageDataDisplayConfig(page_id);
			if (data_display != null)
				data_display.PageConfigDataList.Remove(page_id);
		}

		public void DeleteDiagramFromConfig(Guid diagram_id)
		{
			IPageConfigData page = GetPageConfig(GetDiagramPageId(diagram_id));
			if (page != null)
				page.DiagramConfigDataList.Remove(diagram_id);
		}

		public void DeleteDataDisplayFromConfig(Guid data_display_id)
		{
			// Remove returns false when the id is not in the device list; only then is the user
			// list tried.
			if (!DeviceDataDisplayConfigList.Remove(data_display_id))
				UserDataDisplayConfigList.Remove(data_display_id);
		}

		public void AddCurveConfig(Guid diagram_id, CurveConfigData curve_config_data)
		{
			DiagramConfigData diagram = GetDiagramConfig(diagram_id);
			if (diagram != null)
				diagram.CurveConfigDataList[curve_config_data.SensorId] = curve_config_data;
		}

		public void WriteDataDisplayXmlConfigFile(string filename)
		{
			try
			{
				string directory = Path.GetDirectoryName(filename);
				// A bare file name has no directory part, so no directory is created and the file
				// is written relative to the working directory.
				if (!String.IsNullOrEmpty(directory))
					Directory.CreateDirectory(directory);
				using (XmlTextWriter writer = new XmlTextWriter(filename, Encoding.UTF8))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement(XML_TAG_ROOT);
					writer.WriteString("\n");
					ConfigXml.Write(writer, "SelectedDataDisplayId", SelectedDataDisplayId);
					ConfigXml.Write(writer, "SelectedPageId", SelectedPageId);
					ConfigXml.Write(writer, "SelectedDiagramId", SelectedDiagramId);
					// Device displays are written first, then user displays; each display writes
					// its own enclosing element.
					foreach (DataDisplayConfigData data_display in AllDataDisplays)
						data_display.WriteToXML(writer);
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			}
			catch (Exception ex)
			{
				ReportError(ex, SG3ErrorCodeEnum.ErrorWritingFile, filename);
			}
		}

		/// <summary>
		/// Replaces the displays by those of the file; a missing file leaves the layout empty.
		/// </summary>
		public void ReadDataDisplayXmlConfigFile(string filename)
		{
			// The lists are emptied before anything is read, so a missing file leaves no displays,
			// and a read that fails midway keeps the displays read up to the failure. The selected
			// ids are set only when the file exists.
			DeviceDataDisplayConfigList.Clear();
			UserDataDisplayConfigList.Clear();
			if (!File.Exists(filename))
				return;
			try
			{
				// The reader drops comments, so a comment never stands between two expected
				// elements.
				using (XmlReader reader = XmlReader.Create(filename, new XmlReaderSettings { IgnoreComments = true }))
				{
					reader.MoveToContent();
					reader.ReadStartElement(XML_TAG_ROOT);
					SelectedDataDisplayId = ConfigXml.Read(reader, "SelectedDataDisplayId", Guid.Empty);
					SelectedPageId = ConfigXml.Read(reader, "SelectedPageId", Guid.Empty);
					SelectedDiagramId = ConfigXml.Read(reader, "SelectedDiagramId", Guid.Empty);
					while (true)
					{
						// Displays of both kinds may come in any mix; the loop ends at the first
						// node that starts neither kind, such as the root's end tag.
						if (ConfigXml.IsAt(reader, XML_TAG_DEVICE_DATA_DISPLAY))
						{
							DeviceDataDisplayConfigData data_display = new DeviceDataDisplayConfigData(m_protocol_manager, DiagramSettings, m_app_settings);
							// A display read twice under the same id replaces the earlier one.
							if (data_display.ReadFromXML(reader))
								DeviceDataDisplayConfigList[data_display.DataDisplayId] = data_display;
						}
						else if (ConfigXml.IsAt(reader, XML_TAG_USER_DATA_DISPLAY))
						{
							UserDataDisplayConfigData data_display = new UserDataDisplayConfigData(m_protocol_manager, DiagramSettings, m_app_settings);
							if (data_display.ReadFromXML(reader))
								UserDataDisplayConfigList[data_display.DataDisplayId] = data_display;
						}
						else
						{
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ReportError(ex, SG3ErrorCodeEnum.ErrorReadingFile, filename);
			}
		}

		private void ReportError(Exception ex, SG3ErrorCodeEnum error_code, string filename)
		{
			// StackFrame(1) names the method that called ReportError, so the log shows whether
			// writing or reading failed.
			ErrorLog.WriteLog("{0}.{1}(): exception {2} - file {3}", MethodBase.GetCurrentMethod().DeclaringType, new System.Diagnostics.StackFrame(1).GetMethod().Name, ex.ToString(), filename);
			// The error also goes to the protocol as a ConfigFileError event for the client,
			// carrying the error code, the file name and the exception text.
			m_protocol_manager.AddEvent(m_app_settings.Client, true, ElementTypeEnum.UserView, Guid.Empty, EventTypeEnum.ConfigFileError,
				error_code, filename, ex.Message, true, true);
		}
	}
}
