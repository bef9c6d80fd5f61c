// Stand-in for the Unity player: builds the main menu scene and the two prefabs that the
// scripts load, runs the frames, and takes typed commands in place of a mouse.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Player
{
	const float FrameTime = 0.02f;
	static GameObject _hovered;

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform);
		return child;
	}

	static Button AddButton(GameObject parent, string name, UnityAction onClick)
	{
		Button button = Child(parent, name).AddComponent<Button>();
		button.onClick.AddListener(onClick);
		return button;
	}

	static GameObject AppButtonPrefab()
	{
		GameObject app = new GameObject("App");
		app.AddComponent<RawImage>();
		AppButton appButton = app.AddComponent<AppButton>();
		app.AddComponent<Button>().onClick.AddListener(appButton.OnClick);
		EventTrigger trigger = app.AddComponent<EventTrigger>();
		trigger.pointerEnter.AddListener(() => appButton.Select(true));
		trigger.pointerExit.AddListener(() => appButton.Select(false));
		appButton._nameText = Child(app, "Name").AddComponent<Text>();
		appButton._progressValue = Child(app, "Progress").AddComponent<Text>();
		appButton._progressCircle = Child(app, "Circle").AddComponent<Image>();
		appButton._selectionFrame = Child(app, "Frame");
		appButton._selectionFrame.SetActive(false);
		appButton._activeButton = AddButton(app, "Active", appButton.OnSwitchActive);
		appButton._activeButton.gameObject.AddComponent<Image>();
		GameObject installing = Child(app, "Installing");
		appButton._install_indicator_icon = installing.AddComponent<Image>();
		appButton._install_indicator_icon.enabled = false;
		installing.AddComponent<Animator>().enabled = false;
		appButton._downloadIndicator = Child(app, "Download");
		return app;
	}

	static GameObject YesNoWindowPrefab()
	{
		GameObject window = new GameObject("YesNo");
		YesNoWindow yesNo = window.AddComponent<YesNoWindow>();
		yesNo._text = Child(window, "Text").AddComponent<Text>();
		AddButton(window, "Yes", yesNo.OnYes);
		AddButton(window, "No", yesNo.OnNo);
		return window;
	}

	public static GameObject Scene(string serverUrl)
	{
		Application.streamingAssetsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");
		Resources.prefabs["mainMenu/appButtonPrefab"] = AppButtonPrefab;
		Resources.prefabs["mainMenu/yesNoWindow"] = YesNoWindowPrefab;
		GameObject canvas = new GameObject("Canvas");
		UIController ui = canvas.AddComponent<UIController>();
		ui._serverUrl = serverUrl;
		ui._spriteActive = new Sprite { name = "active" };
		ui._spriteInactive = new Sprite { name = "inactive" };
		ui._appsContent = Child(canvas, "Apps").transform;
		AddButton(canvas, "Exhibition", () => ui.OnExhibitionMode(!ui.InExhibitionMode()));
		GameObject video = Child(canvas, "Video");
		video.AddComponent<VideoPlayer>().length = 3;
		VideoController videoController = video.AddComponent<VideoController>();
		videoController.thisCV = video.AddComponent<CanvasGroup>();
		AddButton(video, "Close", videoController.CloseVideo);
		AddButton(canvas, "Play", videoController.OpenVideo);
		Engine.Frame(FrameTime);
		// Unity sends the focus at start too.
		Engine.Broadcast("OnApplicationFocus", true);
		return canvas;
	}

	// Each step of the path is a child's name or its place, from 0.
	public static GameObject Find(GameObject root, string path)
	{
		Transform found = root.transform;
		foreach (string step in path.Split('/'))
		{
			found = int.TryParse(step, out int place) ? found.children.ElementAtOrDefault(place) : found.children.Find(child => child.gameObject.name == step);
			if (found == null)
				return null;
		}
		return found.gameObject;
	}

	/// <summary>
	/// A real click returns at once, but this one then runs frames until no coroutine is left, so
	/// an install started by the click has finished when it returns.
	/// </summary>
	public static void Click(GameObject root, string path)
	{
		Button button = Find(root, path)?.GetComponent<Button>();
		if (button != null && button.gameObject.activeInHierarchy && button.interactable)
			button.onClick.Invoke();
		else
			Console.WriteLine("nothing to click at " + path);
		while (Engine.Busy)
			Engine.Frame(FrameTime);
	}

	public static void Hover(GameObject root, string path)
	{
		_hovered?.GetComponent<EventTrigger>()?.pointerExit.Invoke();
		_hovered = Find(root, path);
		_hovered?.GetComponent<EventTrigger>()?.pointerEnter.Invoke();
	}

	/// <summary>
	/// Unlike Unity's varying frame time, every frame here lasts 0.02 s, so 4 seconds gives about
	/// 200 frames.
	/// </summary>
	public static void Run(float seconds)
	{
		for (float time = 0; time < seconds; time += FrameTime)
			Engine.Frame(FrameTime);
	}

	static void Print(GameObject gameObject, string indent)
	{
		string line = indent + gameObject.name;
		foreach (Component component in gameObject.components)
			line += component switch
			{
				Text text => $" \"{text.text}\"",
				Image image when image.sprite != null => " " + image.sprite.name,
				RawImage image => (image.color.a < 1 ? " alpha " + image.color.a : "") + (image.texture != null ? $" image {image.texture.width}x{image.texture.height}" : ""),
				Button button when !button.interactable => " busy",
				CanvasGroup group => " alpha " + group.alpha,
				VideoPlayer video when video.isPlaying => " playing",
				_ => ""
			};
		Console.WriteLine(line + (gameObject.activeSelf ? "" : " hidden"));
		if (gameObject.activeSelf)
			foreach (Transform child in gameObject.transform.children)
				Print(child.gameObject, indent + "  ");
	}

	// Player.exe SERVER_URL [DATA_FOLDER]
	static void Main(string[] args)
	{
		Application.persistentDataPath = Path.GetFullPath(args.Length > 1 ? args[1] : "data");
		GameObject canvas = Scene(args[0]);
		Print(canvas, "");
		for (string line; (line = Console.ReadLine()) != null;)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 2);
			if (words[0] == "click")
				Click(canvas, words[1]);
			else if (words[0] == "hover")
				Hover(canvas, words[1]);
			else if (words[0] == "focus")
				Engine.Broadcast("OnApplicationFocus", true);
			else if (words[0] == "wait")
				Run(float.Parse(words[1], CultureInfo.InvariantCulture));
			Print(canvas, "");
		}
	}
}
