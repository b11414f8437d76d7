/*
 * Keeps the users in a dictionary keyed by their id. Lookups by id go straight to the dictionary,
 * while lookups by name scan every stored user and compare names ordinally, ignoring case. Add
 * runs both checks before inserting, so no two stored users share an id or a name that differs
 * only in case. Enumeration hands out the dictionary's values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.User.Implementation
{
    /// <summary>
    /// The users by id. User names are unique regardless of case.
    /// </summary>
    [Serializable]
    public class SG3UserDictionary : ISG3UserDictionary
    {
        private readonly Dictionary<Guid, ISG3User> m_users = new Dictionary<Guid, ISG3User>();

        public bool UserNameInUse(string name)
        {
            return GetUserByName(name) != null;
        }

        public bool UserIdInUse(Guid id)
        {
            return m_users.ContainsKey(id);
        }

        public ISG3User GetUserByName(string name)
        {
            // A null name finds no user, so UserNameInUse(null) is false and Add accepts a user
            // whose name is null.
            if (name == null)
                return null;
            // This is a linear scan, so its cost grows with the user count. It returns the first
            // match, and with unique names at most one can match.
            foreach (ISG3User user in m_users.Values)
            {
                // For example, "Admin" and "ADMIN" match here.
                if (string.Equals(user.UserName, name, StringComparison.OrdinalIgnoreCase))
                    return user;
            }
            return null;
        }

        public ISG3User GetUserById(Guid user_id)
        {
            ISG3User user;
            // An unknown id gives null instead of an exception.
            return m_users.TryGetValue(user_id, out user) ? user : null;
        }

        public bool Remove(Guid user_id)
        {
            // This is false when the id was not stored.
            return m_users.Remove(user_id);
        }

        /// <summary>
        /// Refuses null, an id already in use and a name already in use.
        /// </summary>
        public bool Add(ISG3User user)
        {
            // The null test comes first, so user.UserId is never read on a null user.
            if (user == null || UserIdInUse(user.UserId) || UserNameInUse(user.UserName))
                return false;
            // Dictionary.Add cannot hit a duplicate key here, because the id was checked just
            // above.
            m_users.Add(user.UserId, user);
            return true;
        }

        public void Clear()
        {
            m_users.Clear();
        }

        public int Count
        {
            get { return m_users.Count; }
        }

        public IEnumerator<ISG3User> GetEnumerator()
        {
            // Adding or removing users while this enumerator is in use makes the next MoveNext
            // throw InvalidOperationException.
            return m_users.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
