/*
 * Resolves which file path a configuration file should be read from and written to, depending on
 * whether user management is active in the app settings. With user management off, callers get the
 * default path unchanged. With it on, the current user's copy is fetched from the user-specific
 * config file store into the system temp directory, and that temp path is returned. If the user
 * has no copy yet, the store is first seeded from the local default file. PutFile pushes a local
 * file's bytes back to the store. Every store call uses the user read from the app settings at
 * that moment.
 */
using System;
using System.IO;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.AppConfig.Model;

namespace Lorlelio.SmartGraph3.AppConfig.Implementation
{

    /// <summary>
    /// Only the constructor is public; the helpers are protected or private, so the class is used
    /// through subclasses.
    /// </summary>
    public class AConfigFileProxy
    {

        IUserSpecificConfigFileStore UserSpecificConfigFileStore { get; }

        /// <summary>
        /// Read from AppSettings on each access rather than cached, so a change of current user
        /// changes which store entries later calls touch.
        /// </summary>
        ISG3User AppUser 
        { 
            get { return AppSettings.CurrentUser; } 
        }

        IAppSettings AppSettings { get; }

        public AConfigFileProxy(IUserSpecificConfigFileStore user_specific_config_file_store, IAppSettings app_settings)
        {
            UserSpecificConfigFileStore = user_specific_config_file_store;
            AppSettings = app_settings;
        }

        protected string GetLocalFileName(string filename)
        {
            // Local copies go straight into the temp directory under the store entry's own name,
            // e.g. "graph.xml" becomes the temp path plus "graph.xml".
            return Path.Combine(Path.GetTempPath(), filename);
        }

        /// <summary>
        /// Exceptions from the store are logged and reported as false, so callers cannot tell a
        /// failing store from a missing file.
        /// </summary>
        protected bool UserFileExists(string filename)
        {
            try
            {
                return UserSpecificConfigFileStore.ConfigFileExists(AppUser, filename);
            }
            catch(Exception exc)
            {
                ErrorLog.WriteLog(
                 MethodBase.GetCurrentMethod().DeclaringType + "." +
                 MethodBase.GetCurrentMethod().Name +
                 "(): *** exception *** checking file {0} - {1}",
                 filename, exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Only computes the path; unlike GetUserFile it neither checks the store nor downloads, so
        /// the temp file may not exist yet.
        /// </summary>
        protected string GetUserFileName(string fname, string default_name)
        {
            // ... Not using user specific config files, return default file name
            if (!AppSettings.UserManagementActive)
            {
                return default_name;
            }

            // ... else get base file name and return filename
            return GetLocalFileName(fname);
        }

        /// <summary>
        /// Returns true with filename set to the path to use, or false when the existence check,
        /// the seeding upload or the download fails; on false, filename keeps the caller's value.
        /// The cases are: management off gives default_name; no store copy and no local default
        /// gives default_name; no store copy but a local default uploads it and then downloads it
        /// to temp; an existing store copy is downloaded to temp.
        /// </summary>
        protected bool GetUserFile(string fname, string default_name, ref string filename)
        { 
            // ... Not using user specific config files, return default file name
            if (!AppSettings.UserManagementActive)
            {
                filename = default_name;
                return true;
            }

            // ... User specific config files 
            bool user_file_exists;
            try
            {
                user_file_exists = UserSpecificConfigFileStore.ConfigFileExists(AppUser, fname);
            }
            catch(Exception exc)
            {
                ErrorLog.WriteLog(
                 MethodBase.GetCurrentMethod().DeclaringType + "." +
                 MethodBase.GetCurrentMethod().Name +
                 "(): *** exception *** checking file {0} - {1}",
                 fname, exc.ToString());
                return false;
            }

            if (!user_file_exists)
            {
                // ... The user specific file does not exists yet, try to update them with an existing local default file
                if (File.Exists(default_name))
                {
                    ErrorLog.WriteLog(
                       MethodBase.GetCurrentMethod().DeclaringType + "." +
                       MethodBase.GetCurrentMethod().Name +
                       "(): no user specific file for {0} - updating with existing local default file {1}", fname, default_name);

                    // PutFile rethrows exceptions, so an unreadable default file or a throwing
                    // store escapes this method instead of giving false; after a successful upload
                    // the code falls through and downloads the copy it just wrote.
                    if (!PutFile(default_name, fname))
                    {
                        return false;
                    }
                }
                else
                {
                    ErrorLog.WriteLog(
                       MethodBase.GetCurrentMethod().DeclaringType + "." +
                       MethodBase.GetCurrentMethod().Name +
                       "(): neither local file {0} nor remote file {1} exist - using empty local file", default_name, fname);

                    // The caller gets default_name even though that file is not there; the log
                    // calls this using an empty local file.
                    filename = default_name;
                    return true;
                }
            }

            // ... use the user specific file for input/output 
            filename = GetLocalFileName(fname);
            return GetFile(fname, filename);
        }

        /// <summary>
        /// Returns false when the store reports a failed write, but rethrows exceptions after
        /// logging them, unlike the other helpers, which swallow them.
        /// </summary>
        protected bool PutFile(string localname, string fname)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(localname);
                if (!UserSpecificConfigFileStore.WriteConfigFile(AppUser, fname, bytes))
                {
                    ErrorLog.WriteLog(
                          MethodBase.GetCurrentMethod().DeclaringType + "." +
                          MethodBase.GetCurrentMethod().Name +
                          "(): error writing file {0} - local {1}", fname, localname);
                    return false;
                }
            }
            catch(Exception exc)
            {
                ErrorLog.WriteLog(
                  MethodBase.GetCurrentMethod().DeclaringType + "." +
                  MethodBase.GetCurrentMethod().Name +
                  "(): *** exception *** writing file {0} - local {1} - {2}",
                  fname, localname , exc.ToString());
                throw;
            }

            return true;
        }

        /// <summary>
        /// Checks existence again before reading and returns false on any failure, including
        /// exceptions; File.WriteAllBytes creates or overwrites localname.
        /// </summary>
        private bool GetFile(string fname, string localname)
        {
            try
            {
                if (!UserSpecificConfigFileStore.ConfigFileExists(AppUser, fname))
                {
                    ErrorLog.WriteLog(
                          MethodBase.GetCurrentMethod().DeclaringType + "." +
                          MethodBase.GetCurrentMethod().Name +
                          "(): file {0} does not exist !?", fname);
                    return false;
                }

                // Filled by the store through the ref parameter; it is written to disk only when
                // ReadConfigFile reports success.
                byte[] bytes = null;
                if (!UserSpecificConfigFileStore.ReadConfigFile(AppUser, fname, ref bytes))
                {
                    ErrorLog.WriteLog(
                          MethodBase.GetCurrentMethod().DeclaringType + "." +
                          MethodBase.GetCurrentMethod().Name +
                          "(): error reading file {0}", fname);
                    return false;
                }

                File.WriteAllBytes(localname, bytes);
                return true;
            }
            catch(Exception exc)
            {
                ErrorLog.WriteLog(
                          MethodBase.GetCurrentMethod().DeclaringType + "." +
                          MethodBase.GetCurrentMethod().Name +
                          "(): *** exception *** getting file {0} - local file {1} - {2}",
                          fname, localname, exc.ToString());
                return false;
            }
        }

    }

}
