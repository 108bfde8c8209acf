// Stand-in for the host's part of an Android device: the console that shows the app's screen and reads a person's commands (see Device.Run).
using System;
using System.Text;

namespace AndroidHost
{
	public static class Program
	{
		// Device [--data DIR]
		public static int Main(string[] args)
		{
			string data = null;
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--data")
					data = args[++i];
			Console.OutputEncoding = Encoding.UTF8;
			var device = new Device();
			var screen = device.Start(data);
			Console.WriteLine("Device stand-in, data folder " + device.DataDirectory + " (logcat.txt there); commands on standard input, \"quit\" ends.");
			Console.WriteLine(screen);
			bool echo = Console.IsInputRedirected;
			while (!device.Quit)
			{
				Console.Write(echo ? "" : "> ");
				var line = Console.ReadLine();
				if (line == null)
					break;
				if (echo)
					Console.WriteLine("> " + line);
				Console.WriteLine(device.Run(line));
			}
			Environment.Exit(0);
			return 0;
		}
	}
}
