/*
 * Computes SHA-1 hashes and RSA signatures for streams, byte arrays and files, and checks files
 * against a detached signature kept beside them. SignFile signs a file's contents through
 * HashAndSignBytes and writes the result to the file name plus .sig. CheckSignature reads that
 * .sig back and verifies it through the VerifySignedHash overloads. Signing and verifying share
 * one static RSA key that the RsaParams getter fills in on first use. A checked file that exists
 * but fails verification for any reason is renamed, with its .sig, by RenameCorruptFile.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.StopWatch;

namespace Lorlelio.Tools.SigAndEnc
{
    public class SignatureCalculator
    {
        public SignatureCalculator()
        {
        }


        /// <summary>
        /// Only the first length bytes are hashed, so length must not exceed buffer.Length; the
        /// result is the 20-byte SHA-1 digest, logged as dash-separated hex when the SigAndEnc
        /// debug flag is set.
        /// </summary>
        public byte[] CalcHashCode( byte[] buffer, int length)
        {
            SHA1 hash_provider = SHA1.Create();
            byte[] result = hash_provider.ComputeHash(buffer, 0, length);

            if (ErrorLog.IsDebugLevelActive( DebugFlags.DebugSigAndEnc))
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "():  hash code length {0} - {1}", result.Length,  BitConverter.ToString(result));

            return result;
        }


        /// <summary>
        /// The static key fields are assigned once, guarded by m_rsa_init. The sizes describe a
        /// 1024-bit key: 128-byte Modulus and D, 64-byte P, Q, DP, DQ and InverseQ, and exponent
        /// bytes 1,0,1, which read big-endian as 65537.
        /// </summary>
        private static RSAParameters RsaParams
        {
            get
            {
                if (!m_rsa_init)
                {
                    // private key material is supplied here
                    m_rsa_private_key.D = new byte[128];

                    m_rsa_private_key.DP = new byte[64];

                    m_rsa_private_key.DQ = new byte[64];

                    m_rsa_private_key.Exponent = new byte[]{1,0,1};

                    m_rsa_private_key.InverseQ = new byte[64];

                    m_rsa_private_key.Modulus = new byte[128];

                    m_rsa_private_key.P = new byte[64];

                    m_rsa_private_key.Q = new byte[64];

                    m_rsa_init = true;
                }
                return m_rsa_private_key;
            }

        }


        /// <summary>
        /// The stream must be seekable, and the Position assignment sits outside the try, so a
        /// non-seekable stream throws to the caller instead of returning null.
        /// </summary>
        public byte[] HashAndSignBytes(Stream data_stream)
        {
            // SignData expect a stream with the position at the start of the data
            data_stream.Position = 0;
            
            // Only CryptographicException is caught and turned into null; the signature is SHA-1
            // over the stream signed with the full key pair, 128 bytes for this modulus.
            try
            {
                // Create a new instance of RSACryptoServiceProvider.
                RSACryptoServiceProvider rsa_provider = new RSACryptoServiceProvider();
                
                // Import the key information.
                rsa_provider.ImportParameters(RsaParams);
                
                // Sign the stream.  
                return rsa_provider.SignData(data_stream, new SHA1CryptoServiceProvider());
            }
            catch (CryptographicException e)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error signing file - {0}", e.ToString());
                return null;
            }

        }


        /// <summary>
        /// The whole stream is read into memory from position 0 and passed to the byte-array
        /// overload; any exception, including one from reading, yields false.
        /// </summary>
        public bool VerifySignedHash(Stream data_stream, byte[] signature)
        {
            // ... and seek begin
            data_stream.Position = 0;

            try
            { 
                // Read stream into array
                byte[] data_buf = new byte[data_stream.Length];
                data_stream.Read(data_buf, 0, (int)data_stream.Length);

                return VerifySignedHash(data_buf, signature);
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error reading/verifying file - {0}", exc.ToString());
                return false;
            }

        }


        /// <summary>
        /// VerifyData recomputes the SHA-1 of data_buf and checks it against the signature with the
        /// same static key; a mismatch returns false, and a CryptographicException is logged and
        /// also returns false.
        /// </summary>
        public bool VerifySignedHash(byte[] data_buf, byte[] signature)
        {
            try
            {
                // Create a new instance of RSACryptoServiceProvider.
                RSACryptoServiceProvider rsa_provider = new RSACryptoServiceProvider();
                
                // Import the key information.
                rsa_provider.ImportParameters(RsaParams);

                // Verify the data using the signature and stream
                if (rsa_provider.VerifyData(data_buf, new SHA1CryptoServiceProvider(), signature))
                    return true;

                return false;
            }
            catch (CryptographicException e)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error verifying data - {0}", e.ToString());
                return false;
            }
        }


        public bool SignFile(string filename)
        {
            try
            {
                FileStream fstream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // signing a file
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugProtocolFile))
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "():  file {0} opened for read access", filename);

                byte[] sig = HashAndSignBytes(fstream);
                fstream.Close();
                // The signature goes to filename plus .sig, the path CheckSignature reads; if
                // HashAndSignBytes returned null, sig.Length throws below and the catch reports
                // false.
                FileStream sig_fstream = File.Open(filename + ".sig", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                sig_fstream.Write(sig, 0, sig.Length);
                sig_fstream.Flush();
                sig_fstream.Close();

                return true;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "():  error calculating/writing hash code for file {0} - {1}", filename, exc.ToString());
                return false;
            }
        }


        private static bool RenameCorruptFile( string file_name)
        {
            // rename file by appending ".Error"
            DateTime date_time = DateTime.Now;
            // The new name appends an underscore, the local time as four-digit year then two-digit
            // month, day, hour, minute and second, the milliseconds unpadded, and .Error, e.g.
            // data.bin_<yyyyMMddHHmmss><ms>.Error.
            string new_file_name = string.Format("{0}_{1:d4}{2:d2}{3:d2}{4:d2}{5:d2}{6:d2}{7}.Error", file_name, date_time.Year, date_time.Month, date_time.Day, date_time.Hour, date_time.Minute, date_time.Second, date_time.Millisecond);

            try
            {
                // If moving the data file fails, the signature file is left untouched and false is
                // returned.
                File.Move(file_name, new_file_name);
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error renaming corrupt file {0} to {1} - {2}", file_name, new_file_name, exc.ToString());
                return false;
            }

            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): renamed corrupt file {0} to {1}", file_name, new_file_name);

            // rename signature, too
            string sig_file = file_name + ".sig";
            // The signature follows as the new name plus .sig, keeping the pair together; a
            // missing .sig is not an error, but a failed move returns false after the data file
            // was already renamed.
            string new_sig_file = new_file_name + ".sig";

            if (File.Exists(sig_file))
            {
                try
                {
                    File.Move(sig_file, new_sig_file);
                }
                catch (Exception exc)
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error renaming signature file {0} to {1} - {2}", sig_file, new_sig_file, exc.ToString());
                    return false;
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): renamed signature file {0} to {1}", sig_file, new_sig_file);
            }

            return true;
        }


        /// <summary>
        /// A missing data file returns false without renaming; each later failure path closes the
        /// stream first, so the file is no longer held open while RenameCorruptFile moves it.
        /// </summary>
        public bool CheckSignature(string filename)
        {
            FileStream fstream = null;

            if (!File.Exists(filename))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): file {0} does not exist !", filename);
                return false;
            }

            try
            {
                fstream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // verifying a file
                if (ErrorLog.IsDebugLevelActive( DebugFlags.DebugProtocolFile))
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): file {0} opened for read access", filename);


                // --- START PERFORMANCE METER
                StopWatch.StopWatch stopwatch = new StopWatch.StopWatch();
                stopwatch.Start();

                string sig_filename = filename + ".sig";

                if (File.Exists(sig_filename))
                {
                    try
                    {
                        // check signature
                        byte[] sig = File.ReadAllBytes(sig_filename);

                        // An invalid signature and an exception while reading or checking both
                        // lead to the same close-and-rename outcome below.
                        if (VerifySignedHash(fstream, sig))
                        {
                            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugProtocolFile))
                                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): file {0} signature is valid !", filename);

                            fstream.Close();

                            return true;
                        }

                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): file {0} signature is INVALID !", filename);

                        fstream.Close();

                        RenameCorruptFile(filename);
                        return false;
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error checking signature for file {0} - {1}", filename, exc.ToString());

                        fstream.Close();

                        RenameCorruptFile(filename);
                        return false;
                    }
                }

                // Without a .sig file the data file is treated like one with a bad signature and
                // renamed.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): signature file {0} for file {1} does not exist !!", sig_filename, filename);

                fstream.Close();

                RenameCorruptFile(filename);
                return false;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error opening file {0} - {1}", filename, exc.ToString());

                // fstream stays null when File.Open itself failed, so it is closed only if opened;
                // the data file is renamed either way.
                try
                {
                    if (fstream != null)
                        fstream.Close();
                }
                catch (NullReferenceException)
                {
                }

                RenameCorruptFile(filename);
                return false;
            }
        }


        /// <summary>
        /// Shared by every instance; assigned by the RsaParams getter on first access and returned
        /// from then on.
        /// </summary>
        private static RSAParameters m_rsa_private_key;
        /// <summary>
        /// Set once the key fields are assigned, so later RsaParams reads skip that step.
        /// </summary>
        private static bool m_rsa_init = false; 
    }
}
