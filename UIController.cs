/*
 * Lists the apps named in a server's apps.txt as tiles and installs each one from its NAME.zip.
 * Each time the window gains focus, OnApplicationFocus rereads the list, updating the server
 * version on a tile whose name it already has or adding a new tile. DownloadApp starts the Install
 * coroutine, which downloads the zip into the apps folder and unpacks it into a folder named after
 * the app, reporting each stage to the listener once a frame. OnExhibitionMode keeps the mode flag
 * and passes it to every tile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;

public class UIController : MonoBehaviour
{
	public Sprite _spriteActive;
	public Sprite _spriteInactive;
	public Transform _appsContent;
	// A folder or web address ending in /, holding apps.txt and NAME.zip for each app.
	public string _serverUrl;

	/// <summary>
	/// One tile per app name read from apps.txt; tiles are only ever added, so a name dropped from
	/// the list keeps its tile.
	/// </summary>
	private List<AppButton> _apps = new List<AppButton>();
	private bool _exhibitionMode;

	public static string GetAppsFolder()
	{
		return Application.persistentDataPath + "/Apps/";
	}

	public bool InExhibitionMode()
	{
		return _exhibitionMode;
	}

	public void OnExhibitionMode(bool enable)
	{
		_exhibitionMode = enable;
		foreach (AppButton app in _apps)
			app.OnExhibitionMode(enable);
	}

//    CallBacks

	void OnApplicationFocus(bool focus)
	{
		// apps.txt holds one "name;real name;version" a line.
		if (!focus)
			return;
		using (WebClient client = new WebClient())
		{
			// DownloadString blocks the main thread until the list arrives, and if it throws, the
			// method leaves before any tile changes.
			foreach (string line in client.DownloadString(_serverUrl + "apps.txt").Split('\n'))
			{
				string[] app = line.Trim().Split(';');
				// Lines with fewer than three fields are skipped, such as the empty one after a
				// final newline; extra fields are ignored.
				if (app.Length < 3)
					continue;
				AppButton appButton = _apps.Find(a => a.GetAppName() == app[0]);
				if (appButton != null)
					appButton.SetServerVersion(app[2]);
				else
					_apps.Add(AppButton.Create(this, _appsContent, app[0], app[1], app[2], Application.streamingAssetsPath + "/" + app[0] + ".png"));
			}
		}
	}

// Application buttons events
	public void DownloadApp(IInstallationListener listener, string name)
	{
		StartCoroutine(Install(listener, name));
	}

	private IEnumerator Install(IInstallationListener listener, string name)
	{
		string zip = GetAppsFolder() + name + ".zip";
		Directory.CreateDirectory(GetAppsFolder());
		listener.OnDownloadStart();
		int percent = 0;
		AsyncCompletedEventArgs download = null;
		using (WebClient client = new WebClient())
		{
			// The coroutine polls these two captured variables each frame; download turns non-null
			// once the download ends, whether it succeeded or failed.
			client.DownloadProgressChanged += (sender, e) => percent = e.ProgressPercentage;
			client.DownloadFileCompleted += (sender, e) => download = e;
			client.DownloadFileAsync(new Uri(_serverUrl + name + ".zip"), zip);
			while (download == null)
			{
				listener.OnDownloadProgress(percent);
				yield return null;
			}
		}
		listener.OnDownloadFinish();
		Exception error = download.Error;
		if (error == null)
		{
			listener.OnInstallStart();
			// Unzipping runs off the main thread so frames go on; an exception from it is wrapped
			// in an AggregateException, whose inner exception is taken below.
			Task unzip = Task.Run(() => ZipUtil.Unzip(zip, GetAppsFolder() + name));
			while (!unzip.IsCompleted)
			{
				listener.OnInstallProgress();
				yield return null;
			}
			listener.OnInstallFinish();
			error = unzip.Exception?.InnerException;
		}
		// The zip is removed whatever the outcome; File.Delete does not throw when the file is
		// missing.
		File.Delete(zip);
		if (error != null)
			listener.OnError(error.Message);
	}

	public void RemoveApp(string name)
	{
		// This is a recursive delete, and it throws if the app's folder does not exist.
		Directory.Delete(GetAppsFolder() + name, true);
	}

	public void OnOpenApplication(string path)
	{
		Process.Start(path);
	}
}
