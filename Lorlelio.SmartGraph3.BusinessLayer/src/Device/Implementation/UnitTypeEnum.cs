/*
 * Measurement units numbered implicitly from Unknown = 0; None, at 1, is a separate value from
 * Unknown.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    [Serializable]
	public enum UnitTypeEnum
	{
		Unknown = 0,
		None,
		DegC,/* temperature degree celcius*/
		DegF,
		Percent,  /*RH, rel humidity in percent*/
		GM3,
		MS,
		Mbar,
		Fpm,
		Gkg,
		Grlb,
		Kmh,
		Ppm,
		Digits,
		DegK,
		Mph,
		Kn,
		/// <summary>
		/// The identifier contains the micro sign µ, as does µS below, so the source file needs an
		/// encoding that keeps it.
		/// </summary>
		µM,
		Mm,
		Cm,
		Dm,
		M,
		Km,
		In,
		Mil,
		Ft,
		Mi,
		Mv,
		V,
		Ma,
		A,
		Khz,
		Bar,
		Pa,
		Hpa,
		Mpa,
		M3,
		L,
		S,
		µS,
		Deg,
		Mmh,
		Lm2,
		Inh,
		Milh,
		Logic,
		NumParticles, /* # of particles */
		Hz,
		KPa,
		M3H,
		G,
		Kg,
		Grft3,
		Psi,
		Mmhg,
		Kjkg,
		Btulb,
		Kgm3,
		Lbft3,
		M3s,
		M3Min,
		LMin,
		Ft3s,
		Ft3Min,
		Ft3h,
		In3s,
		In3Min,
		In3h,
		MPercent,
		CMPercent,
		Wm2,
		Lux,
		AW,
		SaturationPercent
	}
}
