/*
 * Wraps a file record together with the volume it belongs to. It lazily works out the file's path,
 * its availability, its shell icons and its thumbnails. The path, shell info, shell file and type
 * descriptor are each computed on first use and then cached. None of these caches is reset except
 * the shell file, which Dispose releases. Availability checks are not cached, so they reflect the
 * volume's state at each call.
 */
using System;
using System.Linq;
using System.Text;
using Misarel.Entities;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Media.Imaging;
using System.IO;
using Misarel.Entities.Documents;
using Misarel.Utils;
using Misarel.Utils.WinApi;


namespace Misarel.Model.Classes
{
	public class FileWrapper : EntityWrapper<Misarel.Entities.FileInformation>, IDisposable
	{
		public Misarel.Entities.FileInformation FileInformation { get { return Entity; } }


		#region File System

		private String _directoryName;
		public String DirectoryName
		{
			get
			{
				// The result is fixed on first read. If the volume was not ready at that moment,
				// only the bare folder name is kept, and it stays that way even after the volume
				// becomes ready.
				if (_directoryName == null)
				{
					Folder folder = FolderModel.GetById(FileInformation.FolderId);

					if (Volume.IsReady)
						_directoryName = FolderModel.GetFolderFullName(Volume, folder);

					else
						_directoryName = folder.Name;
				}

				return _directoryName;
			}
		}

		private String _fullName;
		public String FullName
		{
			get
			{
				if (_fullName == null)
				{
					// Built from the cached DirectoryName, so this carries whatever form that
					// first read produced.
					_fullName = Path.Combine(DirectoryName, FileInformation.Name);
				}

				return _fullName;
			}
		}

		public String Name
		{
			get
			{
				return FileInformation.Name;
			}
		}

		public String TypeName
		{
			get
			{
				return ShellFileInfo.TypeName;
			}
		}

		public DateTime LastTime
		{
			get
			{
				return FileInformation.LastWriteTime;
			}
		}

		public FileInfo GetFileInfo()
		{
			return new FileInfo(FullName);
		}
		
		public Boolean IsReady
		{
			get
			{
				// Evaluated fresh on every call. It is true only when the volume is ready and the
				// file exists at the computed path.
				return Volume.IsReady && GetFileInfo().Exists;
			}
		}

		public void Execute()
		{
			System.Diagnostics.Process.Start(FullName);
		}

		public String ToolTip
		{
			get
			{
				// Readiness is read once so the availability wording and the volume-name suffix
				// agree. The first line states availability and names the volume only when it is
				// ready; the second line gives the path.
				Boolean isReady = Volume.IsReady;

				StringBuilder sb = new StringBuilder("Файл ");

				if (!isReady)
					sb.Append("не ");

				sb.Append("доступен");

				if (isReady)
					sb.AppendFormat(" на диске {0}", Volume.Name);

				sb.AppendLine();
				sb.Append("Путь: ");
				sb.Append(FullName);

				return sb.ToString();
			}
		}

		#endregion

		#region Images and thumbnails

		private ShellFileInfo _shellFileInfo;
		public ShellFileInfo ShellFileInfo
		{
			get
			{
				if (_shellFileInfo == null)
					_shellFileInfo = FileTypeIcon.Instance.GetInfo(FileInformation);

				return _shellFileInfo;
			}
		}

		public BitmapSource BitmapSource16
		{
			get
			{
				return ShellFileInfo.SmallBitmapSource;
			}
		}

		public BitmapSource BitmapSource32
		{
			get
			{
				return ShellFileInfo.LargeBitmapSource;
			}
		}

		/// <summary>
		/// Overload for thumbnail sources that yield a GDI bitmap, converted here to a WPF
		/// BitmapSource. A missing shell file or a null bitmap yields null.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapSource GetBitmapSource(Func<ShellThumbnail, System.Drawing.Bitmap> getBitmapFunc)
		{
			ShellFile shellFile = GetShellFile();

			if (shellFile != null)
			{
				System.Drawing.Bitmap bitmap = getBitmapFunc(shellFile.Thumbnail);

				if (bitmap != null)
					return BitmapHelper.CreateBitmapSourceFromBitmap(bitmap, null);
			}

			return null;
		}

		private System.Windows.Media.Imaging.BitmapSource GetBitmapSource(Func<ShellThumbnail, System.Windows.Media.Imaging.BitmapSource> getBitmapFunc)
		{
			ShellFile shellFile = GetShellFile();

			if (shellFile != null)
			{
				return getBitmapFunc(shellFile.Thumbnail);
			}

			return null;
		}

		public System.Windows.Media.Imaging.BitmapSource BitmapSource96
		{
			get
			{
				// Fallback chain: BitmapSource256 falls back to 96, which falls back to the
				// 32-pixel shell icon. So a size is still returned when no thumbnail can be made.
				return GetBitmapSource(t => t.MediumBitmapSource)
					?? BitmapSource32;
			}
		}

		public System.Windows.Media.Imaging.BitmapSource BitmapSource256
		{
			get
			{
				return GetBitmapSource(t => t.LargeBitmapSource) ?? BitmapSource96;
			}
		}

		private ShellFile _shellFile;
		public ShellFile GetShellFile()
		{
			// The shell file is opened only when the volume is ready and the file exists. While it
			// stays null, every call retries the check.
			if (_shellFile == null)
				if (Volume.IsReady)
				{
					FileInfo info = GetFileInfo();
					if (info.Exists)
					{
						_shellFile = ShellFile.FromFilePath(info.FullName);
					}
				}

			return _shellFile;
		}

		#endregion

		#region File type

		private FileTypeWrapper _typeDescriptor;
		public FileTypeWrapper TypeDescriptor
		{
			get
			{
				if (_typeDescriptor == null)
				{
					_typeDescriptor = new FileTypeWrapper(this);
				}

				return _typeDescriptor;
			}
		}

		#endregion

		#region Disposing

		/// <summary>
		/// Finalizer path: Dispose releases the shell file if it was never disposed explicitly.
		/// </summary>
		~FileWrapper()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			if (_shellFile != null)
				_shellFile.Dispose();

			// Clearing the field lets a later GetShellFile call open the file again rather than
			// return a disposed object.
			_shellFile = null;

			GC.SuppressFinalize(this);
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			return FileInformation.Name;
		}

		#endregion

		#region Private members and constructors

		private Volume _volume;
		public Volume Volume
		{
			get { return _volume; }
			private set { _volume = value; }
		}

		public FileWrapper(FileInformation file, Volume volume)
			: base(file)
		{
			Volume = volume;

			// When no volume is supplied, it is looked up from the record's VolumeId, because the
			// path and readiness checks all go through Volume.
			if (Volume == null)
				Volume = VolumeModel.GetVolumeById(file.VolumeId);
		}

		#endregion
		
	}
}
