/*
 * Selectable time intervals whose numeric value is the length in seconds, so a cast to int yields
 * seconds directly.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
    [Serializable]
    public enum TimeIVEnum
    {
        /// <summary>
        /// Zero, the default, is Unknown rather than a duration.
        /// </summary>
        Unknown = 0,
        Int1Sec = 1,
        Int10Sec = 10,
        Int30Sec = 30,
        Int1Min = 60,
        Int2Min = 2 * 60,
        Int3Min = 3 * 60,
        Int4Min = 4 * 60,
        Int5Min = 5 * 60,
        Int6Min = 6 * 60,
        Int8Min = 8 * 60,
        Int10Min = 10 * 60,
        Int12Min = 12 * 60,
        Int15Min = 15 * 60,
        Int20Min = 20 * 60,
        Int30Min = 30 * 60,
        Int1Hour = 60 * 60,
        /// <summary>
        /// 90 × 60 = 5400 seconds.
        /// </summary>
        Int1_5Hour = 90 * 60,
        Int2Hours = 2 * 60 * 60,
        Int3Hours = 3 * 60 * 60,
        Int4Hours = 4 * 60 * 60,
        Int6Hours = 6 * 60 * 60,
        Int12Hours = 12 * 60 * 60,
        Int24Hours = 24 * 60 * 60,
        /// <summary>
        /// 7 × 24 × 60 × 60 = 604800 seconds, the largest member and far inside int range.
        /// </summary>
        Int1Week = 7 * 24 * 60 * 60
    }
}
