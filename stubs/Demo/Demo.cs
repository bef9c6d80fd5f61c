// An app for the launcher to install and open: it notes in its own folder that it was opened.
using System;
using System.IO;

static class Demo
{
	static void Main()
	{
		string folder = AppDomain.CurrentDomain.BaseDirectory;
		File.WriteAllText(Path.Combine(folder, "opened.txt"), DateTime.Now.ToString());
		Console.WriteLine("Demo opened in " + folder);
	}
}
