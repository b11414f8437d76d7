/*
 * Declares value-type information: a settable ValueTypeEnum with a description and text form.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    public interface IValueTypeInfo
    {
        ValueTypeEnum ValTypeEnum { get; set; }
        string Description { get; }
        string ToString();
    }
}
