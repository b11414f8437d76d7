using System;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation
{
    /// <summary>
    /// The object a protocol event is about: its element type and its id (Guid.Empty for the
    /// system as a whole).
    /// </summary>
    [Serializable]
    public class SG3Element : ISG3Element
    {
        private readonly SG3ElementType m_element_type;
        private readonly Guid m_element_id;

        public SG3Element(SG3ElementType element_type, Guid element_id)
        {
            m_element_type = element_type ?? new SG3ElementType(ElementTypeEnum.Unknown);
            m_element_id = element_id;
        }

        public ISG3ElementType ElementType
        {
            get { return m_element_type; }
        }

        public Guid ElementId
        {
            get { return m_element_id; }
        }

        public override string ToString()
        {
            return m_element_id == Guid.Empty ? m_element_type.Description : string.Format("{0} {1}", m_element_type.Description, m_element_id);
        }
    }
}
