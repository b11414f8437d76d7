/*
 * One file taken from a device: name, time, size and content, with AppendData adding a slice of a
 * source array.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model
{
    public interface IDeviceFile
    {
        String FileName { get; set; }
        DateTime FileTime { get; set; }
        uint FileSize { get; set; }
        Byte[] FileData { get; }
        bool AppendData(byte[] src, int src_offset, int num_bytes);
    }
}
