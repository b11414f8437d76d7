/*
 * Moves a directory tree to a destination path and reports every failure, plus each move when
 * log_moves is set, through the protocol manager, with failures also written to the error log.
 * MoveDirectory creates the destination if needed and returns true at once when the source does
 * not exist. It then picks the move strategy by comparing the roots of both paths.
 * MoveDirectoryContents walks the tree: on the same root it moves whole subdirectories and files
 * with MoveTo; otherwise it creates each target subdirectory, recurses into it, and copies then
 * deletes each file. The first exception stops the walk and returns false, leaving already moved
 * items at the target.
 */
using System;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.AppConfig.Model;
using System.IO;

namespace Lorlelio.SmartGraph3.Helper
{
    internal class FileAndDirMover
    {
        /// <summary>
        /// Only its Client value is read, to tag every protocol event this class adds.
        /// </summary>
        private readonly IAppSettings m_app_settings;

        private IProtocolManager ProtocolManager { get; set; }

        public FileAndDirMover(IProtocolManager protocol_manager, IAppSettings app_settings)
        {
            ProtocolManager = protocol_manager;
            // this must be a ref ! not to be cloned !
            m_app_settings = app_settings;
        }

        /// <summary>
        /// Handles subdirectories first, then files, then deletes source_path itself, returning
        /// false on the first exception after logging it and adding an error event. The recursion
        /// passes the same flags down, except that merging into an existing directory on the same
        /// partition always passes fail_if_exists as false.
        /// </summary>
        private bool MoveDirectoryContents(string source_path, string destination_path, bool same_partition, bool fail_if_exists, bool log_moves)
        {
            DirectoryInfo source_dir = new DirectoryInfo(source_path);
            DirectoryInfo destination_dir = new DirectoryInfo(destination_path);

            // Declared outside the loops so each catch block can name the source and target pair
            // that was being handled when the exception happened.
            string source = "";
            string destination = "";

            foreach (DirectoryInfo dir in source_dir.GetDirectories())
            {
                try
                {

                    // The target is a plain string join with a backslash, e.g. destination D:\out
                    // and subdirectory logs give D:\out\logs.
                    destination = string.Concat(destination_dir.FullName, "\\", dir.Name);
                    source = dir.FullName;

                    // With fail_if_exists false, an existing target directory is kept. On the
                    // same partition it is merged here; across partitions, the recursion below
                    // merges into it.
                    if (Directory.Exists(destination))
                    {
                        if (fail_if_exists)
                        {
                            throw new IOException("directory already exists");
                        }
                        else if (same_partition && !MoveDirectoryContents(source, destination, true, false, log_moves))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (same_partition)
                        {
                            // On the same partition the whole subdirectory, with all its contents,
                            // is moved in one step, so no recursion follows for it.
                            dir.MoveTo(destination);
                        }

                        // After MoveTo the directory already exists and this call does nothing;
                        // across partitions it creates the empty target that the recursion below
                        // fills.
                        Directory.CreateDirectory(destination);


                        if (log_moves)
                        {
                            ProtocolManager.AddEvent(m_app_settings.Client, false, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.DirMoved, SG3ErrorCodeEnum.NoError, source_path, string.Format("{0} -> {1}", source, destination), false, true);
                        }
                    }
                }
                catch (Exception exc)
                {
                    ErrorLog.WriteLog(string.Concat(MethodBase.GetCurrentMethod().DeclaringType, ".", MethodBase.GetCurrentMethod().Name, "(): exception {0} copying directory {1} to {2}"), exc.ToString(), source, destination);

                    ProtocolManager.AddEvent(m_app_settings.Client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError, SG3ErrorCodeEnum.ErrorMovingDirectory, source_path, string.Format("{0} -> {1}{2}{3}", source, destination, Environment.NewLine, exc.Message), true, true);
                    return false;
                }

                // the same_partition copies the source dir only - and that only once
                // the recursion needs to be done recursively
                if (!same_partition)
                {
                    // Across partitions each target subdirectory, new or already existing, is
                    // filled by recursion, and that call ends by deleting the source subdirectory.
                    if (!MoveDirectoryContents(source, destination, false, fail_if_exists, log_moves))
                    {
                        return false;
                    }
                }
            }


            // file transfer
            foreach (FileInfo file in source_dir.GetFiles())
            {
                try
                {

                    destination = string.Concat(destination_dir.FullName, "\\", file.Name);
                    source = file.FullName;

                    // With fail_if_exists an existing target file is an error; without it the
                    // source file is left where it is and no event is logged.
                    if (File.Exists(destination))
                    {
                        if (fail_if_exists)
                        {
                            throw new IOException("file already exists");
                        }
                    }
                    else
                    {


                        if (same_partition)
                        {
                            file.MoveTo(destination);
                        }
                        else
                        {
                            // Across partitions a move is a copy followed by a delete; if the
                            // delete fails, the copy stays at the target and the method returns
                            // false.
                            file.CopyTo(destination);
                            file.Delete();
                        }

                        if (log_moves)
                        {
                            ProtocolManager.AddEvent(m_app_settings.Client, false, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileMoved, SG3ErrorCodeEnum.NoError, source_dir.FullName, string.Format("{0} -> {1}", source, destination), false, true);
                        }
                    }
                }
                catch (Exception exc)
                {
                    ErrorLog.WriteLog(string.Concat(MethodBase.GetCurrentMethod().DeclaringType, ".", MethodBase.GetCurrentMethod().Name, "(): exception {0} moving file {1} to {2}"), exc.ToString(), source, destination);

                    ProtocolManager.AddEvent(m_app_settings.Client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError, SG3ErrorCodeEnum.ErrorMovingFile, source_dir.FullName, string.Format("{0} -> {1}{2}{3}", source, destination, Environment.NewLine, exc.Message), true, true);

                    return false;
                }
            }

            // after all files have been copied let's delete the empty source dirs !
            // the same_partition moves the source dir only - and that only once
            // the recursion needs to be done recursively
            if (!same_partition)
            {

                // Runs across partitions only; a non-recursive Delete works only on an empty
                // directory, so any subdirectory still holding entries ends the method with false.
                foreach (DirectoryInfo dir in source_dir.GetDirectories())
                {
                    try
                    {
                        dir.Delete();
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.WriteLog(string.Concat(MethodBase.GetCurrentMethod().DeclaringType, ".", MethodBase.GetCurrentMethod().Name, "(): exception {0} deleting directory {1}"), exc.ToString(), dir.FullName);

                        ProtocolManager.AddEvent(m_app_settings.Client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError, SG3ErrorCodeEnum.ErrorDeletingDirectory, dir.FullName, exc.Message, true, true);
                        return false;
                    }
                }
            }

            // now remove the directory 
            try
            {
                // Non-recursive delete, so it succeeds only when no entry is left in source_path;
                // a file left behind because its target existed makes this throw and return false.
                Directory.Delete(source_path);
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(string.Concat(MethodBase.GetCurrentMethod().DeclaringType, ".", MethodBase.GetCurrentMethod().Name, "(): exception {0} deleting directory {1}"), exc.ToString(), source_path);

                ProtocolManager.AddEvent(m_app_settings.Client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError, SG3ErrorCodeEnum.ErrorDeletingDirectory, source_path, exc.Message, true, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Public entry point; a missing source counts as success, though the destination may
        /// already have been created by then.
        /// </summary>
        public bool MoveDirectory(string source_path, string destination_path, bool fail_if_exists, bool log_moves)
        {
            DirectoryInfo source_dir = new DirectoryInfo(source_path);

            if (!Directory.Exists(destination_path))
            {
                try
                {
                    Directory.CreateDirectory(destination_path);
                }
                catch (Exception exc)
                {
                    ErrorLog.WriteLog(string.Concat(MethodBase.GetCurrentMethod().DeclaringType, ".", MethodBase.GetCurrentMethod().Name, "(): exception {0} creating directory {1}"), exc.ToString(), destination_path);

                    ProtocolManager.AddEvent(m_app_settings.Client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.FileError, SG3ErrorCodeEnum.ErrorCreatingDirectory, destination_path, exc.Message, true, true);
                    return false;
                }
            }

            if (!Directory.Exists(source_path))
            {
                return true;
            }

            DirectoryInfo destination_dir = new DirectoryInfo(destination_path);

            // Same-partition mode needs both roots to match, e.g. C:\a and C:\b share C:\. The
            // comparison is ordinal and case-sensitive, so c:\ and C:\ count as different.
            return MoveDirectoryContents(source_dir.FullName, destination_dir.FullName, source_dir.Root.FullName.Equals(destination_dir.Root.FullName), fail_if_exists, log_moves);
        }
    }
}
