/*
 * Computes and verifies two kinds of 2-byte check values over byte buffers: a plain 16-bit byte
 * sum (AppendCRC with CheckCRC) and a bitwise CRC-16 using polynomial 0x8408 (AppendCRC16 with
 * CheckCRC16). The append methods write the value right after the data in BitConverter's machine
 * byte order, and the check methods read it back with BitConverter.ToUInt16 in the same order. The
 * pairs must match: a buffer sealed by one kind fails the other's check. The check methods catch
 * exceptions, log them and return false.
 */
using System;
using System.Reflection;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
    [Serializable]
    public class CheckSumCalculator
    {
        /// <summary>
        /// The buffer must hold at least data_length + 2 bytes; the two bytes after the data are
        /// overwritten with the sum, which starts from 0.
        /// </summary>
        public void AppendCRC(byte[] buffer, uint data_length)
        {
            ushort crc = 0;

            for (uint i = 0; i < data_length; i++)
            {
                // The sum wraps modulo 65536, e.g. bytes 0xFF, 0xFF, 0x02 give 0x0200.
                crc = UpdCRCSum(buffer[i], crc);
            }

            //append CRC at the end of the submitted buffer
            buffer[data_length] = BitConverter.GetBytes(crc)[0];
            buffer[data_length + 1] = BitConverter.GetBytes(crc)[1];
        }

        /// <summary>
        /// Same layout as AppendCRC but with the CRC-16 seeded with 0, so CheckCRC16 only accepts
        /// it when called with init_val 0.
        /// </summary>
        public void AppendCRC16(byte[] buffer, uint data_length)
        {
            ushort crc = 0;

            for (uint i = 0; i < data_length; i++)
            {
                crc = UpdCRC16(buffer[i], crc);
            }

            //append CRC at the end of the submitted buffer
            buffer[data_length] = BitConverter.GetBytes(crc)[0];
            buffer[data_length + 1] = BitConverter.GetBytes(crc)[1];
        }

        /// <summary>
        /// Offset only moves the start of the summing; the stored value is always read at
        /// total_length - 2 from the start of the buffer. Example: total_length 5 and offset 1 sum
        /// bytes 1 and 2, then compare with bytes 3 and 4.
        /// </summary>
        public bool CheckCRC(byte[] buffer, uint offset, uint total_length, bool log_error)
        {
            ushort crc = 0;
            ushort tel_crc = 0;

            try
            {
                // Fewer than 3 bytes leaves no data byte before the two check bytes.
                if (total_length < 3)
                {
                    return false;
                }

                //get CRC to verify
                tel_crc = BitConverter.ToUInt16(buffer, (int) (total_length - 2));

                //check if checksum ok
                for (uint i = offset; i < (total_length - 2); i++)
                {
                    crc = UpdCRCSum(buffer[i], crc);
                }

                if (crc != tel_crc)
                {
                    if (log_error)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): crc mismatch - received {0} calculated {1} !",
                                          tel_crc,
                                          crc);
                    }
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // A buffer shorter than total_length ends up here through an out-of-range index
                // and is reported as a failed check.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Overload that does not log mismatches; exceptions are still logged.
        /// </summary>
        public bool CheckCRC(byte[] buffer, uint offset, uint total_length)
        {
            return CheckCRC(buffer, offset, total_length, false);
        }

        /// <summary>
        /// The cast keeps 16 bits, so 0xFFFF + 0x01 becomes 0x0000.
        /// </summary>
        private ushort UpdCRCSum(byte val, ushort crc)
        {
            crc = (ushort) (crc + val);
            return (crc);
        }

        /// <summary>
        /// Processes the byte lowest bit first: at each step, if the low bits of crc and val
        /// differ, crc is shifted right and XORed with 0x8408, otherwise only shifted. Example
        /// first step: crc 0 and val 0x01 differ, so crc becomes 0x8408 and val becomes 0.
        /// </summary>
        public ushort UpdCRC16(byte val, ushort crc)
        {
            const ushort POLYNOMIAL = 0x8408;
            ushort bit = 0;
            ushort xor_mask = 0;

            for (bit = 0; bit < 8; bit++)
            {
                if (((crc & 0x1) ^ (val & 0x1)) != 0)
                {
                    xor_mask = POLYNOMIAL;
                }
                else
                {
                    xor_mask = 0;
                }
                crc = (ushort) (crc >> 1);
                crc = (ushort) (crc ^ xor_mask);
                val = (byte) (val >> 1);
            }
            return (crc);
        }

        /// <summary>
        /// buffer_length counts the data plus the two trailing check bytes, and init_val seeds the
        /// CRC. With a length of exactly 2 there is no data, so the stored value must equal
        /// init_val.
        /// </summary>
        public bool CheckCRC16(byte[] buffer, uint buffer_length, ushort init_val, bool log_error)
        {
            ushort crc = init_val;
            ushort tel_crc = 0;
            uint i = 0;

            try
            {
                if (buffer_length < 2)
                {
                    // Too-short lengths are logged even when log_error is false.
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): buffer length invalid {0}", buffer_length);
                    return false;
                }

                //calc crc
                for (i = 0; i < (buffer_length - 2); i++)
                {
                    crc = UpdCRC16(buffer[i], crc);
                }

                //get CRC to verify
                tel_crc = BitConverter.ToUInt16(buffer, (int) (buffer_length - 2));

                //check if checksum ok
                if (tel_crc != crc)
                {
                    if (log_error)
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): crc mismatch - received {0} calculated {1}", tel_crc, crc);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Overload that does not log mismatches, though a too-short length is still logged.
        /// </summary>
        public bool CheckCRC16(byte[] buffer, uint buffer_length, ushort init_val)
        {
            return CheckCRC16(buffer, buffer_length, init_val, false);
        }
    }
}
