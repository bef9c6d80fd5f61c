/*
 * A menu tile for one app. Create builds it from a prefab, and the tile then looks in the app's
 * folder for an executable and an optional version file, showing either a launchable tile or a
 * dimmed one with a download indicator. Clicks are passed to the UIController, which downloads the
 * app, reinstalls it when the local version differs from the server version, or launches the
 * executable it found. The installation callbacks drive the progress text and spinner, and both a
 * finished install and regained focus rerun the folder check. Only that check sets _isInstaled and
 * _version.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AppButton : MonoBehaviour, IInstallationListener
{
	private UIController _ui;
	
	public Text _progressValue;
	public Image _progressCircle;
	public Text _nameText;
	public GameObject _selectionFrame;
	public Button _activeButton;
    public Image _install_indicator_icon;
    public GameObject _downloadIndicator;

    private Button _button;
	private RawImage _image;

	private string      _name;
	private string      _realname;
	private string      _version;
	private string      _serverVersion;
	private bool        _isInstaled;
	private bool		_isActive = true;
	private string      _executableFilePath;

	/// <summary>
	/// The prefab must carry AppButton, RawImage and Button components, with its serialized fields
	/// wired. The preview is loaded only if the file exists, and LoadImage replaces the 250x140
	/// size with the image's own size.
	/// </summary>
	public static AppButton Create(UIController ui, Transform parent, string appName, string realName, string serverVersion, string previewImage)
	{
		AppButton appButton = (Instantiate(Resources.Load("mainMenu/appButtonPrefab"), parent) as GameObject).GetComponent<AppButton>();
		appButton._ui = ui;
		appButton._name = appName;
		appButton._realname = realName;
		appButton._serverVersion = serverVersion;

		appButton._image = appButton.GetComponent<RawImage>();
		appButton._button = appButton.GetComponent<Button>();

		appButton._progressValue.gameObject.SetActive(false);
		if (File.Exists(previewImage))
		{
			Texture2D tex = new Texture2D(250, 140);
			tex.LoadImage(File.ReadAllBytes(previewImage));
			appButton._image.texture = tex;
		}

		// This must run after _ui and _name are assigned, because the check reads the apps folder
		// path and the exhibition mode from them.
		appButton.CheckLaunchability();

        return appButton;
    }

	public string GetAppName()
	{
		return _name;
	}

	public string GetAppRealName()
	{
		return _realname;
	}

	public void SetServerVersion(string version)
	{
		_serverVersion = version;
	}

	public void Select(bool selected)
	{
		_selectionFrame.SetActive(selected);
	}
	public void OnExhibitionMode(bool enable)
	{
		// The tile is hidden only when exhibition mode is on and the app is either not installed
		// or switched inactive. For example, an installed but inactive app with enable true gives
		// visibility false, so the tile is hidden; with enable false every tile shows.
		bool visibility = ( _isInstaled && _isActive );
		gameObject.SetActive(visibility ? true :!enable);
		_nameText.text = _realname + ( enable ? "" : (" " + _version) );
		_activeButton.gameObject.SetActive(!enable);
	}

	/// <summary>
	/// An app counts as installed only when a .exe exists in its folder. Uninstalled tiles are
	/// drawn at 40% alpha with the download indicator shown.
	/// </summary>
	private void CheckLaunchability()
	{
		_executableFilePath = GetExecutableFilePath();
		_isInstaled = _executableFilePath != null;
		_nameText.text = _realname;
		_activeButton.gameObject.SetActive(_isInstaled);
		if (_isInstaled)
		{
			_nameText.text += ( _ui.InExhibitionMode() ? "" : (" " + _version) );
			_image.color = Color.white;
            _downloadIndicator.SetActive(false);
        }
		else
		{
            _image.color = new Color(1f, 1f, 1f, 0.4f);
            _downloadIndicator.SetActive(true);
		}
	}

	private string GetExecutableFilePath()
	{
		// The folder name is appended directly, with no separator added.
		string path = UIController.GetAppsFolder() + _name;
		if (Directory.Exists(path))
		{
			DirectoryInfo info = new DirectoryInfo(path);
			FileInfo[] fileInfo = info.GetFiles("*.exe");
			if (fileInfo.Length != 0)
			{
				string versionFile = path + "/version.dat";
				if (File.Exists(versionFile))
				{
					// If version.dat is missing, _version keeps its earlier value, which is null
					// on the first check. OnClick then sees a mismatch with any non-null server
					// version.
					_version = File.ReadAllText(versionFile);
				}
				// When the folder holds several .exe files, the first one GetFiles returns is
				// used.
				return fileInfo[0].FullName;
			}
		}
		return null;
	}

//    >>>>>>>>>>>>>> Animations

	public void OnDownloadStart()
	{
		_image.color = new Color(1f, 1f, 1f, 0.4f);
		_activeButton.gameObject.SetActive(false);
		_button.interactable = false; 
		_progressValue.gameObject.SetActive(true);
		_progressValue.text = "0";
        _downloadIndicator.SetActive(false);
    }
	public void OnDownloadProgress(int value)
	{
		_image.color = new Color(1f, 1f, 1f, 0.4f);
		// The spinner turns by frame time times 360 degrees on each report, so it makes one turn
		// per second only when this is called once per frame.
		_progressCircle.transform.Rotate(0, 0, -Time.deltaTime * 360);
		_progressValue.text = value.ToString();
        _downloadIndicator.SetActive(false);
    }
	public void OnDownloadFinish()
	{
		_progressValue.gameObject.SetActive(false);
		_button.interactable = true;
        _downloadIndicator.SetActive(false);
    }

	public void OnInstallStart()
	{
		_button.interactable = false; 
		_progressValue.gameObject.SetActive(true);
		_progressValue.text = "";
		_install_indicator_icon.enabled = true;
		_install_indicator_icon.GetComponent<Animator>().enabled = true;
        _downloadIndicator.SetActive(false);
    }
	public void OnInstallProgress()
	{
		_image.color = new Color(1f, 1f, 1f, 0.4f);
		_progressCircle.transform.Rotate(0, 0, -Time.deltaTime * 360);
		_progressValue.text = "";
	}
	public void OnInstallFinish()
	{
		_progressValue.gameObject.SetActive(false);
		_button.interactable = true;
		_install_indicator_icon.enabled = false;
		_install_indicator_icon.GetComponent<Animator>().enabled = false;
		// The recheck picks up the new executable path and version before the active toggle is
		// shown again.
		CheckLaunchability();
        _downloadIndicator.SetActive(false);
        _activeButton.gameObject.SetActive(true);

    }

	public void OnError(string error)
	{
	}

//    CallBacks

	void OnApplicationFocus(bool focus)
    {
		if (focus)
		{
			CheckLaunchability();
		}
    }
	void OnDestroy()
    {
    }

// Application buttons events
	void InstalApp()
	{
		_ui.DownloadApp(this, _name);
	}
	void RemoveApp()
	{
		_ui.RemoveApp(_name);
	}
	void OpenApp()
	{
		_ui.OnOpenApplication(_executableFilePath);
	}

	public void OnSwitchActive()
	{
		// Only the flag and sprite change here; the tile's visibility follows at the next
		// OnExhibitionMode call.
		_isActive = !_isActive;
		_activeButton.image.sprite = _isActive ? _ui._spriteActive : _ui._spriteInactive;
	}

	public void OnClick()
	{
		if(!_isInstaled)
			CheckLaunchability(); //Sometimes it does not work. No idea why.
		
		if (!_isInstaled)
		{
			// Declining does nothing, so the tile stays uninstalled.
			YesNoWindow.Create(_ui.transform, "Do you want to download and install this app?", ()=> { InstalApp(); }, null);
		}
		else if( (!_ui.InExhibitionMode()) && _version != _serverVersion )
		{
			// Accepting removes the app and downloads it again; declining launches the version
			// already installed.
			YesNoWindow.Create(_ui.transform, $"New version of {_realname} is available.\n Do you want to install it now?",  ()=> { RemoveApp(); InstalApp(); }, ()=> { OpenApp(); } );
		}
		else
		{
			OpenApp();
		}
	}

}
