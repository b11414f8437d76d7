/*
 * Kind of aggregated or actual value; zero is Invalid.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    [Serializable]
	public enum ValueTypeEnum
	{
		Invalid = 0,
		Min,
		Max,
		Avg,
		Sum,
		Mod,
		Vct,
		Act
	}
}
