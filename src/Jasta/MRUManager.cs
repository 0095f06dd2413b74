using System;
using System.Collections;
using Microsoft.Win32;

namespace Jasta
{
	/// <summary>
	/// List of the most recently used files, newest first, kept in the registry under
	/// HKCU\registryPath\MRU.
	/// </summary>
	public class MRUManager
	{
		/// <summary>
		/// Older files drop off the end of the list.
		/// </summary>
		private const int maxFiles = 10;
		private ArrayList files = new ArrayList();
		private string registryKey;

		/// <summary>
		/// Loads the list of files kept under HKCU\registryPath\MRU.
		/// </summary>
		public void Initialize(IMRUClient owner, string registryPath)
		{
			this.registryKey = registryPath + "\\MRU";
			this.files.Clear();
			RegistryKey key = Registry.CurrentUser.OpenSubKey(this.registryKey);
			if (key != null)
			{
				for (int i = 0; i < maxFiles; i++)
				{
					string file = key.GetValue("File" + i) as string;
					if (file != null && file.Length > 0 && !this.files.Contains(file))
					{
						this.files.Add(file);
					}
				}
				key.Close();
			}
		}

		public int Count
		{
			get { return this.files.Count; }
		}

		/// <summary>
		/// The i-th file, 0 is the newest.
		/// </summary>
		public string Get(int i)
		{
			return (string)this.files[i];
		}

		/// <summary>
		/// Puts the file at the top of the list (once) and saves the list.
		/// </summary>
		public void Add(string path)
		{
			this.files.Remove(path);
			this.files.Insert(0, path);
			if (this.files.Count > maxFiles)
			{
				this.files.RemoveRange(maxFiles, this.files.Count - maxFiles);
			}
			this.Save();
		}

		/// <summary>
		/// Takes the file off the list and saves the list.
		/// </summary>
		public void Remove(string path)
		{
			this.files.Remove(path);
			this.Save();
		}

		private void Save()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(this.registryKey);
			for (int i = 0; i < maxFiles; i++)
			{
				if (i < this.files.Count)
				{
					key.SetValue("File" + i, this.files[i]);
				}
				else
				{
					key.DeleteValue("File" + i, false);
				}
			}
			key.Close();
		}
	}
}
