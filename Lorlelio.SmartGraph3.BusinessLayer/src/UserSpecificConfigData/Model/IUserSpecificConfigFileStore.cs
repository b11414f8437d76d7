/*
 * Declares per-user config file storage: checking whether a named file exists, writing its bytes,
 * and reading them back through a ref array.
 */
using System;

using Lorlelio.SmartGraph3.BusinessLayer.User.Model;


namespace Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model
{
    public interface IUserSpecificConfigFileStore
    {
        bool ConfigFileExists(ISG3User user, String filename);
        bool WriteConfigFile(ISG3User user, String filename, byte[] content);
        bool ReadConfigFile(ISG3User user, String filename, ref byte[] content);
    }
}
