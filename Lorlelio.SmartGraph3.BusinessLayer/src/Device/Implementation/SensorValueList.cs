/*
 * A list of sensor values that is usable wherever ISensorValueList is expected, with a shallow
 * copy.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    [Serializable]
    public class SensorValueList : List<ISensorValue>, ISensorValueList
    {
        public SensorValueList()
        {
        }

        public SensorValueList(IEnumerable<ISensorValue> values)
            : base(values)
        {
        }

        /// <summary>
        /// A new list holding the same value objects.
        /// </summary>
        public ISensorValueList GetCopy()
        {
            // Adding to or removing from the copy leaves this list as it is, but changing a value
            // object shows in both.
            return new SensorValueList(this);
        }
    }
}
