/*
 * Declares a user record with id, name, email, password hash and role, which is written to and
 * read from binary streams. It also holds a set of assigned device ids, switched by
 * DeviceAssignmentActive, which can be cleared, tested, added to and removed from.
 */
using System;
using System.IO;

namespace Lorlelio.SmartGraph3.BusinessLayer.User.Model
{
    public interface ISG3User
    {
        Guid UserId { get; set; }
        string UserName { get; set; }
        string Email { get; set; }
        string PasswordHash { get; set; }
        SG3UserRoleTypeEnum UserRole { get; set; }

        void WriteUserData(BinaryWriter writer);
        void ReadUserData(BinaryReader reader);

        bool DeviceAssignmentActive { get; set; }
        void ClearAssignedDevices();
        bool DeviceIsAssigned(Guid device_id);
        void AddDevice(Guid device_id);
        void DeleteDevice(Guid device_id);
    }
}
