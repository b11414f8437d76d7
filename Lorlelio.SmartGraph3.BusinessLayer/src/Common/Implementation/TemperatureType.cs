/*
 * Names a temperature scale, with zero, the default, being the catch-all TemperatureTypeAny.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
	[Serializable]
	public enum TemperatureType
	{
		TemperatureTypeAny = 0,
		TemperatureDegreeCelcius,
		TemperatureDegreeFahrenheit
	}
}
