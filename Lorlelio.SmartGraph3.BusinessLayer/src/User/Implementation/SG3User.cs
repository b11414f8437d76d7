using System;
using System.Collections.Generic;
using System.IO;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.User.Implementation
{
    /// <summary>
    /// A program user: name, e-mail, salted password hash (SG3PasswordHasher), role, and the
    /// devices the user may see when DeviceAssignmentActive is set.
    /// </summary>
    [Serializable]
    public class SG3User : ISG3User
    {
        private readonly List<Guid> m_assigned_devices = new List<Guid>();

        public SG3User()
        {
            UserName = "";
            Email = "";
            PasswordHash = "";
            UserRole = SG3UserRoleTypeEnum.Unknown;
        }

        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public SG3UserRoleTypeEnum UserRole { get; set; }
        public bool DeviceAssignmentActive { get; set; }

        /// <summary>
        /// Order: id, name, e-mail, password hash, role, assignment flag, device count, device ids.
        /// ReadUserData reads the same order.
        /// </summary>
        public void WriteUserData(BinaryWriter writer)
        {
            writer.Write(UserId.ToByteArray());
            writer.Write(UserName ?? "");
            writer.Write(Email ?? "");
            writer.Write(PasswordHash ?? "");
            writer.Write((int)UserRole);
            writer.Write(DeviceAssignmentActive);
            writer.Write(m_assigned_devices.Count);
            foreach (Guid device_id in m_assigned_devices)
            {
                writer.Write(device_id.ToByteArray());
            }
        }

        public void ReadUserData(BinaryReader reader)
        {
            UserId = new Guid(reader.ReadBytes(16));
            UserName = reader.ReadString();
            Email = reader.ReadString();
            PasswordHash = reader.ReadString();
            UserRole = (SG3UserRoleTypeEnum)reader.ReadInt32();
            DeviceAssignmentActive = reader.ReadBoolean();
            int count = reader.ReadInt32();
            if (count < 0)
                throw new InvalidDataException("negative device count in user data");
            m_assigned_devices.Clear();
            for (int i = 0; i < count; i++)
            {
                m_assigned_devices.Add(new Guid(reader.ReadBytes(16)));
            }
        }

        public void ClearAssignedDevices()
        {
            m_assigned_devices.Clear();
        }

        /// <summary>
        /// True for a listed device, and for every device while DeviceAssignmentActive is off.
        /// </summary>
        public bool DeviceIsAssigned(Guid device_id)
        {
            // Without an active assignment the user is not limited to some devices.
            return !DeviceAssignmentActive || m_assigned_devices.Contains(device_id);
        }

        public void AddDevice(Guid device_id)
        {
            if (!m_assigned_devices.Contains(device_id))
                m_assigned_devices.Add(device_id);
        }

        public void DeleteDevice(Guid device_id)
        {
            m_assigned_devices.Remove(device_id);
        }

        public override string ToString()
        {
            return UserName;
        }
    }
}
