// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not ship.
// It offers only the members the game calls, and keeps each container as a folder on disk
// under StandInSettings.DataRoot (setting PRINEFEN_SAVE_DIR). There is no device selector to
// show: the one device is chosen at once.
using System;
using System.IO;
using System.Threading.Tasks;
using Steamworks;

namespace Microsoft.Xna.Framework.Storage
{
	public sealed class StorageDevice
	{
		readonly string root;

		StorageDevice(string root)
		{
			this.root = root;
		}

		public bool IsConnected
		{
			get { return true; }
		}

		public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
		{
			return Begin(() => new StorageDevice(StandInSettings.DataRoot), callback);
		}

		public static StorageDevice EndShowSelector(IAsyncResult result)
		{
			return ((Task<StorageDevice>)result).Result;
		}

		public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
		{
			return Begin(() => new StorageContainer(Path.Combine(root, displayName)), callback);
		}

		public StorageContainer EndOpenContainer(IAsyncResult result)
		{
			return ((Task<StorageContainer>)result).Result;
		}

		static Task<T> Begin<T>(Func<T> work, AsyncCallback callback)
		{
			Task<T> task = Task.Run(work);
			if (callback != null)
				task.ContinueWith(t => callback(t));
			return task;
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

		public bool FileExists(string file)
		{
			return File.Exists(Path.Combine(folder, file));
		}

		public void DeleteFile(string file)
		{
			File.Delete(Path.Combine(folder, file));
		}

		public Stream CreateFile(string file)
		{
			return File.Create(Path.Combine(folder, file));
		}

		public Stream OpenFile(string file, FileMode fileMode)
		{
			return File.Open(Path.Combine(folder, file), fileMode);
		}

		public void Dispose()
		{
		}
	}
}
