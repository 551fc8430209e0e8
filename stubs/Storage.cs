// Stand-in for XNA's Microsoft.Xna.Framework.Storage: one storage device, the folder SavedGames under the
// user's local application data folder ($XDG_DATA_HOME, else ~/.local/share), each container a subfolder.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string folder;

        StorageDevice(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Always true in this stub, unlike XNA, where it reports whether the device is still
        /// attached.
        /// </summary>
        public bool IsConnected { get { return true; } }

        /// <summary>
        /// Completes at once with no selector shown and never calls callback, unlike XNA, which
        /// invokes it when the operation finishes.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            return Task.FromResult(new StorageDevice(Path.Combine(data, "SavedGames")));
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Task.FromResult(new StorageContainer(Path.Combine(folder, displayName)));
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public Stream OpenFile(string file, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(Path.Combine(folder, file), mode, access, share);
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public string[] GetFileNames()
        {
            string[] names = Directory.GetFiles(folder);
            for (int i = 0; i < names.Length; i++)
                names[i] = Path.GetFileName(names[i]);
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(folder, file));
        }

        public void Dispose()
        {
        }
    }
}
