// Stand-in for the game's server: deals a theme's spins (stops and expected win ratio) from the theme tuning the project ships, as a block the game's ServerSpin reads.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// Deals paid spins of a lines theme: every reel stops at a random strip position, and the
	/// record carries the board's win as a multiple of the bet: each line's best run from the
	/// first reel (a wild standing in for any regular symbol) and the symbols paid anywhere, the
	/// table values divided by the number of lines.
	/// Boards that would start a feature (three or more scatters or bonus symbols) are dealt
	/// again, so every spin stands alone.
	/// </summary>
	public sealed class Spins
	{
		private const int FeatureCount = 3;

		private readonly SymbolValue[][] _strips;
		private readonly List<int[]> _lines = new List<int[]>();
		private readonly List<KeyValuePair<SymbolValue, double[]>> _linePays = new List<KeyValuePair<SymbolValue, double[]>>();
		private readonly List<KeyValuePair<SymbolValue, double[]>> _anyPays = new List<KeyValuePair<SymbolValue, double[]>>();
		private readonly int _rows;
		private readonly Random _random = new Random();

		private Spins(JObject tuning)
		{
			JArray reels = (JArray)tuning["reels"]["reel"];
			_strips = new SymbolValue[reels.Count][];
			for (int reel = 0; reel < reels.Count; reel++)
			{
				JArray strip = (JArray)reels[reel];
				_strips[reel] = new SymbolValue[strip.Count];
				for (int i = 0; i < strip.Count; i++)
					_strips[reel][i] = Symbol(strip[i]);
			}
			foreach (JArray line in (JArray)tuning["paylines"])
				_lines.Add(line.ToObject<int[]>());
			foreach (JObject payout in (JArray)tuning["payouts"])
			{
				string mode = (string)payout["mode"];
				if (payout["symbol"] == null || payout["group"] != null || payout["combination"] != null)
					continue;
				KeyValuePair<SymbolValue, double[]> pays = new KeyValuePair<SymbolValue, double[]>(Symbol(payout["symbol"]), payout["pays"].ToObject<double[]>());
				if (mode == "OnAny")
					_anyPays.Add(pays);
				else
					_linePays.Add(pays);
			}
			foreach (int[] line in _lines)
				foreach (int row in line)
					_rows = Math.Max(_rows, row + 1);
		}

		/// <summary>The dealer for a theme, from its tuning file (themes/&lt;id&gt;.json); null when there is none.</summary>
		public static Spins ForTheme(string dataFolder, string themeId)
		{
			string file = Path.Combine(dataFolder, "themes", themeId.ToLowerInvariant() + ".json");
			if (!File.Exists(file))
				return null;
			JObject tuning = JObject.Parse(File.ReadAllText(file));
			if (tuning["reels"] == null || tuning["reels"]["reel"] == null || tuning["paylines"] == null || tuning["payouts"] == null)
				return null;
			return new Spins(tuning);
		}

		/// <summary>count paid spins: the records, then the block's checksum (ServerSpin's own).</summary>
		public byte[] Deal(int count)
		{
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < count; i++)
			{
				byte[] stops;
				SymbolValue[][] board;
				do
				{
					stops = new byte[_strips.Length];
					for (int reel = 0; reel < stops.Length; reel++)
						stops[reel] = (byte)_random.Next(_strips[reel].Length);
					board = Board(stops);
				}
				while (StartsFeature(board));

				bytes.Add(1); // paid spin, no extra parts
				bytes.Add(0); // no special tag
				bytes.AddRange(BitConverter.GetBytes((int)Math.Round(WinRatio(board) * 100.0)));
				bytes.AddRange(stops);
			}
			bytes.AddRange(new byte[8]);
			byte[] block = bytes.ToArray();
			byte[] checksum = ServerSpin.CreateChecksumFromBytes(block, block.Length);
			Array.Copy(checksum, 0, block, block.Length - 8, 8);
			return block;
		}

		private SymbolValue[][] Board(byte[] stops)
		{
			SymbolValue[][] board = new SymbolValue[_strips.Length][];
			for (int reel = 0; reel < board.Length; reel++)
			{
				board[reel] = new SymbolValue[_rows];
				for (int row = 0; row < _rows; row++)
					board[reel][row] = _strips[reel][(stops[reel] + row) % _strips[reel].Length];
			}
			return board;
		}

		private static bool StartsFeature(SymbolValue[][] board)
		{
			int scatters = 0;
			int bonus = 0;
			foreach (SymbolValue[] reel in board)
				foreach (SymbolValue symbol in reel)
				{
					if (symbol == SymbolValue.Hi_Scatter || symbol == SymbolValue.Hi_Expanding_Scatter)
						scatters++;
					else if (symbol == SymbolValue.Hi_Bonus)
						bonus++;
				}
			return scatters >= FeatureCount || bonus >= FeatureCount;
		}

		private double WinRatio(SymbolValue[][] board)
		{
			double total = 0;
			foreach (int[] line in _lines)
			{
				double best = 0;
				for (int t = 0; t < _linePays.Count; t++)
				{
					SymbolValue target = _linePays[t].Key;
					int count = 0;
					bool real = false;
					for (int reel = 0; reel < line.Length && reel < board.Length; reel++)
					{
						SymbolValue symbol = board[reel][line[reel]];
						if (symbol == target)
							real = true;
						else if (!(IsWild(symbol) && !IsWild(target) && !IsSpecial(target)))
							break;
						count++;
					}
					double[] pays = _linePays[t].Value;
					double pay = real && count > 0 && count <= pays.Length ? pays[count - 1] : 0;
					best = Math.Max(best, pay);
				}
				total += best;
			}
			foreach (KeyValuePair<SymbolValue, double[]> any in _anyPays)
			{
				int count = 0;
				foreach (SymbolValue[] reel in board)
					foreach (SymbolValue symbol in reel)
						if (symbol == any.Key)
							count++;
				if (count > 0 && count <= any.Value.Length)
					total += any.Value[count - 1];
			}
			return _lines.Count > 0 ? total / _lines.Count : 0;
		}

		private static bool IsWild(SymbolValue symbol)
		{
			return symbol == SymbolValue.Hi_Wild || symbol == SymbolValue.Hi_Expanding_Wild;
		}

		private static bool IsSpecial(SymbolValue symbol)
		{
			return symbol == SymbolValue.None || symbol == SymbolValue.Hi_Scatter || symbol == SymbolValue.Hi_Bonus
				|| symbol == SymbolValue.Xp_Star || symbol == SymbolValue.Hi_Expanding_Scatter
				|| symbol == SymbolValue.Tournament_Symbol || symbol == SymbolValue.Jackpot_Symbol;
		}

		private static SymbolValue Symbol(JToken token)
		{
			if (token.Type == JTokenType.Integer)
				return (SymbolValue)(int)token;
			return (SymbolValue)Enum.Parse(typeof(SymbolValue), (string)token, true);
		}
	}
}
