/*
 * Keeps one SensorType per SensorTypeEnum value, seeded with palette colours, and stores the list
 * as an XML List<SensorType>. ReadFromConfigFile deserializes the file and hands it to LoadList,
 * which merges by type instead of replacing. Types missing from the file therefore keep their
 * palette colour, and types not yet known are appended. Lookups are linear searches by enum value,
 * and GetDefaultColor falls back to black when nothing matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Serialization;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// Every sensor type with its default curve colour. A new list gives each type a colour from a
    /// fixed palette; the colour file (XML) overrides them type by type.
    /// </summary>
    public class SensorTypeList : ISensorTypeList
    {
        /// <summary>
        /// Twelve colours, picked by enum value modulo 12. For example, value 13 gives 13 % 12 = 1,
        /// which is Blue, so types twelve apart share a colour.
        /// </summary>
        private static readonly Color[] m_palette =
        {
            Colors.Red, Colors.Blue, Colors.Green, Colors.DarkOrange, Colors.Purple, Colors.Brown,
            Colors.Teal, Colors.Magenta, Colors.Olive, Colors.Navy, Colors.Crimson, Colors.DarkCyan
        };

        /// <summary>
        /// Entries come first in Enum.GetValues order, then any types added by LoadList in file
        /// order.
        /// </summary>
        private readonly List<SensorType> m_list = new List<SensorType>();

        public SensorTypeList()
        {
            foreach (SensorTypeEnum sensor_type in Enum.GetValues(typeof(SensorTypeEnum)))
            {
                m_list.Add(new SensorType(sensor_type, m_palette[(int)sensor_type % m_palette.Length]));
            }
        }

        /// <summary>
        /// Takes over the colour of each listed type; a type not yet in the list is added.
        /// </summary>
        public void LoadList(IList<SensorType> type_list)
        {
            if (type_list == null)
                return;
            // If the file lists a type twice, the later entry wins, because each entry overwrites
            // the same known entry.
            foreach (SensorType loaded in type_list)
            {
                if (loaded == null)
                    continue;
                SensorType known = m_list.Find(t => t.STypeEnum == loaded.STypeEnum);
                if (known != null)
                    known.DefaultColor = loaded.DefaultColor;
                else
                    m_list.Add(new SensorType(loaded.STypeEnum, loaded.DefaultColor));
            }
        }

        /// <summary>
        /// Gives the first entry with that type, or null if there is none.
        /// </summary>
        public ISensorType GetSensorTypeByEnum(SensorTypeEnum seach_type)
        {
            return m_list.Find(t => t.STypeEnum == seach_type);
        }

        /// <summary>
        /// Black for a type not in the list.
        /// </summary>
        public Color GetDefaultColor(SensorTypeEnum search_type)
        {
            ISensorType sensor_type = GetSensorTypeByEnum(search_type);
            return sensor_type == null ? Colors.Black : sensor_type.DefaultColor;
        }

        public bool WriteToConfigFile(string filename)
        {
            try
            {
                // The type must match the one read in ReadFromConfigFile. Only read/write public
                // properties are written, so the get-only Description and the XmlIgnore brush are
                // left out.
                XmlSerializer serializer = new XmlSerializer(typeof(List<SensorType>));
                // An existing file is overwritten.
                using (StreamWriter writer = new StreamWriter(filename))
                {
                    serializer.Serialize(writer, m_list);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false instead of being thrown to the caller.
                ErrorLog.WriteLog("{0}.{1}(): exception writing {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, filename, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// A missing or unreadable file leaves the colours as they are and gives false.
        /// </summary>
        public bool ReadFromConfigFile(string filename)
        {
            try
            {
                // A missing file gives false without a log entry.
                if (!File.Exists(filename))
                    return false;
                XmlSerializer serializer = new XmlSerializer(typeof(List<SensorType>));
                using (StreamReader reader = new StreamReader(filename))
                {
                    // If deserializing throws, LoadList never runs, so no colour is changed.
                    LoadList((List<SensorType>)serializer.Deserialize(reader));
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception reading {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, filename, ex.ToString());
                return false;
            }
        }

        public IEnumerator<ISensorType> GetEnumerator()
        {
            // Changing the list through LoadList while this enumeration runs makes List throw
            // InvalidOperationException.
            foreach (SensorType sensor_type in m_list)
            {
                yield return sensor_type;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
