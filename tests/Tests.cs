using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class ZipUtilTests
{
	/// <summary>
	/// A new folder with a random name under the system temp folder.
	/// </summary>
	public static string Temp() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

	readonly string _dir = Temp();

	[Fact]
	public void ZipThenUnzipIntoNewFolders()
	{
		File.WriteAllText(_dir + "/a.txt", "a");
		ZipUtil.Zip(_dir + "/new/a.zip", _dir + "/a.txt");
		// Neither new nor out/a exists beforehand, so Zip and Unzip must create their target
		// folders.
		ZipUtil.Unzip(_dir + "/new/a.zip", _dir + "/out/a");
		Assert.Equal("a", File.ReadAllText(_dir + "/out/a/a.txt"));
	}

	[Fact]
	public void EscapingEntryExtractsNothing()
	{
		using (var zip = new Ionic.Zip.ZipFile())
		{
			zip.AddEntry("ok.txt", "ok");
			zip.AddEntry("../x", "x");
			zip.Save(_dir + "/bad.zip");
		}
		Assert.Throws<IOException>(() => ZipUtil.Unzip(_dir + "/bad.zip", _dir + "/out"));
		// GetFileSystemEntries throws on a missing folder, so Unzip must have created out while
		// writing neither entry, not even ok.txt.
		Assert.Empty(Directory.GetFileSystemEntries(_dir + "/out"));
	}
}

public class LauncherTests : IDisposable
{
	readonly string _server = ZipUtilTests.Temp() + "/", _data = ZipUtilTests.Temp(), _demo;
	readonly GameObject _canvas;

	public LauncherTests()
	{
		_demo = _data + "/Apps/Demo/";
		File.WriteAllText(_server + "apps.txt", "Demo;Demo Game;1.0\nLost;Lost App;2.0\n");
		File.Copy(AppDomain.CurrentDomain.BaseDirectory + "/../../../../stubs/server/Demo.zip", _server + "Demo.zip");
		Application.persistentDataPath = _data;
		// AbsoluteUri turns the folder path into a file: URI, which keeps the trailing slash that
		// the server address needs.
		_canvas = Player.Scene(new Uri(_server).AbsoluteUri);
	}

	public void Dispose() => UnityEngine.Object.Destroy(_canvas);

	GameObject Find(string path) => Player.Find(_canvas, path);
	string Text(string path) => Find(path).GetComponent<Text>().text;
	void Click(params string[] paths) => Array.ForEach(paths, path => Player.Click(_canvas, path));

	bool Opened()
	{
		// Process.Start returns before the started app runs, so this waits up to 100 × 100 ms = 10
		// s for Demo to write opened.txt.
		for (int i = 0; i < 100 && !File.Exists(_demo + "opened.txt"); i++)
			Thread.Sleep(100);
		return File.Exists(_demo + "opened.txt");
	}

	[Fact]
	public void ListsTheServersApps()
	{
		Assert.Equal("Demo Game", Text("Apps/0/Name"));
		Assert.Equal("Lost App", Text("Apps/1/Name"));
		Assert.Equal(0.4f, Find("Apps/1").GetComponent<RawImage>().color.a);
		Assert.NotNull(Find("Apps/0").GetComponent<RawImage>().texture);
		Assert.Null(Find("Apps/1").GetComponent<RawImage>().texture);
	}

	[Fact]
	public void InstallsOnYesThenOpens()
	{
		Click("Apps/0", "YesNo/No");
		Assert.False(Directory.Exists(_demo));
		Click("Apps/0", "YesNo/Yes");
		Assert.Equal("Demo Game 1.0", Text("Apps/0/Name"));
		Assert.True(Find("Apps/0/Active").activeSelf);
		Click("Apps/0");
		Assert.True(Opened());
	}

	[Fact]
	public void FocusRereadsServerAndDisk()
	{
		Click("Apps/0", "YesNo/Yes");
		File.WriteAllText(_server + "apps.txt", "Demo;Demo Game;2.0");
		Engine.Broadcast("OnApplicationFocus", true);
		Click("Apps/0");
		Assert.StartsWith("New version of Demo Game", Text("YesNo/Text"));
		Click("YesNo/No");
		Assert.True(Opened());
		Click("Apps/0", "YesNo/Yes");
		// The test expects the reinstall to clear the old folder, so opened.txt is gone while
		// Demo.exe is back.
		Assert.False(File.Exists(_demo + "opened.txt"));
		Assert.True(File.Exists(_demo + "Demo.exe"));
		Directory.Delete(_demo, true);
		Engine.Broadcast("OnApplicationFocus", true);
		Assert.Equal("Demo Game", Text("Apps/0/Name"));
	}

	[Fact]
	public void FailedDownloadLeavesClickableTile()
	{
		// Lost.zip is not on the server, so the download fails; the third click on the same tile
		// must still open the YesNo window.
		Click("Apps/1", "YesNo/Yes", "Apps/1");
		Assert.NotNull(Find("YesNo"));
		Assert.False(Directory.Exists(_data + "/Apps/Lost"));
	}

	[Fact]
	public void ExhibitionModeShowsInstalledActiveTiles()
	{
		Click("Apps/0", "YesNo/Yes", "Exhibition");
		Assert.Equal("Demo Game", Text("Apps/0/Name"));
		Assert.False(Find("Apps/1").activeSelf);
		// Leaves exhibition mode, switches Demo's Active button, then enters the mode again, after
		// which the test expects Demo's tile hidden too.
		Click("Exhibition", "Apps/0/Active", "Exhibition");
		Assert.False(Find("Apps/0").activeSelf);
		Click("Exhibition");
		Assert.True(Find("Apps/1").activeSelf);
	}

	[Fact]
	public void HoverMovesTheSelectionFrame()
	{
		Player.Hover(_canvas, "Apps/0");
		Player.Hover(_canvas, "Apps/1");
		Assert.False(Find("Apps/0/Frame").activeSelf);
		Assert.True(Find("Apps/1/Frame").activeSelf);
	}

	[Fact]
	public void VideoHidesAtItsEndOrOnClose()
	{
		CanvasGroup group = Find("Video").GetComponent<CanvasGroup>();
		VideoPlayer video = Find("Video").GetComponent<VideoPlayer>();
		Assert.Equal(0, group.alpha);
		Click("Play");
		Assert.True(video.isPlaying && group.alpha == 1);
		// Four seconds pass the 3-second length set in Player.Scene, so Step stops the video and
		// raises loopPointReached.
		Player.Run(4);
		Assert.False(video.isPlaying || group.alpha == 1);
		Click("Play", "Video/Close");
		Assert.False(video.isPlaying || group.alpha == 1);
	}
}
