using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Ixrero.IO
{
    /// <summary>
    /// Named files kept in memory, saved to and loaded from the StorageContainer of the same name.
    /// The streams OpenFile returns belong to the container: callers never close them.
    /// </summary>
    public class FileContainer
    {
        /// <summary> The storage device last chosen, for all players (key -1) or per player. </summary>
        static Dictionary<int, StorageDevice> s_devices = new Dictionary<int, StorageDevice>();

        /// <summary>
        /// Keys are plain file names, which Load stores with Path.GetFileName.
        /// </summary>
        Dictionary<string, MemoryStream> m_files = new Dictionary<string, MemoryStream>();

        public FileContainer(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary> Opens a file as FileMode says; FileMode.Open on a missing file gives null. </summary>
        public Stream OpenFile(string name, FileMode mode)
        {
            MemoryStream file;
            // Only FileMode.Open fails on a missing file. OpenOrCreate and Append create an empty
            // one.
            if (!m_files.TryGetValue(name, out file) && mode == FileMode.Open)
                return null;
            // Create, CreateNew and Truncate always start a new stream, even when the file exists.
            // A stream handed out before keeps the old content and is no longer in the container.
            if (file == null || mode == FileMode.Create || mode == FileMode.CreateNew || mode == FileMode.Truncate)
                m_files[name] = file = new MemoryStream();
            // Every mode but Append rewinds to 0, so writing through OpenOrCreate overwrites from
            // the start without truncating.
            file.Position = mode == FileMode.Append ? file.Length : 0;
            return file;
        }

        /// <param name="overwrite"> Replace files already in the storage container (else saving one fails). </param>
        /// <param name="removeOthers"> Delete the storage container's files this container does not hold. </param>
        /// <param name="forceDeviceSelect"> Ask for the storage device again instead of using the last one chosen. </param>
        public void Save(bool overwrite, bool removeOthers, bool forceDeviceSelect)
        {
            Save(null, overwrite, removeOthers, forceDeviceSelect);
        }

        public void Save(PlayerIndex player, bool overwrite, bool removeOthers, bool forceDeviceSelect)
        {
            Save((PlayerIndex?)player, overwrite, removeOthers, forceDeviceSelect);
        }

        /// <param name="keepCurrent"> Keep the files in memory that the storage container does not have. </param>
        /// <param name="forceDeviceSelect"> Ask for the storage device again instead of using the last one chosen. </param>
        public void Load(bool keepCurrent, bool forceDeviceSelect)
        {
            Load(null, keepCurrent, forceDeviceSelect);
        }

        public void Load(PlayerIndex player, bool keepCurrent, bool forceDeviceSelect)
        {
            Load((PlayerIndex?)player, keepCurrent, forceDeviceSelect);
        }

        void Save(PlayerIndex? player, bool overwrite, bool removeOthers, bool forceDeviceSelect)
        {
            using (StorageContainer container = OpenContainer(player, forceDeviceSelect))
            {
                // When no device was chosen, nothing is saved and no error is raised.
                if (container == null)
                    return;

                if (removeOthers)
                {
                    foreach (string path in Directory.GetFiles(container.Path))
                        if (!m_files.ContainsKey(Path.GetFileName(path)))
                            File.Delete(path);
                }

                foreach (KeyValuePair<string, MemoryStream> file in m_files)
                {
                    // WriteTo copies the whole buffer whatever the stream's Position.
                    using (FileStream output = new FileStream(Path.Combine(container.Path, file.Key), overwrite ? FileMode.Create : FileMode.CreateNew))
                        file.Value.WriteTo(output);
                }
            }
        }

        void Load(PlayerIndex? player, bool keepCurrent, bool forceDeviceSelect)
        {
            using (StorageContainer container = OpenContainer(player, forceDeviceSelect))
            {
                if (container == null)
                    return;

                if (!keepCurrent)
                    m_files.Clear();

                foreach (string path in Directory.GetFiles(container.Path))
                {
                    MemoryStream file = new MemoryStream();
                    byte[] bytes = File.ReadAllBytes(path);
                    file.Write(bytes, 0, bytes.Length);
                    // A loaded file replaces the in-memory one of the same name, even with
                    // keepCurrent.
                    m_files[Path.GetFileName(path)] = file;
                }
            }
        }

        StorageContainer OpenContainer(PlayerIndex? player, bool forceDeviceSelect)
        {
            // -1 stands for no player. PlayerIndex values start at 0, so the keys never clash.
            int key = player.HasValue ? (int)player.Value : -1;
            StorageDevice device;
            if (forceDeviceSelect || !s_devices.TryGetValue(key, out device) || device == null || !device.IsConnected)
            {
                IAsyncResult result = player.HasValue ? Guide.BeginShowStorageDeviceSelector(player.Value, null, null) : Guide.BeginShowStorageDeviceSelector(null, null);
                // This blocks the calling thread until the selector closes. A cancelled choice
                // stores null, so the next call asks again.
                result.AsyncWaitHandle.WaitOne();
                s_devices[key] = device = Guide.EndShowStorageDeviceSelector(result);
            }
            return device == null ? null : device.OpenContainer(Name);
        }
    }
}
