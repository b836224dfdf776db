using System;
using UnityEngine;

public static class AppVersion
{
	/// <summary>
	/// _VersionNumber, majorVersion, VERSION_MOBIUS and CURRENT_VERSION all read 154 and need to
	/// change together.
	/// </summary>
	public static int _VersionNumber
	{
		get
		{
			return 154;
		}
	}
	public const int PD_CHANGE_VERIFICATION_VERSION = 42;
	public const int ARKANOID_VERSION = 41;
	public const int BOMBERMAN_VERSION = 51;
	public const int CENTIPEDE_VERSION = 52;
	public const int DONKEYKONG_VERSION = 53;
	public const int EXCITEBIKE_VERSION = 54;
	public const int TOURNAMENT_VERSION = 55;
	public const int GALAGA_VERSION = 56;
	public const int JAMAICA_VERSION = 57;
	public const int PROGRESSIVE_VERSION = 58;
	public const int ICE_CLIMBERS_VERSION = 59;
	public const int JOUST_VERSION = 60;
	public const int KIRBY_VERSION = 61;
	public const int LEMMINGS_VERSION = 62;
	public const int LEMMINGS_V2_VERSION = 63;
	public const int NINTENDOGS_VERSION = 64;
	public const int OUTRUN_VERSION = 65;
	public const int PAPERBOY_VERSION = 66;
	public const int QBERT_VERSION = 67;
	public const int RAMPAGE_VERSION = 68;
	public const int RAMPAGE2_VERSION = 69;
	public const int SONIC_VERSION = 70;
	public const int TETRIS_VERSION = 71;
	public const int ULTIMA_VERSION = 72;
	public const int VECTORMAN_VERSION = 73;
	public const int W_VERSION = 74;
	public const int VERSION_MOBIUS = 154;
	public const int CURRENT_VERSION = 154;

	public static string companyName
	{
		get
		{
			return "MelroNor";
		}
	}

	public static int majorVersion
	{
		get
		{
			return 154;
		}
	}

	public static string BaseVersion
	{
		get
		{
			if (!updatedFromFile)
			{
				UpdateFromFile();
			}
			return _baseVersion;
		}
	}

	public static int buildDateInt
	{
		get
		{
			if (!updatedFromFile)
			{
				UpdateFromFile();
			}
			return _buildDate;
		}
		private set
		{
			_buildDate = value;
		}
	}

	public static int buildDate
	{
		get
		{
			if (!updatedFromFile)
			{
				UpdateFromFile();
			}
			return _buildDate;
		}
	}

	public static int jenkinsBuildNumber
	{
		get
		{
			if (!updatedFromFile)
			{
				UpdateFromFile();
			}
			return _jenkinsBuildNumber;
		}
	}

	public static string appStoreVersion
	{
		get
		{
			if (!updatedFromFile)
			{
				UpdateFromFile();
			}
			return BaseVersion + "." + jenkinsBuildNumber;
		}
	}

	public static string fullVersion
	{
		get
		{
			if (!updatedFromFile)
			{
				UpdateFromFile();
			}
			// Example: base "1.2" and build 7 give "1.2.7.<buildDate>.154". The trailing number is
			// fixed and matches CURRENT_VERSION.
			return string.Format("{0}.{1}.{2}.{3}", BaseVersion, jenkinsBuildNumber, buildDate, 154);
		}
	}

	public static string fullVersionStr
	{
		get
		{
			return "v" + fullVersion;
		}
	}

	private static int currentDateString
	{
		get
		{
			// The yyMMddHH format fits in an int, since its largest value 99123123 is below
			// int.MaxValue.
			return int.Parse(string.Format("{0:yyMMddHH}", DateTime.UtcNow));
		}
	}

	private static string buildInfoPath
	{
		get
		{
			return string.Empty;
		}
	}

	public static void SetBuildNumberFromBuildServer(string baseVersion, int buildVersion)
	{
	}

	private static void WriteBuildNumber(string baseVersion, int buildNumber)
	{
	}

	/// <summary>
	/// build_info is read as "buildDate|baseVersion|buildNumber". The flag is set even when parsing
	/// fails, so the file is read only once per run.
	/// </summary>
	private static void UpdateFromFile()
	{
		TextAsset textAsset = Resources.Load("AppVersion/build_info") as TextAsset;
		string text = textAsset.text;
		string[] array = text.Split('|');
		// With fewer than three fields every value keeps its default: 0, null and 0.
		if (array.Length >= 3)
		{
			try
			{
				// Fields are parsed in order, so a bad date leaves the later two unset.
				_buildDate = int.Parse(array[0]);
				_baseVersion = array[1];
				_jenkinsBuildNumber = int.Parse(array[2]);
			}
			catch (Exception ex)
			{
				FC.Debug.LogError("Bad input: " + ex);
			}
		}
		updatedFromFile = true;
	}

	private static void WriteToInfoFile(int date, string baseVersion, int buildNumber)
	{
	}

	private static int _buildDate;

	private static string _baseVersion = null;

	private static int _jenkinsBuildNumber;

	private static bool updatedFromFile;
}
