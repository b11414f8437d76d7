/*
 * Declares an enumerable user collection that can be searched by name or id. It can check whether
 * a name or id is in use, and it supports removal by id, adding, clearing and a count.
 */
using System;
using System.Collections.Generic;

namespace Lorlelio.SmartGraph3.BusinessLayer.User.Model
{
    public interface ISG3UserDictionary : IEnumerable<ISG3User>
    {
        bool UserNameInUse(string name);
        bool UserIdInUse(Guid id);

        ISG3User GetUserByName(string name);
        ISG3User GetUserById(System.Guid user_id);

        bool Remove(Guid user_id);
        bool Add(ISG3User user);

        void Clear();

        Int32 Count { get; }

    }
}
