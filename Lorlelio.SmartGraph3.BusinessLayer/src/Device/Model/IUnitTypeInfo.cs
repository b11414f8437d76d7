/*
 * Declares unit information: a settable UnitTypeEnum with a unit string, a unit name and a text
 * form.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    public interface IUnitTypeInfo
    {
        UnitTypeEnum UTypeEnum { get; set; }
        string UnitString { get; }
        string UnitName();
        string ToString();
    }
}
