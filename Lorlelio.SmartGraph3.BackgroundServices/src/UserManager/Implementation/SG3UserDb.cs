/*
 * Keeps the users in an in-memory dictionary that a binary file mirrors. The constructor loads the
 * file. AddUser, DeleteUser and UpdateUser change the dictionary first and then write the whole
 * dictionary back through Save, returning false when either step fails. When saving fails, or when
 * UpdateUser cannot re-add a user, Load rebuilds the dictionary from the file. Load must read
 * exactly what Save writes: the header string, the version, the count and then each user in turn.
 */
using System;
using System.IO;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.User.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.UserManager.Implementation
{
    /// <summary>
    /// The user database file: a header, the number of users and each user as its own
    /// WriteUserData writes it. The whole file is rewritten after every change.
    /// </summary>
    internal class SG3UserDb : ISG3UserDb
    {
        private const string FILE_HEADER = "SG3UserDb";
        /// <summary>
        /// Load rejects any file whose header or version differs; it logs this and leaves no users.
        /// </summary>
        private const int FILE_VERSION = 1;

        private readonly string m_file_name;
        /// <summary>
        /// UserDictionary hands out this same object, so changes made through it are not written
        /// until the next Save.
        /// </summary>
        private readonly ISG3UserDictionary m_user_dictionary = new SG3UserDictionary();

        public SG3UserDb(string file_name)
        {
            m_file_name = file_name;
            // Load catches its own read errors, so construction succeeds even with a damaged file.
            Load();
        }

        public ISG3UserDictionary UserDictionary
        {
            get { return m_user_dictionary; }
        }

        public bool AddUser(ISG3User user)
        {
            if (!m_user_dictionary.Add(user))
            {
                return false;
            }
            return Save();
        }

        public bool DeleteUser(Guid user_id)
        {
            if (!m_user_dictionary.Remove(user_id))
            {
                return false;
            }
            return Save();
        }

        public bool UpdateUser(ISG3User user)
        {
            // An update is a remove by id followed by an add. An unknown id returns false with
            // nothing changed.
            if (!m_user_dictionary.Remove(user.UserId))
            {
                return false;
            }
            if (!m_user_dictionary.Add(user))
            {
                // The old user is already removed, so the dictionary is rebuilt from the file,
                // which holds the last saved state.
                Load();
                return false;
            }
            return Save();
        }

        public ISG3User GetUserByName(string name)
        {
            return m_user_dictionary.GetUserByName(name);
        }

        public ISG3User GetUserById(Guid id)
        {
            return m_user_dictionary.GetUserById(id);
        }

        /// <summary>
        /// Removes every user and the file, which turns user authorization off.
        /// </summary>
        public bool DisableUserAuth()
        {
            // Memory is cleared before the delete, so if the delete fails the dictionary is empty
            // while the file keeps its users until the next Load.
            m_user_dictionary.Clear();
            try
            {
                if (File.Exists(m_file_name))
                {
                    File.Delete(m_file_name);
                }
                return true;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception deleting file {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, m_file_name, exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// A missing file means no users; an unreadable one is logged and also gives no users.
        /// </summary>
        private void Load()
        {
            // Cleared first, so a missing file or a wrong header leaves no users. An exception
            // partway through keeps the users read before it.
            m_user_dictionary.Clear();
            if (!File.Exists(m_file_name))
            {
                return;
            }
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(m_file_name)))
                {
                    // ReadString and ReadInt32 match the length-prefixed string and the int that
                    // Save writes. The version is read only when the header matches.
                    if (reader.ReadString() != FILE_HEADER || reader.ReadInt32() != FILE_VERSION)
                    {
                        ErrorLog.WriteLog("{0}.{1}(): file {2} is no user database !?", MethodBase.GetCurrentMethod().DeclaringType,
                                          MethodBase.GetCurrentMethod().Name, m_file_name);
                        return;
                    }
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        ISG3User user = new SG3User();
                        user.ReadUserData(reader);
                        // A user the dictionary refuses is left out without a log entry.
                        m_user_dictionary.Add(user);
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception reading file {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, m_file_name, exc.ToString());
            }
        }

        /// <summary>
        /// Writes a temporary file first and then replaces the database with it. On failure the
        /// users are read back from the file, so memory and disk stay the same.
        /// </summary>
        private bool Save()
        {
            // Example: users.db is first written as users.db.tmp, and File.Create overwrites a
            // .tmp left behind by an earlier failure.
            string tmp_name = m_file_name + ".tmp";
            try
            {
                string dir = Path.GetDirectoryName(m_file_name);
                if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (var writer = new BinaryWriter(File.Create(tmp_name)))
                {
                    writer.Write(FILE_HEADER);
                    writer.Write(FILE_VERSION);
                    // The count goes before the users because Load uses it to know how many to
                    // read.
                    writer.Write(m_user_dictionary.Count);
                    foreach (ISG3User user in m_user_dictionary)
                    {
                        user.WriteUserData(writer);
                    }
                }
                // File.Move does not replace an existing file, so the old one is deleted first;
                // between the two steps only the .tmp file exists.
                if (File.Exists(m_file_name))
                {
                    File.Delete(m_file_name);
                }
                File.Move(tmp_name, m_file_name);
                return true;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception writing file {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, m_file_name, exc.ToString());
                // If the failure came after the old file was deleted, Load finds no file and the
                // dictionary ends empty.
                Load();
                return false;
            }
        }
    }
}
