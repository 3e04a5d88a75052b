// Stand-in for the Xbox 360 storage API (Microsoft.Xna.Framework.Storage of XNA 3.1), which
// MonoGame DesktopGL lacks: the members MiniGolf calls, and no more.
//
// There is one storage device: a folder on disk, the "root". A container is the real folder
// <root>/<titleName>, created when it is opened; the game does its own file I/O with System.IO on
// Path.Combine(container.Path, ...).
// The root is the environment variable MINIGOLF_STORAGE_DIR if it is set (tests point it at a
// temporary folder), else <LocalApplicationData>/MiniGolf/Storage (on Linux ~/.local/share/...), or
// <home>/MiniGolf/Storage if the system names no LocalApplicationData folder. It is read each time the
// storage device selector runs (Guide.BeginShowStorageDeviceSelector).

using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
	/// <summary>The one storage device: a root folder.</summary>
	public sealed class StorageDevice
	{
		/// <summary>Environment variable that overrides the root folder.</summary>
		public const string RootFolderVariable = "MINIGOLF_STORAGE_DIR";

		internal StorageDevice(string rootFolder)
		{
			RootFolder = rootFolder;
		}

		internal string RootFolder { get; private set; }

		/// <summary>True while the root folder exists or can be created.</summary>
		public bool IsConnected
		{
			get
			{
				try
				{
					Directory.CreateDirectory(RootFolder);
					return true;
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException
					|| e is ArgumentException || e is NotSupportedException)
				{
					return false;
				}
			}
		}

		/// <summary>Opens (and creates) the container folder <c>&lt;root&gt;/&lt;titleName&gt;</c>.</summary>
		public StorageContainer OpenContainer(string titleName)
		{
			if (string.IsNullOrEmpty(titleName))
			{
				throw new ArgumentException("A title name is needed.", "titleName");
			}
			if (titleName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 || titleName == "." || titleName == "..")
			{
				throw new ArgumentException("The title name must be a plain folder name.", "titleName");
			}
			string path = System.IO.Path.Combine(RootFolder, titleName);
			Directory.CreateDirectory(path);
			return new StorageContainer(path);
		}

		internal static string ResolveRootFolder()
		{
			string root = Environment.GetEnvironmentVariable(RootFolderVariable);
			if (!string.IsNullOrEmpty(root))
			{
				return System.IO.Path.GetFullPath(root);
			}
			string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			if (string.IsNullOrEmpty(baseFolder))
			{
				baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			}
			if (string.IsNullOrEmpty(baseFolder))
			{
				baseFolder = AppContext.BaseDirectory;
			}
			return System.IO.Path.Combine(baseFolder, "MiniGolf", "Storage");
		}
	}

	/// <summary>An open container: a real folder.</summary>
	public sealed class StorageContainer : IDisposable
	{
		internal StorageContainer(string path)
		{
			Path = path;
		}

		/// <summary>Full path of the container folder.</summary>
		public string Path { get; private set; }

		/// <summary>
		/// Closes the container. The game writes its files itself, synchronously, so there is nothing
		/// to flush; Path stays readable afterwards.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
