/*
 * Maps a user and a plain file name to a path under the data folder, then checks, writes or reads
 * that file. Each public method first goes through GetFileName, which returns null for bad input.
 * All three methods then report failure as false instead of throwing for that input. Write and
 * read exceptions are logged and also become false.
 */
using System;
using System.IO;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.UserSpecificConfigData.Implementation
{
    /// <summary>
    /// Keeps configuration files per user in "UserConfig\&lt;user id&gt;\" under the program's data
    /// path. A file name must be a plain name; one with a folder part is refused.
    /// </summary>
    public class UserSpecificConfigFileStore : IUserSpecificConfigFileStore
    {
        private const string USER_CONFIG_DIR = @"UserConfig\";

        private readonly ISG3BackgroundServices m_sg3_background_services;

        public UserSpecificConfigFileStore(ISG3BackgroundServices sg3_background_services)
        {
            m_sg3_background_services = sg3_background_services;
        }

        public bool ConfigFileExists(ISG3User user, String filename)
        {
            string file_name = GetFileName(user, filename);
            // A null path means the input was refused, so the disk is not touched.
            return file_name != null && File.Exists(file_name);
        }

        public bool WriteConfigFile(ISG3User user, String filename, byte[] content)
        {
            string file_name = GetFileName(user, filename);
            // A null content array is refused. An empty array writes an empty file.
            if (file_name == null || content == null)
            {
                return false;
            }
            try
            {
                string dir = Path.GetDirectoryName(file_name);
                // The user's folder is created on the first write. Directory.CreateDirectory also
                // creates "UserConfig" if it is missing.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // File.WriteAllBytes replaces an existing file completely.
                File.WriteAllBytes(file_name, content);
                return true;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception writing file {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, file_name, exc.ToString());
                return false;
            }
        }

        public bool ReadConfigFile(ISG3User user, String filename, ref byte[] content)
        {
            string file_name = GetFileName(user, filename);
            // On false, content is left as the caller passed it.
            if (file_name == null || !File.Exists(file_name))
            {
                return false;
            }
            try
            {
                // content is assigned only when the whole file was read.
                content = File.ReadAllBytes(file_name);
                return true;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception reading file {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, file_name, exc.ToString());
                return false;
            }
        }

        private string GetFileName(ISG3User user, string filename)
        {
            // Names with a backslash, slash or colon, and "." or "..", are refused, so the name
            // always stands for a file directly inside the user's own folder. For example, "..\x"
            // and "a/b" return null, while "view.cfg" passes.
            if (user == null || String.IsNullOrEmpty(filename) || filename.IndexOfAny(new[] { '\\', '/', ':' }) >= 0 ||
                filename == "." || filename == "..")
            {
                ErrorLog.WriteLog("{0}.{1}(): no user or invalid file name {2} !?", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, filename);
                return null;
            }
            string data_path = m_sg3_background_services.BackgroundSettings.ProgramSettings.AppDataPath;
            if (!data_path.EndsWith(@"\"))
            {
                data_path = data_path + @"\";
            }
            // Example: a data path "Data", user id g and file "view.cfg" give
            // "Data\UserConfig\g\view.cfg". The Guid is formatted in its default hyphenated form.
            return String.Format(@"{0}{1}{2}\{3}", data_path, USER_CONFIG_DIR, user.UserId, filename);
        }
    }
}
