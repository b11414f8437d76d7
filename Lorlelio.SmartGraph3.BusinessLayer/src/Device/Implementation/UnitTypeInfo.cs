/*
 * Wraps one UnitTypeEnum value and turns it into display text through TransLator.TransLate.
 * UnitString gives the short symbol and UnitName gives the long name. Each comes from a switch
 * that pairs every case with a translation key and a literal English text. The only state is the
 * m_u field behind UTypeEnum. Both texts are computed on every call from whatever value that field
 * holds at the time, so nothing has to be refreshed after setting it. Values the switches do not
 * list fall to a default that yields the same text as UnitTypeEnum.Unknown, and ToString joins the
 * enum name, the symbol and the long name.
 */
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// Объект описывает тип единиц измерения.
    /// </summary>
    [System.Serializable]
    public class UnitTypeInfo :
        Lorlelio.SmartGraph3.BusinessLayer.Device.Model.IUnitTypeInfo
    {
        /// <summary>
        /// This is the object's only state. As an instance field of a [Serializable] class it is
        /// what serialization stores, so renaming it alters the serialized form. Until UTypeEnum is
        /// set it holds the enum's zero value.
        /// </summary>
        private UnitTypeEnum
            m_u;

        /// <summary>
        /// Тип единиц измерения
        /// </summary>
        public UnitTypeEnum UTypeEnum
        {
            get { return m_u; }
            // No check is made on the value: any integer cast to UnitTypeEnum is stored, and both
            // switches below map members they do not list to the unknown texts.
            set { m_u = value; }
        }

        /// <summary>
        /// The method is static, so its result depends only on its argument. Being private in a
        /// non-partial class, its only caller is UnitString, which passes m_u.
        /// </summary>
        private static string GetUnitString(UnitTypeEnum unit_type)
        {
            // Each case returns TransLator.TransLate(key, text) for its unit, where the key is the
            // lookup name and the literal is the English symbol; for example DegC passes key
            // UNIT_DEG_C with text °C.
            switch (unit_type)
            {
                // Unknown and None both pass an empty literal, so with that text the symbol is
                // blank rather than a placeholder. UnitName uses <unknown> and <N/A> for the same
                // two members.
                case UnitTypeEnum.Unknown:
                    return TransLator.TransLate("UNIT_UNKNOWN", "");
                case UnitTypeEnum.None:
                    return TransLator.TransLate("UNIT_NONE", "");
                // DegC, DegF and DegK are separate members, each with its own symbol. This class
                // only names units and never converts a value between them.
                case UnitTypeEnum.DegC:
                    return TransLator.TransLate("UNIT_DEG_C", "°C");
                case UnitTypeEnum.DegF:
                    return TransLator.TransLate("UNIT_DEG_F", "°F");
                // The key for Percent is UNIT_DEG_PERCENT, not UNIT_PERCENT. Keys do not always
                // follow the enum member name, so look a key up here rather than derive it from
                // the name.
                case UnitTypeEnum.Percent:
                    return TransLator.TransLate("UNIT_DEG_PERCENT", "%");
                case UnitTypeEnum.GM3:
                    return TransLator.TransLate("UNIT_GM3", "g/m³");
                case UnitTypeEnum.MS:
                    return TransLator.TransLate("UNIT_MS", "m/s");
                // Mbar makes exactly the same call as Hpa further down, key UNIT_HPA with text
                // hPa. Both enum values therefore show one symbol, and any change to that key's
                // text affects both.
                case UnitTypeEnum.Mbar:
                    return TransLator.TransLate("UNIT_HPA", "hPa");
                case UnitTypeEnum.Fpm:
                    return TransLator.TransLate("UNIT_FPM", "fpm");
                case UnitTypeEnum.Gkg:
                    return TransLator.TransLate("UNIT_GKG", "g/kg");
                case UnitTypeEnum.Grlb:
                    return TransLator.TransLate("UNIT_GRLB", "gr/lb");
                case UnitTypeEnum.Kmh:
                    return TransLator.TransLate("UNIT_KMH", "km/h");
                case UnitTypeEnum.Ppm:
                    return TransLator.TransLate("UNIT_PPM", "ppm");
                // Digits, Logic and NumParticles have no physical unit symbol; their literals are
                // the words digit, logic and parts.
                case UnitTypeEnum.Digits:
                    return TransLator.TransLate("UNIT_DIGITS", "digit");
                case UnitTypeEnum.DegK:
                    return TransLator.TransLate("UNIT_DEG_K", "K");
                case UnitTypeEnum.Mph:
                    return TransLator.TransLate("UNIT_MPH", "mph");
                case UnitTypeEnum.Kn:
                    return TransLator.TransLate("UNIT_KN", "kn");
                // The enum members µM and µS use a non-ASCII identifier, while their keys spell
                // the prefix as U (UNIT_UM, UNIT_US).
                case UnitTypeEnum.µM:
                    return TransLator.TransLate("UNIT_UM", "µm");
                case UnitTypeEnum.Mm:
                    return TransLator.TransLate("UNIT_MM", "mm");
                case UnitTypeEnum.Cm:
                    return TransLator.TransLate("UNIT_CM", "cm");
                case UnitTypeEnum.Dm:
                    return TransLator.TransLate("UNIT_DM", "dm");
                case UnitTypeEnum.M:
                    return TransLator.TransLate("UNIT_M", "m");
                case UnitTypeEnum.Km:
                    return TransLator.TransLate("UNIT_KM", "km");
                case UnitTypeEnum.In:
                    return TransLator.TransLate("UNIT_IN", "in");
                case UnitTypeEnum.Mil:
                    return TransLator.TransLate("UNIT_MIL", "mil");
                case UnitTypeEnum.Ft:
                    return TransLator.TransLate("UNIT_FT", "ft");
                case UnitTypeEnum.Mi:
                    return TransLator.TransLate("UNIT_MI", "mi");
                case UnitTypeEnum.Mv:
                    return TransLator.TransLate("UNIT_MV", "mV");
                case UnitTypeEnum.V:
                    return TransLator.TransLate("UNIT_V", "V");
                case UnitTypeEnum.Ma:
                    return TransLator.TransLate("UNIT_MA", "mA");
                case UnitTypeEnum.A:
                    return TransLator.TransLate("UNIT_A", "A");
                case UnitTypeEnum.Khz:
                    return TransLator.TransLate("UNIT_KHZ", "kHz");
                case UnitTypeEnum.Bar:
                    return TransLator.TransLate("UNIT_BAR", "bar");
                case UnitTypeEnum.Pa:
                    return TransLator.TransLate("UNIT_PA", "Pa");
                case UnitTypeEnum.Hpa:
                    return TransLator.TransLate("UNIT_HPA", "hPa");
                // Mpa carries the text mPa with a lower-case m, matching the <milli-pascal> long
                // name in UnitName.
                case UnitTypeEnum.Mpa:
                    return TransLator.TransLate("UNIT_MPA", "mPa");
                case UnitTypeEnum.M3:
                    return TransLator.TransLate("UNIT_M3", "m³");
                case UnitTypeEnum.L:
                    return TransLator.TransLate("UNIT_L", "l");
                case UnitTypeEnum.S:
                    return TransLator.TransLate("UNIT_S", "s");
                case UnitTypeEnum.µS:
                    return TransLator.TransLate("UNIT_US", "µs");
                // Deg is the bare degree sign, kept apart from DegC and DegF, which add a letter
                // after it.
                case UnitTypeEnum.Deg:
                    return TransLator.TransLate("UNIT_DEG", "°");
                case UnitTypeEnum.Mmh:
                    return TransLator.TransLate("UNIT_MMH", "mm/h");
                case UnitTypeEnum.Lm2:
                    return TransLator.TransLate("UNIT_LM2", "l/m²");
                case UnitTypeEnum.Inh:
                    return TransLator.TransLate("UNIT_INH", "in/h");
                case UnitTypeEnum.Milh:
                    return TransLator.TransLate("UNIT_MILH", "mil/h");
                case UnitTypeEnum.Logic:
                    return TransLator.TransLate("UNIT_LOGIC", "logic");
                case UnitTypeEnum.NumParticles:
                    return TransLator.TransLate("UNIT_NUM_PARTICLES", "parts");
                case UnitTypeEnum.Hz:
                    return TransLator.TransLate("UNIT_HZ", "Hz");
                case UnitTypeEnum.M3H:
                    return TransLator.TransLate("UNIT_M3H", "m³/h");
                case UnitTypeEnum.KPa:
                    return TransLator.TransLate("UNIT_KPA", "kPa");
                case UnitTypeEnum.G:
                    return TransLator.TransLate("UNIT_G", "g");
                case UnitTypeEnum.Kg:
                    return TransLator.TransLate("UNIT_KG", "Kg");
                case UnitTypeEnum.Grft3:
                    return TransLator.TransLate("UNIT_GRFT3", "gr/ft³");
                case UnitTypeEnum.Psi:
                    return TransLator.TransLate("UNIT_PSI", "psi");
                case UnitTypeEnum.Mmhg:
                    return TransLator.TransLate("UNIT_MMHG", "mmHg");
                case UnitTypeEnum.Kjkg:
                    return TransLator.TransLate("UNIT_KJKG", "kJ/kg");
                case UnitTypeEnum.Btulb:
                    return TransLator.TransLate("UNIT_BTULB", "Btu/lb");
                case UnitTypeEnum.Kgm3:
                    return TransLator.TransLate("UNIT_KGM3", "kg/m³");
                case UnitTypeEnum.Lbft3:
                    return TransLator.TransLate("UNIT_LBFT3", "lb/ft³");
                // The flow-rate members M3s through In3h follow one pattern: a volume unit per
                // second, minute or hour, each with its own key.
                case UnitTypeEnum.M3s:
                    return TransLator.TransLate("UNIT_M3S", "m³/s");
                case UnitTypeEnum.M3Min:
                    return TransLator.TransLate("UNIT_M3MIN", "m³/min");
                case UnitTypeEnum.LMin:
                    return TransLator.TransLate("UNIT_LMIN", "l/min");
                case UnitTypeEnum.Ft3s:
                    return TransLator.TransLate("UNIT_FT3S", "ft³/s");
                case UnitTypeEnum.Ft3Min:
                    return TransLator.TransLate("UNIT_FT3MIN", "ft³/min");
                case UnitTypeEnum.Ft3h:
                    return TransLator.TransLate("UNIT_FT3H", "ft³/h");
                case UnitTypeEnum.In3s:
                    return TransLator.TransLate("UNIT_IN3S", "in³/s");
                case UnitTypeEnum.In3Min:
                    return TransLator.TransLate("UNIT_IN3MIN", "in³/min");
                case UnitTypeEnum.In3h:
                    return TransLator.TransLate("UNIT_IN3H", "in³/h");
                // MPercent and CMPercent give M% and CM%, which UnitName describes as moisture
                // values; they are distinct from plain Percent.
                case UnitTypeEnum.MPercent:
                    return TransLator.TransLate("UNIT_MPERCENT", "M%");
                case UnitTypeEnum.CMPercent:
                    return TransLator.TransLate("UNIT_CMPERCENT", "CM%");
                case UnitTypeEnum.Wm2:
                    return TransLator.TransLate("UNIT_WM2", "W/m²");
                case UnitTypeEnum.Lux:
                    return TransLator.TransLate("UNIT_LUX", "Lux");
                case UnitTypeEnum.AW:
                    return TransLator.TransLate("UNIT_AW", "aw");
                // SaturationPercent writes %S, with the letter after the percent sign.
                case UnitTypeEnum.SaturationPercent:
                    return TransLator.TransLate("UNIT_SATURATION_PERCENT", "%S");
                // This branch is reached by any value not named above, such as an integer cast to
                // UnitTypeEnum with no matching member. It gives the same result as Unknown, so
                // callers cannot tell the two apart from the text.
                default:
                    return TransLator.TransLate("UNIT_UNKNOWN", "");
            }
        }

        /// <summary>
        /// The property is read-only and not cached: each read calls GetUnitString with the current
        /// m_u, so it follows UTypeEnum at once and goes through TransLator every time.
        /// </summary>
        public string UnitString
        {
            get { return GetUnitString(m_u); }
        }

        /// <summary>
        /// This is the long, human-readable counterpart of UnitString for the current m_u. Unlike
        /// UnitString it has no static helper, so it only ever describes the stored value.
        /// </summary>
        public string UnitName()
        {
            // Keys here are UNIT_NAME_ plus the suffix used in GetUnitString; for DegF that is
            // UNIT_DEG_F there and UNIT_NAME_DEG_F here. When a unit is added, both switches need
            // a case, or the new value falls to the unknown default in the one that lacks it.
            switch (m_u)
            {
                // The literals in this switch are wrapped in angle brackets, such as <unknown> and
                // <N/A>, except for the last four cases before default.
                case UnitTypeEnum.Unknown:
                    return TransLator.TransLate("UNIT_NAME_UNKNOWN", "<unknown>");
                case UnitTypeEnum.None:
                    return TransLator.TransLate("UNIT_NAME_NONE", "<N/A>");
                case UnitTypeEnum.DegC:
                    return TransLator.TransLate("UNIT_NAME_DEG_C", "<degree celcius>");
                case UnitTypeEnum.DegF:
                    return TransLator.TransLate("UNIT_NAME_DEG_F", "<degree fahrenheit>");
                case UnitTypeEnum.Percent:
                    return TransLator.TransLate("UNIT_NAME_DEG_PERCENT", "<percent>");
                case UnitTypeEnum.GM3:
                    return TransLator.TransLate("UNIT_NAME_GM3", "<grams per cubic meter>");
                case UnitTypeEnum.MS:
                    return TransLator.TransLate("UNIT_NAME_MS", "<meter per second>");
                // As in GetUnitString, Mbar makes the same call as Hpa, here key UNIT_NAME_HPA
                // with text <hecto-pascal>, so the translator cannot word the two differently.
                case UnitTypeEnum.Mbar:
                    return TransLator.TransLate("UNIT_NAME_HPA", "<hecto-pascal>");
                case UnitTypeEnum.Fpm:
                    return TransLator.TransLate("UNIT_NAME_FPM", "<feet per minute>");
                case UnitTypeEnum.Gkg:
                    return TransLator.TransLate("UNIT_NAME_GKG", "<grams per kilogram>");
                case UnitTypeEnum.Grlb:
                    return TransLator.TransLate("UNIT_NAME_GRLB", "<grains per pound>");
                case UnitTypeEnum.Kmh:
                    return TransLator.TransLate("UNIT_NAME_KMH", "<kilometers per hour>");
                case UnitTypeEnum.Ppm:
                    return TransLator.TransLate("UNIT_NAME_PPM", "<parts per million>");
                case UnitTypeEnum.Digits:
                    return TransLator.TransLate("UNIT_NAME_DIGITS", "<digits>");
                case UnitTypeEnum.DegK:
                    return TransLator.TransLate("UNIT_NAME_DEG_K", "<kelvin>");
                case UnitTypeEnum.Mph:
                    return TransLator.TransLate("UNIT_NAME_MPH", "<miles per hour>");
                case UnitTypeEnum.Kn:
                    return TransLator.TransLate("UNIT_NAME_KN", "<knots>");
                case UnitTypeEnum.µM:
                    return TransLator.TransLate("UNIT_NAME_UM", "<micrometer>");
                case UnitTypeEnum.Mm:
                    return TransLator.TransLate("UNIT_NAME_MM", "<millimeter>");
                case UnitTypeEnum.Cm:
                    return TransLator.TransLate("UNIT_NAME_CM", "<centimeter>");
                case UnitTypeEnum.Dm:
                    return TransLator.TransLate("UNIT_NAME_DM", "<decimeter>");
                case UnitTypeEnum.M:
                    return TransLator.TransLate("UNIT_NAME_M", "<meter>");
                case UnitTypeEnum.Km:
                    return TransLator.TransLate("UNIT_NAME_KM", "<kilometer>");
                case UnitTypeEnum.In:
                    return TransLator.TransLate("UNIT_NAME_IN", "<inch>");
                case UnitTypeEnum.Mil:
                    return TransLator.TransLate("UNIT_NAME_MIL", "<milli-inch>");
                case UnitTypeEnum.Ft:
                    return TransLator.TransLate("UNIT_NAME_FT", "<feet>");
                case UnitTypeEnum.Mi:
                    return TransLator.TransLate("UNIT_NAME_MI", "<miles>");
                case UnitTypeEnum.Mv:
                    return TransLator.TransLate("UNIT_NAME_MV", "<milli-volt>");
                case UnitTypeEnum.V:
                    return TransLator.TransLate("UNIT_NAME_V", "<volt>");
                case UnitTypeEnum.Ma:
                    return TransLator.TransLate("UNIT_NAME_MA", "<milli-ampere>");
                case UnitTypeEnum.A:
                    return TransLator.TransLate("UNIT_NAME_A", "<ampere>");
                case UnitTypeEnum.Khz:
                    return TransLator.TransLate("UNIT_NAME_KHZ", "<kiloherz>");
                case UnitTypeEnum.Bar:
                    return TransLator.TransLate("UNIT_NAME_BAR", "<bar>");
                case UnitTypeEnum.Pa:
                    return TransLator.TransLate("UNIT_NAME_PA", "<pascal>");
                case UnitTypeEnum.Hpa:
                    return TransLator.TransLate("UNIT_NAME_HPA", "<hecto-pascal>");
                case UnitTypeEnum.Mpa:
                    return TransLator.TransLate("UNIT_NAME_MPA", "<milli-pascal>");
                case UnitTypeEnum.M3:
                    return TransLator.TransLate("UNIT_NAME_M3", "<cubic meter>");
                case UnitTypeEnum.L:
                    return TransLator.TransLate("UNIT_NAME_L", "<liter>");
                case UnitTypeEnum.S:
                    return TransLator.TransLate("UNIT_NAME_S", "<second>");
                case UnitTypeEnum.µS:
                    return TransLator.TransLate("UNIT_NAME_US", "<micro second>");
                case UnitTypeEnum.Deg:
                    return TransLator.TransLate("UNIT_NAME_DEG", "<degree>");
                case UnitTypeEnum.Mmh:
                    return TransLator.TransLate("UNIT_NAME_MMH", "<millimeter per hour>");
                case UnitTypeEnum.Lm2:
                    return TransLator.TransLate("UNIT_NAME_LM2", "<liter per square meter>");
                case UnitTypeEnum.Inh:
                    return TransLator.TransLate("UNIT_NAME_INH", "<inch per hour>");
                case UnitTypeEnum.Milh:
                    return TransLator.TransLate("UNIT_NAME_MILH", "<milli-inch per hour>");
                case UnitTypeEnum.Logic:
                    return TransLator.TransLate("UNIT_NAME_LOGIC", "<logic>");
                case UnitTypeEnum.NumParticles:
                    return TransLator.TransLate("UNIT_NAME_NUM_PARTICLES", "<number of particles>");
                // The long name for Hz is just <Hz>, the symbol again, whereas Khz gets a
                // spelled-out name.
                case UnitTypeEnum.Hz:
                    return TransLator.TransLate("UNIT_NAME_HZ", "<Hz>");
                // KPa and M3H appear in the reverse order from GetUnitString. Case order does not
                // change the result, since every case returns at once.
                case UnitTypeEnum.KPa:
                    return TransLator.TransLate("UNIT_NAME_KPA", "<kilo pascal>");
                case UnitTypeEnum.M3H:
                    return TransLator.TransLate("UNIT_NAME_M3H", "<cubic meter per hour>");
                case UnitTypeEnum.G:
                    return TransLator.TransLate("UNIT_NAME_G", "<gramm>");
                case UnitTypeEnum.Kg:
                    return TransLator.TransLate("UNIT_NAME_KG", "<kilogramm>");
                case UnitTypeEnum.Grft3:
                    return TransLator.TransLate("UNIT_NAME_GRFT3", "<grains per cubic foot>");
                case UnitTypeEnum.Psi:
                    return TransLator.TransLate("UNIT_NAME_PSI", "<Pound-force per Square Inch>");
                // Mmhg has the symbol mmHg but the long name <Torr>.
                case UnitTypeEnum.Mmhg:
                    return TransLator.TransLate("UNIT_NAME_MMHG", "<Torr>");
                case UnitTypeEnum.Kjkg:
                    return TransLator.TransLate("UNIT_NAME_KJKG", "<Kilo-Joule per Kilogramm>");
                case UnitTypeEnum.Btulb:
                    return TransLator.TransLate("UNIT_NAME_BTULB", "<British Termal Unit per Pound>");
                case UnitTypeEnum.Kgm3:
                    return TransLator.TransLate("UNIT_NAME_KGM3", "<Kilogramm per Cubic Meter>");
                case UnitTypeEnum.Lbft3:
                    return TransLator.TransLate("UNIT_NAME_LBFT3", "<Pound per Cubic Feet>");
                case UnitTypeEnum.M3s:
                    return TransLator.TransLate("UNIT_NAME_M3S", "<Cubic Meter per Second>");
                case UnitTypeEnum.M3Min:
                    return TransLator.TransLate("UNIT_NAME_M3MIN", "<Cubic Meter per Minute>");
                case UnitTypeEnum.LMin:
                    return TransLator.TransLate("UNIT_NAME_LMIN", "<Liter per Minute>");
                case UnitTypeEnum.Ft3s:
                    return TransLator.TransLate("UNIT_NAME_FT3S", "<Cubic Feet per Second>");
                case UnitTypeEnum.Ft3Min:
                    return TransLator.TransLate("UNIT_NAME_FT3MIN", "<Cubic Feet per Minute>");
                case UnitTypeEnum.Ft3h:
                    return TransLator.TransLate("UNIT_NAME_FT3H", "<Cubic Feet per Hour>");
                case UnitTypeEnum.In3s:
                    return TransLator.TransLate("UNIT_NAME_IN3S", "<Cubic Inch per Second>");
                case UnitTypeEnum.In3Min:
                    return TransLator.TransLate("UNIT_NAME_IN3MIN", "<Cubic Inch per Minute>");
                case UnitTypeEnum.In3h:
                    return TransLator.TransLate("UNIT_NAME_IN3H", "<Cubic Inch per Hour>");
                case UnitTypeEnum.MPercent:
                    return TransLator.TransLate("UNIT_NAME_MPERCENT", "<Moisture M%>");
                case UnitTypeEnum.CMPercent:
                    return TransLator.TransLate("UNIT_NAME_CMPERCENT", "<Moisture CM%>");
                // These four literals have no angle brackets, so their long names show as plain
                // words.
                case UnitTypeEnum.Wm2:
                    return TransLator.TransLate("UNIT_NAME_WM2", "Watts per square meter");
                case UnitTypeEnum.Lux:
                    return TransLator.TransLate("UNIT_NAME_LUX", "Lux");
                case UnitTypeEnum.AW:
                    return TransLator.TransLate("UNIT_NAME_AW", "Water Activity");
                case UnitTypeEnum.SaturationPercent:
                    return TransLator.TransLate("UNIT_NAME_SATURATION_PERCENT", "Saturation Percent");
                // As in the symbol switch, any value not listed lands here and gets the same key
                // and text as Unknown.
                default:
                    return TransLator.TransLate("UNIT_NAME_UNKNOWN", "<unknown>");
            }
        }

        /// <summary>
        /// base.ToString() is object's version, which returns the full type name. The result
        /// therefore starts with that name and then lists the enum and both translated texts.
        /// </summary>
        public override string ToString()
        {
            // For example, if TransLator returns the given literals, DegC reads "…UnitTypeInfo
            // [UTypeEnum: DegC UnitString: °C UnitDescription: <degree celcius>]". UTypeEnum
            // prints as the member name, or as a number for an unnamed value.
            return string.Format("{0} [UTypeEnum: {1} UnitString: {2} UnitDescription: {3}]", base.ToString(), UTypeEnum, UnitString, UnitName());
        }
    } // eo class
} // eo namespace 
