// Stand-in for the Adjust SDK (com.adjust.sdk.AdjustConfig, AdjustEnvironment, AdjustAttribution): the start settings and the attribution data.
using System;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment { Sandbox, Production }

	public class AdjustConfig
	{
		public readonly string appToken;
		public readonly AdjustEnvironment environment;
		public long secretId;
		public long info1, info2, info3, info4;
		public Action<AdjustAttribution> attributionChangedDelegate;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			this.appToken = appToken;
			this.environment = environment;
		}

		public void setAppSecret(long secretId, long info1, long info2, long info3, long info4)
		{
			this.secretId = secretId;
			this.info1 = info1;
			this.info2 = info2;
			this.info3 = info3;
			this.info4 = info4;
		}

		/// <summary>Kept for an attribution answer; with no Adjust server none comes.</summary>
		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName = "Adjust")
		{
			this.attributionChangedDelegate = attributionChangedDelegate;
		}
	}

	public class AdjustAttribution
	{
		public string adid;
		public string trackerName;
		public string trackerToken;
		public string network;
		public string campaign;
		public string adgroup;
		public string creative;
		public string clickLabel;
	}
}
