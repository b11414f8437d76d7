/*
 * Holds one ValueTypeEnum saying which kind of reading a value is, and turns it into a label
 * through TransLator.TransLate. Description and ToString both pass the stored field to the same
 * static GetDescription, so they give the same text.
 */
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// Object that defines the way that information has been taken from the device. Min, Max value or actual.
    /// </summary>
    [System.Serializable]
    public class ValueTypeInfo :Lorlelio.SmartGraph3.BusinessLayer.Device.Model.IValueTypeInfo
    {
        public ValueTypeInfo() { }

        /// <summary>
        /// This is the only state. It starts at the enum's zero value and is what serialization
        /// stores.
        /// </summary>
        private ValueTypeEnum
            m_type_enum;

        public ValueTypeEnum ValTypeEnum
        {
            get { return m_type_enum; }
            set { m_type_enum = value; }
        }

        private static string GetDescription(ValueTypeEnum val_type)
        {
            switch (val_type)
            {
                case ValueTypeEnum.Min: return TransLator.TransLate("VALUE_TYPE_MIN", "<min>");
                case ValueTypeEnum.Max: return TransLator.TransLate("VALUE_TYPE_MAX", "<max>");
                case ValueTypeEnum.Avg: return TransLator.TransLate("VALUE_TYPE_AVG", "<avg>");
                case ValueTypeEnum.Sum: return TransLator.TransLate("VALUE_TYPE_SUM", "<sum>");
                case ValueTypeEnum.Mod: return TransLator.TransLate("VALUE_TYPE_MOD", "<mod>");
                case ValueTypeEnum.Vct: return TransLator.TransLate("VALUE_TYPE_VCT", "<vct>");
                case ValueTypeEnum.Act: return TransLator.TransLate("VALUE_TYPE_ACT", "<act>");
                default:
                    // An unlisted value gets the invalid label, a space, and the enum value
                    // itself, which prints as its member name or, if it has none, as its number.
                    // For example, a cast 99 with no member gives "<invalid> 99" when the
                    // translator returns the literal.
                    return TransLator.TransLate("VALUE_TYPE_INVALID", "<invalid>") + " " + val_type;
            }
        }

        public string Description
        {
            get
            {
                return GetDescription(m_type_enum);
            }
        }

        /// <summary>
        /// This returns the same text as Description, so formatting this object shows the label
        /// rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return GetDescription(this.m_type_enum);
        }
    } // eo class
} // eo namespace
