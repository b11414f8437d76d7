/*
 * Wraps an ElementTypeEnum value and turns it into translated text. The constructor stores the
 * value and ElementType returns it. Description and ToString both call GetDescription on each
 * read, so no text is kept in the instance or serialized with it.
 */
using System;

using Lorlelio.Tools.Translator;

using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation
{
  [Serializable]
  public class SG3ElementType : ISG3ElementType
  {
    private ElementTypeEnum m_type;

    public SG3ElementType(ElementTypeEnum type)
    {
      this.m_type = type;
    }

    public ElementTypeEnum ElementType
    {
      get { return m_type; }
    }

    /// <summary>
    /// Public and static, so callers can describe an ElementTypeEnum without building an instance.
    /// A value with no case, such as (ElementTypeEnum)42, falls to the default branch. That branch
    /// appends the enum's ToString, here "42", after the translated unsupported text.
    /// </summary>
    public static string GetDescription(ElementTypeEnum ele_type)
    {
      switch (ele_type)
      {
        case ElementTypeEnum.Unknown: return TransLator.TransLate("ELEMENT_TYPE_UNKNOWN", "<unknown>");
        case ElementTypeEnum.System: return TransLator.TransLate("ELEMENT_TYPE_SYSTEM", "<system>");
        case ElementTypeEnum.Options: return TransLator.TransLate("ELEMENT_TYPE_OPTIONS", "<options>");
        case ElementTypeEnum.UserView: return TransLator.TransLate("ELEMENT_TYPE_VIEW", "<view>");
        case ElementTypeEnum.Device: return TransLator.TransLate("ELEMENT_TYPE_DEVICE", "<device>");
        case ElementTypeEnum.SensorChannel: return TransLator.TransLate("ELEMENT_TYPE_SENSOR_CHANNEL", "<sensor channel>");
        case ElementTypeEnum.Alarm: return TransLator.TransLate("ELEMENT_TYPE_ALARM", "<alarm>");
        case ElementTypeEnum.Protocol: return TransLator.TransLate("ELEMENT_TYPE_PROTOCOL", "<protocol>");
        case ElementTypeEnum.User: return TransLator.TransLate("ELEMENT_TYPE_USER", "<user>");

        default: return string.Format("{0} {1}", TransLator.TransLate("ELEMENT_TYPE_UNSUPPORTED", "<unknown/unsupported element type>"), ele_type);
      }
    }

    public string Description
    {
      get { return GetDescription(this.m_type); }
    }

    public override string ToString()
    {
      return this.Description;
    }
  }
}
