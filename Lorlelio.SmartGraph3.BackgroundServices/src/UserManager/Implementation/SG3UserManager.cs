/*
 * Keeps the users in a database file and applies the authorization rules whenever one is added,
 * deleted or changed. Each public method takes the one critical section before it touches the
 * database and releases it in finally. Authorization checks look up the client's own user in the
 * same database through ClientIsAdmin. Users pass in and out only as copies made by CopyUser.
 * Deleting users writes one protocol event per user through the protocol manager.
 */
using System;
using System.IO;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.UserManager.Implementation
{
    /// <summary>
    /// The engine's user manager. Users live in the user database file under the program's data
    /// path; user authorization is on while it holds at least one user. With authorization on,
    /// only an administrator (the client's user) may add, delete or change other users, or turn
    /// authorization off. Callers always get copies, never the stored user objects.
    /// </summary>
    public class SG3UserManager : ISG3UserManager
    {
        private const string USER_DB_FILE_NAME = "SG3Users.db";

        private readonly ISG3BackgroundServices m_sg3_background_services;
        private readonly ISG3UserDb m_user_db;
        private readonly CriticalSection m_critical_section_users = new CriticalSection("UserDb", 10000,
            DebugFlags.DebugMsg);

        public SG3UserManager(ISG3BackgroundServices sg3_background_services)
        {
            m_sg3_background_services = sg3_background_services;
            string data_path = m_sg3_background_services.BackgroundSettings.ProgramSettings.AppDataPath;
            // Makes sure the path ends in a separator before the file name is appended: a data
            // path ending in "Data" becomes "Data\", so the database file is "Data\SG3Users.db"
            // and not "DataSG3Users.db".
            if (!data_path.EndsWith(@"\"))
            {
                data_path = data_path + @"\";
            }
            m_user_db = new SG3UserDb(data_path + USER_DB_FILE_NAME);
        }

        public bool UserAuthorizationEnabled
        {
            // There is no separate flag for this. Adding the first user turns authorization on,
            // and removing the last one turns it off again.
            get { return m_user_db.UserDictionary.Count > 0; }
        }

        /// <summary>
        /// The client is not used here, so any caller may ask.
        /// </summary>
        public bool GetUserAuthorizationEnabled(ISG3GuiClient client)
        {
            return UserAuthorizationEnabled;
        }

        /// <summary>
        /// The first user turns authorization on and must therefore be an administrator.
        /// </summary>
        public SG3UserErrorEnum AddUser(ISG3GuiClient client, ISG3User user)
        {
            // This is checked before locking, so returning here holds no lock.
            if (user == null || String.IsNullOrEmpty(user.UserName))
            {
                return SG3UserErrorEnum.OtherError;
            }
            // If the lock is not taken, the method returns before the try block, so finally never
            // releases a section this call does not hold.
            if (!m_critical_section_users.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return SG3UserErrorEnum.OtherError;
            }
            try
            {
                // While no user exists, any client may add a user, but only an Administrator; any
                // other role is refused. Once a user exists, the role is free, but the client's
                // own stored user must be an Administrator.
                if (UserAuthorizationEnabled ? !ClientIsAdmin(client) : user.UserRole != SG3UserRoleTypeEnum.Administrator)
                {
                    return SG3UserErrorEnum.UserNotAuthorized;
                }
                // The name is checked before the id, so a duplicate name is reported as
                // UserNameDuplicate even if the id is also bad.
                if (m_user_db.UserDictionary.UserNameInUse(user.UserName))
                {
                    return SG3UserErrorEnum.UserNameDuplicate;
                }
                // The caller must supply the id. An empty Guid or an id already in the database is
                // logged and returned as OtherError, not as a duplicate.
                if (user.UserId.Equals(Guid.Empty) || m_user_db.UserDictionary.UserIdInUse(user.UserId))
                {
                    ErrorLog.WriteLog("{0}.{1}(): user {2} has no or a used id {3} !?", MethodBase.GetCurrentMethod().DeclaringType,
                                      MethodBase.GetCurrentMethod().Name, user.UserName, user.UserId);
                    return SG3UserErrorEnum.OtherError;
                }
                // The database stores a copy, so later changes to the caller's object do not reach
                // the stored user.
                return m_user_db.AddUser(CopyUser(user)) ? SG3UserErrorEnum.NoError : SG3UserErrorEnum.OtherError;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, exc.ToString());
                return SG3UserErrorEnum.OtherError;
            }
            finally
            {
                m_critical_section_users.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        public SG3UserErrorEnum DeleteUser(ISG3GuiClient client, ISG3User user)
        {
            if (user == null)
            {
                return SG3UserErrorEnum.OtherError;
            }
            if (!m_critical_section_users.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return SG3UserErrorEnum.OtherError;
            }
            try
            {
                // While authorization is off the database is empty, so ClientIsAdmin is false and
                // this returns UserNotAuthorized even before UserNotFound.
                if (!ClientIsAdmin(client))
                {
                    return SG3UserErrorEnum.UserNotAuthorized;
                }
                // The stored user is fetched before the delete, so the protocol event uses the
                // stored name and role rather than whatever the caller sent.
                ISG3User stored_user = m_user_db.GetUserById(user.UserId);
                if (stored_user == null)
                {
                    return SG3UserErrorEnum.UserNotFound;
                }
                if (!m_user_db.DeleteUser(user.UserId))
                {
                    return SG3UserErrorEnum.OtherError;
                }
                // The event is written only after the database reports success.
                AddUserDeletedEvent(client, stored_user);
                return SG3UserErrorEnum.NoError;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, exc.ToString());
                return SG3UserErrorEnum.OtherError;
            }
            finally
            {
                m_critical_section_users.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// A user who is no administrator may change only their own data, and not their role.
        /// </summary>
        public SG3UserErrorEnum UpdateUser(ISG3GuiClient client, ISG3User user)
        {
            if (user == null || String.IsNullOrEmpty(user.UserName))
            {
                return SG3UserErrorEnum.OtherError;
            }
            if (!m_critical_section_users.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return SG3UserErrorEnum.OtherError;
            }
            try
            {
                // The lookup comes before the authorization check, so an unknown id gives
                // UserNotFound whoever the client is.
                ISG3User stored_user = m_user_db.GetUserById(user.UserId);
                if (stored_user == null)
                {
                    return SG3UserErrorEnum.UserNotFound;
                }
                // Example: with authorization on, a client that is not an administrator, sending
                // its own id and its stored role, passes. The same client sending a different
                // role, or another user's id, or sending with a null client, gets
                // UserNotAuthorized.
                if (UserAuthorizationEnabled && !ClientIsAdmin(client) &&
                    (client == null || !client.UserId.Equals(user.UserId) || stored_user.UserRole != user.UserRole))
                {
                    return SG3UserErrorEnum.UserNotAuthorized;
                }
                ISG3User user_with_name = m_user_db.GetUserByName(user.UserName);
                // A name is a duplicate only if it belongs to another id, so a user who keeps
                // their own name passes.
                if (user_with_name != null && !user_with_name.UserId.Equals(user.UserId))
                {
                    return SG3UserErrorEnum.UserNameDuplicate;
                }
                return m_user_db.UpdateUser(CopyUser(user)) ? SG3UserErrorEnum.NoError : SG3UserErrorEnum.OtherError;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, exc.ToString());
                return SG3UserErrorEnum.OtherError;
            }
            finally
            {
                m_critical_section_users.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        public ISG3UserDictionary GetUserList(ISG3GuiClient client)
        {
            // The list is created before locking. A lock failure therefore returns an empty list,
            // which looks the same as having no users. An exception partway through returns the
            // users copied so far.
            ISG3UserDictionary user_list = new SG3UserDictionary();
            if (!m_critical_section_users.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return user_list;
            }
            try
            {
                foreach (ISG3User user in m_user_db.UserDictionary)
                {
                    user_list.Add(CopyUser(user));
                }
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, exc.ToString());
            }
            finally
            {
                m_critical_section_users.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
            return user_list;
        }

        public ISG3User GetUserByName(ISG3GuiClient client, string name)
        {
            // Returns null both when the lock fails and when no user has the name. There is no
            // catch here, so an exception reaches the caller after finally releases the lock.
            if (!m_critical_section_users.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return null;
            }
            try
            {
                ISG3User user = m_user_db.GetUserByName(name);
                return user == null ? null : CopyUser(user);
            }
            finally
            {
                m_critical_section_users.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        public ISG3User GetUserById(ISG3GuiClient client, Guid user_id)
        {
            if (!m_critical_section_users.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return null;
            }
            try
            {
                ISG3User user = m_user_db.GetUserById(user_id);
                return user == null ? null : CopyUser(user);
            }
            finally
            {
                m_critical_section_users.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Removes all users; each removal is written to the protocol.
        /// </summary>
        public SG3UserErrorEnum DisableUserAuthentication(ISG3GuiClient client)
        {
            if (!m_critical_section_users.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return SG3UserErrorEnum.OtherError;
            }
            try
            {
                // While authorization is off, any client may call this; it then succeeds with no
                // users to remove.
                if (UserAuthorizationEnabled && !ClientIsAdmin(client))
                {
                    return SG3UserErrorEnum.UserNotAuthorized;
                }
                // The users are listed before DisableUserAuth, so each protocol event below can
                // still name a user that is now removed.
                var removed_users = new System.Collections.Generic.List<ISG3User>(m_user_db.UserDictionary);
                if (!m_user_db.DisableUserAuth())
                {
                    return SG3UserErrorEnum.OtherError;
                }
                // The events are written only once all users are removed successfully; on failure
                // none is written.
                foreach (ISG3User user in removed_users)
                {
                    AddUserDeletedEvent(client, user);
                }
                return SG3UserErrorEnum.NoError;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, exc.ToString());
                return SG3UserErrorEnum.OtherError;
            }
            finally
            {
                m_critical_section_users.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        private bool ClientIsAdmin(ISG3GuiClient client)
        {
            if (client == null)
            {
                return false;
            }
            // The role comes from the database entry for the client's UserId, not from anything
            // the client carries. An unknown id counts as not an administrator.
            ISG3User client_user = m_user_db.GetUserById(client.UserId);
            return client_user != null && client_user.UserRole == SG3UserRoleTypeEnum.Administrator;
        }

        /// <summary>
        /// Written in the shape the GUI writes its user events: the user as element, the user
        /// name and the role description.
        /// </summary>
        private void AddUserDeletedEvent(ISG3GuiClient client, ISG3User user)
        {
            m_sg3_background_services.ProtocolManager.AddEvent(client, false, ElementTypeEnum.User, user.UserId,
                EventTypeEnum.UserDeleted, SG3ErrorCodeEnum.NoError, user.UserName,
                new SG3UserRole(user.UserRole).Description, false, true);
        }

        /// <summary>
        /// Copies a user through its own WriteUserData/ReadUserData.
        /// </summary>
        private static ISG3User CopyUser(ISG3User user)
        {
            using (var stream = new MemoryStream())
            {
                // The writer is flushed before rewinding the stream, so every byte WriteUserData
                // produced is in the stream. Position 0 lets ReadUserData start at the first byte.
                // The copy holds only what WriteUserData writes.
                var writer = new BinaryWriter(stream);
                user.WriteUserData(writer);
                writer.Flush();
                stream.Position = 0;
                ISG3User copy = new SG3User();
                copy.ReadUserData(new BinaryReader(stream));
                return copy;
            }
        }
    }
}
