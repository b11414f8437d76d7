using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// Every value is explicit, so new types get new numbers and existing ones must never be
    /// reused.
    /// </summary>
    [Serializable]
    public enum SensorTypeEnum
    {
        /// <summary>
        /// Unknown is 0 and so is the default, while Inactive marks a disabled channel rather than
        /// a missing type.
        /// </summary>
        Unknown = 0,
        Inactive = 1,
        Temperature = 2,
        //ARH
        RelHumidity = 3,
        AbsHumidity = 4,
        //TDP
        Dewpoint = 5,
        Windspeed = 6,
        Winddirection = 7,
        AbsAirPressure = 8,
        RelAirPressure = 9,
        SoilHumidity = 10,
        LeafWettness = 11,
        GlobalRadiation = 12,
        DayLight = 13,
        PrecipitationAmount = 14,
        PrecipitationIntensity = 15,
        BuildingMoisture = 16,
        FlowSpeed = 17,
        MixingRatio = 18,
        WetBulbTemperature = 19,
        CO2Concentration = 20,      /* CO2 concentration [ppm] */
        GenericAD = 21,
        Particles_0_1 = 22,
        Particles_0_2 = 23,
        Particles_0_3 = 24,
        Particles_0_5 = 25,
        Particles_1 = 26,
        Particles_5 = 27,
        Particles_10 = 28,
        /// <summary>
        /// The x, y and z particle sizes have no fixed meaning given here.
        /// </summary>
        Particles_x = 29,
        Particles_y = 30,
        Particles_z = 31,
        BatteryVoltage = 32,
        Voltage = 33,
        Current = 34,
        FlowRate = 35,              /* FlowRate [m3/s] */
        H2Concentration = 36,   /* flammable gases in the atmosphere measured by MEMS-technology */
        WoodMoisture = 37,
        RelHumidityIce = 38,         /*rel. humidity compared to ice [%] */
        FrostPointTemperature = 39, //AFROST
        IceBulbTemperature = 40, //TFROST
        SaturationRatio = 41, //RATIO
        SpecificEnthalpy = 42, //ENTHALPY
        AirDensity = 43,		/* moist air density [kg/m3] */
        VolumeRatioH2O = 44,    /* Volume ratio of water vapor [%] */
        SaturationVapourPressureH2O = 45,
        SaturationVapourPressureIce = 46,
        WaterVapourPartialPressure = 47,
        MassFractionH2OVapour = 48, //MRHV
        NominalVolumeFlow = 49,         //Nominal volume flow [m3/s];
        IRTemperature = 50, //infrared temperature
        WaterActivity = 51,
        MoistureSaturation = 52,
        WaterContent = 53
    }
}
