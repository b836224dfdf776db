using System;
using System.Globalization;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Boots the game to the lobby (or until a window waits for the player, such as a new
	/// player's gates), then reads lines: "tap &lt;path&gt;" taps an object, "hold &lt;seconds&gt;
	/// &lt;path&gt;" holds it down that long, "touch &lt;x&gt;
	/// &lt;y&gt;" touches the screen at that pixel, "type &lt;path&gt; &lt;word&gt;" fills an input
	/// field, "wait &lt;seconds&gt;" runs frames, "quit" ends, any other line goes to the game's
	/// debug console. Without input it stops there.
	/// </summary>
	public static class Program
	{
		const float SecondsAfterLine = 1f;

		public static int Main(string[] args)
		{
			try
			{
				if (!GameStart.Boot())
				{
					Console.Out.WriteLine("start: the game did not finish loading");
					return 1;
				}
				Console.Out.WriteLine((GameStart.Loaded ? "start: loaded" : "start: a window waits for the player") + ". type: tap <path>, hold <seconds> <path>, touch <x> <y>, type <path> <word>, wait <seconds>, quit, or a console command");
				string line;
				while ((line = Console.In.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0)
						continue;
					if (line == "quit")
						break;
					if (line.StartsWith("tap "))
					{
						GameStart.Tap(line.Substring(4).Trim());
						GameStart.Wait(SecondsAfterLine);
					}
					else if (line.StartsWith("hold "))
					{
						string[] parts = line.Substring(5).Trim().Split(new[] { ' ' }, 2);
						float seconds;
						if (parts.Length == 2 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
						{
							GameStart.Hold(parts[1].Trim(), seconds);
							GameStart.Wait(SecondsAfterLine);
						}
						else
							Console.Out.WriteLine("start: hold takes seconds and a path, e.g. hold 1 <path>");
					}
					else if (line.StartsWith("touch "))
					{
						string[] xy = line.Substring(6).Trim().Split(' ');
						float x, y;
						if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
						{
							GameStart.Touch(new Vector2(x, y));
							GameStart.Wait(SecondsAfterLine);
						}
						else
							Console.Out.WriteLine("start: touch takes screen pixels, e.g. touch 960 540");
					}
					else if (line.StartsWith("type "))
					{
						int last = line.LastIndexOf(' ');
						GameStart.Type(line.Substring(5, Math.Max(0, last - 5)).Trim(), line.Substring(last + 1));
					}
					else if (line.StartsWith("wait "))
					{
						float seconds;
						if (float.TryParse(line.Substring(5).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
							GameStart.Wait(seconds);
						else
							Console.Out.WriteLine("start: wait takes seconds, e.g. wait 2.5");
					}
					else
					{
						GameStart.Command(line);
						GameStart.Wait(SecondsAfterLine);
					}
				}
				return 0;
			}
			finally
			{
				Application.Quit();
				// the quit's save and tracking post get their answers before the server stops
				GameStart.RunUntil(() => !EngineLoop.IoPending, 10f);
				GameStart.Shutdown();
			}
		}
	}
}
