// Stands in for XNA 3.1's Microsoft.Xna.Framework.Storage: a storage device that is always connected,
// whose containers are real writable folders under the user's data folder, one per title name
// (<LocalApplicationData>/SavedGames/<title>/AllPlayers or /PlayerN).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        PlayerIndex? m_player;

        internal StorageDevice(PlayerIndex? player)
        {
            m_player = player;
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(titleName, m_player);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string titleName, PlayerIndex? player)
        {
            TitleName = titleName.Replace('\\', '/');
            Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SavedGames", TitleName, player.HasValue ? "Player" + ((int)player.Value + 1) : "AllPlayers");
            Directory.CreateDirectory(Path);
        }

        public string TitleName { get; private set; }
        public string Path { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
