/*
 * Answers questions about L2P sensor channels from a static table keyed by channel number, and
 * turns unit text into UnitTypeEnum values. The four channel lookups share one pattern: check that
 * m_dict holds the channel, fetch its entry, guard against a null entry, and catch any exception,
 * answering with false or 0 rather than throwing. SetSensorTypeAndUnit hands back two values
 * through ref parameters and reports success through its bool result. UnitString2UnitType does not
 * use the table: it upper-cases the text and matches it against fixed labels, logging and
 * returning Unknown when none fits.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
    internal static partial class L2PChannelMetaData
    {
        /// <summary>
        /// Shared by every lookup below, keyed by channel number; a key may be present yet hold a
        /// null entry, which each lookup checks for separately.
        /// </summary>
        private static readonly Dictionary<UInt16, ISensorChannelMetaDataEntry> m_dict = new Dictionary<UInt16, ISensorChannelMetaDataEntry>();

        /// <summary>
        /// Returns true only when the channel has a non-null entry; the caller must test the result
        /// before trusting the two ref values.
        /// </summary>
        public static bool SetSensorTypeAndUnit(UInt16 channel, ref SensorTypeEnum sensor_type_enum, ref UnitTypeEnum unit_type_enum)
        {
            try
            {
                // A missing channel is logged here, while the three offset lookups below return
                // their default without logging.
                if (!m_dict.ContainsKey(channel))
                {
                    ErrorLog.WriteLog("{0}.{1}: unknown/unsupported L2P sensor channel {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, channel);

                    return false;
                }

                ISensorChannelMetaDataEntry entry = m_dict[channel];

                if (entry != null)
                {
                    // Both ref outputs are written only on this path; on every false return they
                    // keep whatever values the caller passed in.
                    sensor_type_enum = entry.STypeEnum;
                    unit_type_enum = entry.UTypeEnum;

                    return true;
                }

                ErrorLog.WriteLog("{0}.{1}(): entry is null !?", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);

                return false;
            }
            catch (Exception ex)
            {
                // Any exception is logged with its full text and turned into false, so callers
                // never see it thrown from here.
                ErrorLog.WriteLog("{0}.{1}(): exception{2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        public static bool UserOffsetEnabled(UInt16 channel)
        {
            try
            {
                // A missing channel reads as "offset disabled" with no log entry, so a caller
                // cannot tell an unknown channel from one that has the offset turned off.
                if (!m_dict.ContainsKey(channel))
                {
                    return false;
                }

                ISensorChannelMetaDataEntry entry = m_dict[channel];

                if (entry != null)
                {
                    return entry.UserOffsetEnabled;
                }

                ErrorLog.WriteLog("{0}.{1}(): entry is null !?", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
                return false;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception{2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Missing channel, null entry and exception all return 0, the same as a real minimum of 0;
        /// UserOffsetEnabled returns false in the first case, so checking it first tells them
        /// apart.
        /// </summary>
        public static double UserOffsetMin(UInt16 channel)
        {
            try
            {
                if (!m_dict.ContainsKey(channel))
                {
                    return 0;
                }

                ISensorChannelMetaDataEntry entry = m_dict[channel];

                if (entry != null)
                {
                    return entry.UserOffsetMin;
                }

                ErrorLog.WriteLog("{0}.{1}(): entry is null !?", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
                return 0;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception{2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Mirrors UserOffsetMin: 0 can mean a real maximum or a failed lookup, so an unknown
        /// channel yields the range 0 to 0.
        /// </summary>
        public static double UserOffsetMax(UInt16 channel)
        {
            try
            {
                if (!m_dict.ContainsKey(channel))
                {
                    return 0;
                }

                ISensorChannelMetaDataEntry entry = m_dict[channel];

                if (entry != null)
                {
                    return entry.UserOffsetMax;
                }

                ErrorLog.WriteLog("{0}.{1}(): entry is null !?", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
                return 0;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception{2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Unlike the lookups above there is no try block, so a null unit_name makes the
        /// ToUpperInvariant call throw straight to the caller.
        /// </summary>
        public static UnitTypeEnum UnitString2UnitType(string unit_name)
        {
            // Upper-casing makes "mV" and "MV" both give Mv, and "mm" and "MM" both give Mm.
            // Because of this, every label below must be written in upper case, or it can never
            // match. The invariant culture keeps "µ" as it is under every current culture.
            switch (unit_name.ToUpperInvariant())
            {
                case "°C":
                    return UnitTypeEnum.DegC;

                case "°F":
                    return UnitTypeEnum.DegF;

                // Both "K" and "°K" map to DegK, so "k" after upper-casing also gives DegK.
                case "K":
                case "°K":
                    return UnitTypeEnum.DegK;

                case "%RH":
                case "%":
                    return UnitTypeEnum.Percent;

                // The superscript "³" has no upper-case form and stays as it is, so "g/m³" becomes
                // "G/M³" and matches here.
                case "G/M³":
                    return UnitTypeEnum.GM3;

                case "G/KG":
                    return UnitTypeEnum.Gkg;

                // "mbar" upper-cases to "MBAR" and gives Hpa, the same value as "hPa" further
                // down, so the two texts cannot be told apart afterwards.
                case "MBAR":
                    return UnitTypeEnum.Hpa;

                case "PPM":
                    return UnitTypeEnum.Ppm;

                case "M/S":
                    return UnitTypeEnum.MS;

                case "KM/H":
                    return UnitTypeEnum.Kmh;

                case "MPH":
                    return UnitTypeEnum.Mph;

                // Three spellings, for example "kt", "kts" and "Kn", all become Kn.
                case "KT":
                case "KTS":
                case "KN":
                    return UnitTypeEnum.Kn;

                case "µM":
                    return UnitTypeEnum.µM;

                case "MM":
                    return UnitTypeEnum.Mm;

                case "CM":
                    return UnitTypeEnum.Cm;

                case "DM":
                    return UnitTypeEnum.Dm;

                // Single letters match only the whole text, so "m" gives M while "m/s" reaches the
                // separate "M/S" label above.
                case "M":
                    return UnitTypeEnum.M;

                case "KM":
                    return UnitTypeEnum.Km;

                case "IN":
                    return UnitTypeEnum.In;

                case "MIL":
                    return UnitTypeEnum.Mil;

                case "FT":
                    return UnitTypeEnum.Ft;

                case "MI":
                    return UnitTypeEnum.Mi;

                case "MV":
                    return UnitTypeEnum.Mv;

                case "V":
                    return UnitTypeEnum.V;

                case "MA":
                    return UnitTypeEnum.Ma;

                case "A":
                    return UnitTypeEnum.A;

                case "KHZ":
                    return UnitTypeEnum.Khz;

                case "BAR":
                    return UnitTypeEnum.Bar;

                case "PA":
                    return UnitTypeEnum.Pa;

                case "HPA":
                    return UnitTypeEnum.Hpa;

                case "MPA":
                    return UnitTypeEnum.Mpa;

                case "M³":
                    return UnitTypeEnum.M3;

                case "L":
                    return UnitTypeEnum.L;

                case "S":
                    return UnitTypeEnum.S;

                case "µS":
                    return UnitTypeEnum.µS;

                // A bare "°" gives Deg; "°C" and "°F" are whole labels of their own, so they never
                // fall through to this case.
                case "°":
                    return UnitTypeEnum.Deg;

                case "MM/H":
                    return UnitTypeEnum.Mmh;

                case "L/M²":
                    return UnitTypeEnum.Lm2;

                case "IN/H":
                    return UnitTypeEnum.Inh;

                case "MIL/H":
                    return UnitTypeEnum.Milh;

                case "LOGIC":
                    return UnitTypeEnum.Logic;

                // Each cubed unit accepts the "³" sign and a plain "3": "gr/ft3" and "gr/ft³" both
                // give Grft3.
                case "GR/FT³":
                case "GR/FT3":
                    return UnitTypeEnum.Grft3;

                case "PSI":
                    return UnitTypeEnum.Psi;

                case "MMHG":
                case "MM/HG":
                    return UnitTypeEnum.Mmhg;

                case "GR/LB":
                    return UnitTypeEnum.Grlb;

                case "KJ/KG":
                    return UnitTypeEnum.Kjkg;

                case "BTU/LB":
                    return UnitTypeEnum.Btulb;

                case "KG/M³":
                case "KG/M3":
                    return UnitTypeEnum.Kgm3;

                case "LB/FT³":
                case "LB/FT3":
                    return UnitTypeEnum.Lbft3;

                case "FPM":
                    return UnitTypeEnum.Fpm;

                // Volume flow accepts the slash form and a form without it, so "m3s" and "M³/s"
                // both give M3s.
                case "M³/S":
                case "M³S":
                case "M3S":
                    return UnitTypeEnum.M3s;

                case "M³/MIN":
                case "M3/MIN":
                case "M3MIN":
                    return UnitTypeEnum.M3Min;

                case "M³/H":
                case "M3/H":
                case "M3H":
                    return UnitTypeEnum.M3H;

                // Only the slash spelling is listed here; "lmin" has no label and reaches the
                // default case.
                case "L/MIN":
                    return UnitTypeEnum.LMin;

                case "FT³/S":
                case "FT3/S":
                    return UnitTypeEnum.Ft3s;

                case "FT³/MIN":
                case "FT3/MIN":
                    return UnitTypeEnum.Ft3Min;

                case "FT³/H":
                case "FT3/H":
                    return UnitTypeEnum.Ft3h;

                case "IN³/S":
                case "IN3/S":
                    return UnitTypeEnum.In3s;

                case "IN³/MIN":
                case "IN3/MIN":
                    return UnitTypeEnum.In3Min;

                case "IN³/H":
                case "IN3/H":
                    return UnitTypeEnum.In3h;

                // The log shows unit_name as the caller passed it, not upper-cased, and Unknown is
                // returned instead of throwing.
                default:
                    ErrorLog.WriteLog("{0}.{1}(): unknown/unsupported unit string {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, unit_name);
                    
                    return UnitTypeEnum.Unknown;
            }
        }
    }
}
