/*
 * Reads, writes and deletes files under Application.persistentDataPath. The constructor picks the
 * mode and registers the object in the matching static field. A cache instance roots at a "cache/"
 * subfolder, creates it, and records in _onDisk the file names known to exist. The plain instance
 * roots at the data folder itself and creates no set. IO failures during writes are reported to
 * the user and to RemoteSaves through HandleDiskFullException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Debug = ZENLANIX.Debug;

public class FCDiskUtility
{
	public static FCDiskUtility instanceCache;
	public static FCDiskUtility instance;

	private string _rootFolder;
	private bool _isCache;
	public HashSet<string> _onDisk;

    public FCDiskUtility(bool isCache)
	{
		_isCache = isCache;
		if (isCache)
		{
			instanceCache = this;
			_onDisk = new HashSet<string>();
			_rootFolder = string.Format("{0}/cache/", Application.persistentDataPath);
			CreateRootFolder();
		}
		else
		{
			instance = this;
			_rootFolder = string.Format("{0}/", Application.persistentDataPath);
		}
	}

	/// <summary>
	/// A cache file already recorded in _onDisk is not rewritten. Any IO failure shows an error,
	/// returns false, and leaves the file out of _onDisk; a failed write deletes what it wrote.
	/// </summary>
	public bool Add(string filename, byte[] bytes)
	{
		string fullPath = GetFullPath(filename);
		if (_isCache && _onDisk.Contains(filename))
		{
			return true;
		}
		bool useFile = true;
		try
		{
			string dirPath = System.IO.Path.GetDirectoryName(fullPath);
			if (!Directory.Exists(dirPath))
			{
				Directory.CreateDirectory(dirPath);
			}
		}
		catch (Exception ex)
		{
			useFile = false;
			HandleDiskFullException(ex, fullPath);
		}
		if (useFile)
		{
			FileInfo fileInfo = new FileInfo(fullPath);
			if (fileInfo == null)
			{
				Debug.LogError("FCCacheDisk: Add: get file info for writing failed: " + fullPath);
			}
			else
			{
				try
				{
					// An existing file is removed first, so File.Create starts from nothing.
					if (fileInfo.Exists)
					{
						fileInfo.Delete();
					}
				}
				catch (Exception ex2)
				{
					useFile = false;
					HandleDiskFullException(ex2, fullPath);
				}
			}
		}
		if (useFile)
		{
			try
			{
				using (FileStream fileStream = File.Create(fullPath))
				{
					fileStream.Write(bytes, 0, bytes.Length);
				}
			}
			catch (Exception ex3)
			{
				useFile = false;
				// A write cut short leaves a truncated file, which a later lookup would take as
				// cached.
				DeleteFile(filename);
				HandleDiskFullException(ex3, fullPath);
			}
		}
		if (useFile && _isCache)
		{
			_onDisk.Add(filename);
		}
		return useFile;
	}

	/// <summary>
	/// Checks the disk directly rather than _onDisk, and returns null when the file is missing.
	/// </summary>
	public byte[] Get(string filename)
	{
		string fullPath = GetFullPath(filename);
		if (DoesFileExist(fullPath))
		{
			return File.ReadAllBytes(fullPath);
		}
		return null;
	}

	/// <summary>
	/// A name already in _onDisk returns its path without a disk check. A file found on disk is
	/// added to the set, so later lookups skip the check.
	/// </summary>
	public string GetFullPathIfExists(string filename)
	{
		string fullPath = GetFullPath(filename);
		if (_onDisk.Contains(filename))
		{
			return fullPath;
		}
		if (this.DoesFileExist(fullPath))
		{
			_onDisk.Add(filename);
			return fullPath;
		}
		return null;
	}

	public void Delete(string filename)
	{
		DeleteFile(filename);
	}

	private void CreateRootFolder()
	{
		if (!Directory.Exists(GetFullPath(string.Empty)))
		{
			Directory.CreateDirectory(GetFullPath(string.Empty));
		}
	}

	/// <summary>
	/// Plain concatenation; the root ends with a slash, so "a/b.png" becomes the cache root
	/// followed by a/b.png.
	/// </summary>
	public string GetFullPath(string filename)
	{
		return string.Format("{0}{1}", _rootFolder, filename);
	}

	private bool DoesFileExist(string fullPath)
	{
		return File.Exists(fullPath);
	}

	/// <summary>
	/// Picks the message by searching the exception text for "Disk full". Other errors show the
	/// exception message, log it with extraInfo, and upload at most its first 200 characters.
	/// </summary>
	private void HandleDiskFullException(System.Exception ex, string extraInfo = null)
	{
		if (ex.ToString().Contains("Disk full"))
		{
			Brain.instance.ShowGenericErrorMessage("Error: Your device is out of storage space. Free up space on your device to enable GALDAVIASlots to load faster.", null, "OK");
			RemoteSaves.instance.UploadUserError("download_error", "device out of storage space", false);
		}
		else
		{
			Brain.instance.ShowGenericErrorMessage("Error: " + ex.Message, null, "Retry");
			Debug.Log(ex.ToString());
			if (extraInfo != null)
			{
				Debug.Log("ExtraInfo: " + extraInfo);
			}
			string exText = ex.ToString();
			RemoteSaves.instance.UploadUserError("disk_error", exText.Substring(0, Math.Min(200, exText.Length)), false);
		}
	}

	/// <summary>
	/// Drops the name from _onDisk before touching the file, so a failed delete still leaves the
	/// name out of the set.
	/// </summary>
	private void DeleteFile(string filename)
	{
		if (_isCache)
		{
			_onDisk.Remove(filename);
		}
		var fullName = GetFullPath(filename);
		if (File.Exists(fullName))
		{
			Debug.Log("deleting file: " + filename);
			File.Delete(fullName);
		}
	}

	/// <summary>
	/// Appends a placeholder file name and takes its directory, so the name is treated as a folder
	/// even without a trailing slash. The whole _onDisk set is cleared, not just this folder's
	/// entries, and the root is recreated in case it was the folder removed.
	/// </summary>
	public void DeleteDirectory(string filename)
	{
		var fullName = GetFullPath(filename + "/blah.txt");
		var dirName = System.IO.Path.GetDirectoryName(fullName);
		if (dirName.IsNotEmpty() && Directory.Exists(dirName))
		{
			try
			{
				Debug.Log("deleting dir: " + dirName);
				Directory.Delete(dirName, true);
			}
			catch (Exception ex)
			{
				Debug.LogErrorFormat("DeleteDirectory: failed deleting '{0}': {1}", dirName, ex.ToString());
			}

			if (_isCache)
			{
				_onDisk.Clear();
			}

			CreateRootFolder();
		}
	}
}
