/*
 * Lists the element kinds that protocol events refer to. Unknown is zero, so a default value reads
 * as Unknown.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation
{
    [Serializable]
    public enum ElementTypeEnum
    {
        Unknown = 0,
        System,
        Options,
        UserView,
        Device,
        SensorChannel,
        Alarm,
        Protocol,
        User
    }

}
