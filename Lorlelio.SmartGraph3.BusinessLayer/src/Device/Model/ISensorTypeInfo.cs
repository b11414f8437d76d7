using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// Allgemeiner Sensortyppräsentationstyp
	/// </summary>
    public interface ISensorTypeInfo
    {
		/// <summary>
		/// Allgemeiner Sensortyp-Enumwert
		/// </summary>
	    SensorTypeEnum STypeEnum { get; set; }

		/// <summary>
		/// Textdarstellung des Sensortyps
		/// </summary>
	    string Description { get; }

		/// <summary>
		/// Einheit des Sensortyps
		/// </summary>
		IUnitTypeInfo SensorUnit { get; set; }

	    /// <summary>
	    /// Display text for the sensor type info.
	    /// </summary>
	    string ToString();
	    /// <summary>
	    /// Equality of two sensor type infos; GetHashCode must agree with it.
	    /// </summary>
	    bool Equals(ISensorTypeInfo other);
	    /// <summary>
	    /// Object overload, declared here so that callers holding only the interface reach the
	    /// type-specific comparison.
	    /// </summary>
	    bool Equals(object obj);
	    /// <summary>
	    /// Equal infos must return equal hash codes.
	    /// </summary>
	    int GetHashCode();
    }

} // end of namespace
