/*
 * Builds and checks license keys that tie a device id to a license type. CalcLicenseKey packs the
 * id and type into 10 bytes and encrypts them with EncryptionDecryption into 16 bytes. It then
 * writes those bytes as four dash-separated groups of eight hex digits. CheckLicenseString undoes
 * the text step with LicenseStringToArray, and CheckLicenseData then decrypts through
 * ParseLicenseData and compares the embedded id with the expected one. All-zero license data is
 * accepted as a standard license without decryption, and failures are logged and returned as false
 * with InvalidLicense.
 */
using System;
using System.Security.Cryptography;
using System.Reflection;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.StopWatch;
using Lorlelio.Tools.StringUtils;
using Lorlelio.Tools.Translator;

// decrypted lic-data byte array
// -----------------------------
//
// [ 0.. 7] - device id
// [ 8.. 9] - licence type


namespace Lorlelio.Tools.SigAndEnc
{
    public class SG3License
    {
        public SG3License()
        {
        }


        /// <summary>
        /// InvalidLicense and any value not named in the switch share the unknown text; each lookup
        /// passes a translation key plus a default text as second argument.
        /// </summary>
        public static string GetLicenseTypeString(SG3LicenseType license_type)
        {
            switch (license_type)
            {
                case SG3LicenseType.StandardLicense:
                    return TransLator.TransLate("DEVICE_TYPE_STANDARD", "<standard>");
                case SG3LicenseType.ProfessionalLicense:
                    return TransLator.TransLate("DEVICE_TYPE_PROFESSIONAL", "<professional>");
                case SG3LicenseType.InvalidLicense:
                default:
                    return TransLator.TransLate("DEVICE_TYPE_UNKNOWN", "<unknown/invalid>");
            }
        }


        public bool  LicenseStringToArray(string license_string, out byte[] byte_array)
        {
            byte_array = null;

            if (string.IsNullOrEmpty(license_string))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): license string is empty");
                return false;
            }

            // A valid string is exactly 35 characters: hex groups at indexes 0-7, 9-16, 18-25 and
            // 27-34 with dashes at 8, 17 and 26; anything else, including null or empty, is logged
            // and rejected before hex conversion.
            if (license_string.Length != 35 || license_string[8] != '-' || license_string[17] != '-' || license_string[26] != '-')
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): license string [{0}] - invalid length/format !", license_string);
                return false;
            }

            // get hex-string without '-'
            string hex_string = license_string.Substring(0, 8) +
                                license_string.Substring(9, 8) +
                                license_string.Substring(18, 8) +
                                license_string.Substring(27, 8);


            // convert to byte-array
            StringUtility string_utility = new StringUtility();
            // Joining the groups gives 32 hex characters, matching the 16 bytes
            // ArrayToLicenseString lays out; the result is true whenever Hex2Byte returns an
            // array, and its length is checked later by CheckLicenseData and ParseLicenseData.
            byte_array = string_utility.Hex2Byte(hex_string);

            return (byte_array != null);
        }


        public bool ArrayToLicenseString(byte[] byte_array, out string license_string)
        {
            license_string = "";

            if (byte_array == null)
                return false;

            // Only 16 bytes, the size Encrypt yields for the 10-byte license payload, fit the
            // 35-character layout; a null or other-length array leaves license_string empty and
            // returns false.
            if (byte_array.Length != 16)
                return false;

            // convert array to hex string
            StringUtility string_utility = new StringUtility();
            string hex_string = string_utility.Byte2Hex(byte_array);

            // insert '-' 
            license_string = hex_string.Substring(0, 8) + "-" +
                             hex_string.Substring(8, 8) + "-" +
                             hex_string.Substring(16, 8) + "-" +
                             hex_string.Substring(24, 8);

            return true;
        }


        public bool CalcLicenseKey(ulong device_id, SG3LicenseType sg3_license_type, out string license_string)
        {
            license_string = "";

            try
            {
                // InvalidLicense is refused before any encoding, so no key is made carrying that
                // type.
                if (sg3_license_type.Equals(SG3LicenseType.InvalidLicense))
                    return false;

                byte[] enc_buf;
                byte[] cal_buf = new byte[10];

                // Bytes 0-7 hold the device id and bytes 8-9 the license type, both in
                // BitConverter's native byte order; ParseLicenseData reads them back at the same
                // offsets.
                Buffer.BlockCopy(BitConverter.GetBytes(device_id), 0, cal_buf, 0, 8);
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)sg3_license_type), 0, cal_buf, 8, 2);

                // PKCS7 padding grows the 10 bytes to 16, the only length ArrayToLicenseString
                // accepts.
                enc_buf = new EncryptionDecryption().Encrypt(cal_buf);

                if (!ArrayToLicenseString(enc_buf, out license_string))
                {
                    StringUtility string_utility = new StringUtility();
                    // If Encrypt returned null, enc_buf.Length throws here and the outer catch
                    // logs it and returns false.
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): result data [{0}] is NOT valid !? ", string_utility.HexDump(enc_buf, (uint)enc_buf.Length));
                    return false;
                }

                return true;

            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error calculating license key - {0}", exc.ToString());

                return false;
            }
        }


        public bool CheckLicenseString(string license_string, ulong device_id, out SG3LicenseType license_type)
        {
            license_type = SG3LicenseType.InvalidLicense;

            // convert license string to byte array
            byte[] byte_array;

            // A string that fails the format check or hex conversion returns false with
            // license_type still InvalidLicense.
            if (!LicenseStringToArray( license_string, out byte_array))
                return false;

            // --- now check license data (license type and device id
            return CheckLicenseData(byte_array, device_id, out license_type);
        }


        public bool CheckLicenseData(byte[] license_data, ulong device_id, out SG3LicenseType license_type)
        {
            ulong license_device_id = 0;

            license_type = SG3LicenseType.InvalidLicense;

            if (license_data == null)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): license data is null !");
                return false;
            }

            // Only a minimum length is enforced here; ParseLicenseData requires exactly 16 bytes,
            // so longer arrays fail unless they are all zero.
            if (license_data.Length < 16)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): license data - invalid length {0} !", license_data.Length);
                return false;
            }

            // if license data is zero - we assume this for older devices
            // with no license
            bool force_standard_license = true;
            foreach (byte b in license_data)
            {
                if (b != 0)
                {
                    force_standard_license = false;
                    break;
                }
            }

            // An all-zero array skips decryption and the device id comparison, so it is accepted
            // for any device_id.
            if (force_standard_license)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugSigAndEnc))
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): license data is all 0 - assigning standard license");
                license_type = SG3LicenseType.StandardLicense;
                return true;
            }

            if (!ParseLicenseData( license_data, out license_device_id, out license_type))
                return false;

            // A license that decrypts correctly but names another device is rejected, and the type
            // parsed from it is replaced by InvalidLicense before returning false.
            if (license_device_id != device_id)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name 
                                        + "(): device id mismatch ! expected {0} in license {1}", 
                                        device_id, license_device_id);
                license_type = SG3LicenseType.InvalidLicense;
                return false;
            }

            return true;
        }


        private bool ParseLicenseData(byte[] license_data, out ulong device_id, out SG3LicenseType license_type)
        {
            device_id = 0;
            license_type = SG3LicenseType.InvalidLicense;

            try
            {
                if (license_data == null)
                {
                    if (ErrorLog.IsDebugLevelActive( DebugFlags.DebugSigAndEnc))
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): invalid license data (null)");
                    return false;
                }

                // Keys built by CalcLicenseKey decode from exactly 16 bytes, so any other length
                // is refused before decryption.
                if (license_data.Length != 16)
                {
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugSigAndEnc))
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): invalid license data length {0}", license_data.Length);
                    return false;
                }

                // test for all zero license data
                bool all_zero = true;

                for (int i = 0; i < license_data.Length; i++)
                {
                    if (license_data[i] != 0)
                        all_zero = false;
                }

                if (all_zero)
                {
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugSigAndEnc))
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): invalid license data (all zero)");
                    return false;
                }

                // decode license
                byte[] decoded_data = new EncryptionDecryption().Decrypt(license_data);

                if (decoded_data == null)
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error decoding license data");
                    return false;
                }
                
                // extract data
                device_id = BitConverter.ToUInt64(decoded_data, 0);
                UInt16 license_type_mask = BitConverter.ToUInt16(decoded_data, 8);
                
                // A decoded type value that names no SG3LicenseType member is rejected, so
                // license_type is only assigned a defined value.
                if (!Enum.IsDefined(typeof(SG3LicenseType), license_type_mask))
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): invalid/unknown license type {0}", license_type_mask);
                    return false;
                }

                license_type = (SG3LicenseType)license_type_mask;

                return true;

            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error calculating license key - {0}", exc.ToString());

                return false;
            }
        }


    }
}
