/*
 * Tests the save protocol and the models that change the save. Change sets are encrypted,
 * decrypted and validated against a request id. Server replies carry a checksum before their JSON
 * inside the encryption, and the save file starts with a 12-character hash of what follows it.
 * StartPersister builds the brain host once and starts a new DataPersister on every call, so a
 * second call in a test reloads what the first one wrote. The credit and quest tests call one
 * model method and read the result from the persister's _data.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The save protocol (signed and encrypted messages, the save on disk), the credit and quest
	/// models that change the save, and the number and weight helpers they use.
	/// </summary>
	public class SaveAndModelTests : TestEngine
	{
		/// <summary>
		/// Read when xUnit builds the class for each test, so Dispose can put back the 10-second
		/// step the upload test sets.
		/// </summary>
		readonly float _fixedStep = EngineLoop.FixedStep;

		public override void Dispose()
		{
			EngineLoop.FixedStep = _fixedStep;
			UiManager.instance = null;
			base.Dispose();
		}

		/// <summary>What the boot has made when it loads the save: the brain, settings, remote saves and the UI manager.</summary>
		static DataPersister StartPersister()
		{
			// Only the first call in a test builds the host objects. A later call keeps the same
			// brain and acts as a restart that reloads the save written before.
			if (Brain.instance == null)
			{
				GameObject host = new GameObject("Brain");
				host.AddComponent<GameSettings>();
				host.AddComponent<Brain>();
				host.AddComponent<RemoteSaves>();
				host.AddComponent<TuningDataManager>();
				GameObject ui = new GameObject("UiManager");
				ui.SetActive(false);
				UiManager.instance = ui.AddComponent<UiManager>();
			}
			else
			{
				// The last run ended cleanly, as the game's pause and quit leave it.
				DataPersister.instance.DeleteCrashFile();
			}
			// The new persister becomes DataPersister.instance, and Start loads from disk. The
			// returned object therefore holds what was last written, not the earlier instance's
			// memory.
			new DataPersister();
			DataPersister.instance.Start();
			return DataPersister.instance;
		}

		string SaveFile(int id)
		{
			return Path.Combine(_dataPath, "Save_" + id + ".exe");
		}

		static string ServerReply(string json, string checksum)
		{
			// The checksum goes in front of the JSON before encrypting, which is the layout
			// DecryptMessageV2 accepts.
			return SimpleEncryption.Encrypt(checksum + json);
		}

		static PersistedDataChangeSet SignedChangeSet()
		{
			PersistedDataChangeSet set = new PersistedDataChangeSet(7) { _guid = "guid-1", _deviceId = "device-1", rid = 4242 };
			set.AddChange(new PersistedDataChangeInfoChecksum { _checksum = "abc" });
			return set;
		}

		// ---- signed and encrypted messages ----

		[Fact]
		public void ChangeSetSurvivesEncryptionAndValidates()
		{
			PersistedDataChangeSet sent = SignedChangeSet();
			string wire = sent.GetEncryptedMessage();

			PersistedDataChangeSet got = EncryptedMessage.DecryptMessage<PersistedDataChangeSet>(wire);

			Assert.NotNull(got);
			Assert.Equal("guid-1", got._guid);
			Assert.Equal(7UL, got._minChangeId);
			Assert.Equal(sent._changes[0], got._changes[0]);
			Assert.True(got.ValidateMessage(4242));
		}

		[Theory]
		[InlineData("field", 0)]
		[InlineData("rid", 99)]
		public void ChangeSetIsRefusedWhenTamperedOrForAnotherRequest(string tamper, int expectedRid)
		{
			// The set is decrypted first and then tampered with. The "field" case edits the guid
			// after signing. The "rid" case keeps the message intact but validates it for request
			// 99 instead of 4242.
			PersistedDataChangeSet got = EncryptedMessage.DecryptMessage<PersistedDataChangeSet>(SignedChangeSet().GetEncryptedMessage());
			if (tamper == "field")
				got._guid = "guid-2";

			Assert.False(got.ValidateMessage(expectedRid));
		}

		[Fact]
		public void ServerReplyWithItsChecksumIsRead()
		{
			string json = JsonFx.Json.JsonWriter.Serialize(new SaveResponse { saveVersion = 12, deviceId = "device-1" });

			SaveResponse got = EncryptedMessage.DecryptMessageV2<SaveResponse>(ServerReply(json, json.GetValidatingMessageHash()));

			Assert.NotNull(got);
			Assert.Equal(12, got.saveVersion);
			Assert.Equal("device-1", got.deviceId);
		}

		[Theory]
		[InlineData("checksum")]
		[InlineData("plain")]
		[InlineData("cipher")]
		public void ServerReplyIsRefusedWhenItsChecksumOrCipherIsWrong(string fault)
		{
			string json = JsonFx.Json.JsonWriter.Serialize(new SaveResponse { saveVersion = 12, deviceId = "device-1" });
			string reply = ServerReply(json, json.GetValidatingMessageHash());
			// Each fault keeps one part right: a checksum of different JSON ("12" made "13"), a
			// correct checksum sent unencrypted, or valid ciphertext with one byte flipped.
			if (fault == "checksum")
				reply = ServerReply(json, json.Replace("12", "13").GetValidatingMessageHash());
			else if (fault == "plain")
				reply = json.GetValidatingMessageHash() + json;
			else
			{
				// The reply is Base64, so it is decoded, the byte 20 from the end is XORed, and
				// the bytes are re-encoded, giving a well-formed string with altered ciphertext.
				byte[] bytes = Convert.FromBase64String(reply);
				bytes[bytes.Length - 20] ^= 0x5a;
				reply = Convert.ToBase64String(bytes);
			}

			Assert.Null(EncryptedMessage.DecryptMessageV2<SaveResponse>(reply));
		}

		[Fact]
		public void ChangeSetKeepsItsLastSlotForTheChecksum()
		{
			PersistedDataChangeSet set = new PersistedDataChangeSet(30);
			PersistedDataChangeInfoSetAppVersion first = new PersistedDataChangeInfoSetAppVersion();
			set.AddChange(first);
			for (int i = 1; i < PersistedDataChangeSet.MAX_CHANGES_PER_CHANGE_SET - 1; i++)
				Assert.True(set.AddChange(new PersistedDataChangeInfoSetAppVersion()));

			// With MAX − 1 ordinary changes in, the last slot is held for a checksum. Another
			// ordinary change is refused, a checksum is accepted, and a second checksum is refused
			// because the set is full.
			Assert.False(set.AddChange(new PersistedDataChangeInfoSetAppVersion()));
			Assert.True(set.AddChange(new PersistedDataChangeInfoChecksum()));
			Assert.False(set.AddChange(new PersistedDataChangeInfoChecksum()));
			Assert.Equal(30UL, first._cid);
		}

		// ---- the save on disk ----

		[Fact]
		public void SaveIsWrittenWithItsChecksumAndLoadedBack()
		{
			DataPersister dp = StartPersister();
			dp._data.guid = "guid-1";
			dp._data.numCoins = 12345;
			dp._data.genericKeyValueCollection.SafeSet("third", 1d / 3d);
			dp.WriteData();

			string file = File.ReadAllText(SaveFile(0));
			// The first 12 characters must equal the hash of everything after them. This is the
			// check that lets a load detect an edited file.
			Assert.Equal(file.Substring(12).GetValidatingMessageHash(), file.Substring(0, 12));

			dp = StartPersister();
			Assert.Equal("guid-1", dp._data.guid);
			Assert.Equal(12345d, (double)dp._data.numCoins);
			Assert.Equal(1, dp._data.numActions);
			Assert.Equal(1d / 3d, dp._data.genericKeyValueCollection.GetDouble("third"));
		}

		[Fact]
		public void CorruptedLatestSaveIsRefusedForTheOneBefore()
		{
			DataPersister dp = StartPersister();
			dp._data.guid = "guid-1";
			dp.WriteData();
			dp.WriteData();
			// Changing 2 to 3 in slot 1 without updating its hash makes that file fail the check.
			// Loading then falls back to slot 0, whose numActions is 1.
			File.WriteAllText(SaveFile(1), File.ReadAllText(SaveFile(1)).Replace("\"numActions\":2", "\"numActions\":3"));

			dp = StartPersister();

			Assert.Equal(1, dp._data.numActions);
			Assert.Equal("guid-1", dp._data.guid);
		}

		[Fact]
		public void UploadsAreThrottledButTheDiskIsAlwaysWritten()
		{
			DataPersister dp = StartPersister();
			Assert.Equal(-30f, dp.SecondsUntilNextServerSave());
			EngineLoop.FixedStep = 10f;
			EngineLoop.RunFrame();

			// This call is held by the throttle, yet the save file is still written. After the
			// 10-second frame the countdown reads -20 instead of -30.
			dp.SaveToServer(false, true, false);
			Assert.True(File.Exists(SaveFile(0)));
			Assert.Equal(-20f, dp.SecondsUntilNextServerSave());

			dp.SaveToServer(true, false, false);
			Assert.Equal(-30f, dp.SecondsUntilNextServerSave());
		}

		// ---- generic key values ----

		// ---- credits ----

		[Theory]
		[InlineData(CreditBalanceModel.CreditType.Coins, false, CreditBalanceModel.Giver.SlotMachineWin, 250, 350, 0)]
		[InlineData(CreditBalanceModel.CreditType.Coins, false, CreditBalanceModel.Giver.SlotMachineWin, -250, 0, 100)]
		[InlineData(CreditBalanceModel.CreditType.Coins, true, CreditBalanceModel.Giver.SlotMachineWin, -250, -150, 250)]
		[InlineData(CreditBalanceModel.CreditType.Coins, false, CreditBalanceModel.Giver.Other, -40, 60, 0)]
		[InlineData(CreditBalanceModel.CreditType.Gems, false, CreditBalanceModel.Giver.SlotMachineWin, -250, 0, 0)]
		public void AddCreditsChangesTheBalanceAndCountsSlotSpendsAsBets(CreditBalanceModel.CreditType type, bool allowNegative, CreditBalanceModel.Giver giver, double amount, double expectedBalance, double expectedBet)
		{
			// Both balances start at 100. +250 gives 350. -250 without negatives stops at 0 and
			// counts only the 100 actually taken as bet. With negatives it reaches -150 and counts
			// all 250. A spend from Other, or of gems, adds no bet.
			DataPersister dp = StartPersister();
			dp._data.numCoins = 100;
			dp._data.numGems = 100;

			new CreditBalanceModel(type, allowNegative).AddCredits(amount, giver: giver);

			Assert.Equal(expectedBalance, type == CreditBalanceModel.CreditType.Coins ? (double)dp._data.numCoins : dp._data.numGems);
			Assert.Equal(expectedBet, dp._data.totalCoinsBet);
		}

		// ---- quests ----

		const string QUEST_ROW = "Sonic\t3\tSpinX\t\tSpin %m\t100\t200\t300\t5000\t10000\t20000\t1000\t5\t2\t\t";

		static Quest StartQuest(int dailyChallengeVersion)
		{
			StartPersister();
			if (QuestManager.instance == null)
				Brain.instance.gameObject.AddComponent<QuestManager>();
			// No small-bets mode, and today's challenges already set up, as after the day's first tuning.
			BetAmountManager._smallBetsEnabled = false;
			new ServerTimeManager();
			DataPersister.instance._data._dailyChallengeDate = ServerTimeManager.instance.GetServerTimeLocal();
			return Quest.ParseQuest(QUEST_ROW, dailyChallengeVersion);
		}

		[Theory]
		[InlineData(-1, 4999, 0)]
		[InlineData(-1, 5000, 40)]
		[InlineData(0, 1, 40)]
		public void QuestProgressNeedsTheMinimumBetExceptInADailyChallengeAndIsSaved(int dailyChallengeVersion, double bet, double expectedProgress)
		{
			Quest quest = StartQuest(dailyChallengeVersion);

			// Progress of 40 at the given bet: a plain quest needs a bet of 5000, so 4999 adds
			// nothing, while the daily challenge counts a bet of 1. A reparse must read the same
			// progress back from the save.
			quest.AddProgress(40, bet, false);

			Assert.Equal(expectedProgress, quest._progress);
			Quest reloaded = Quest.ParseQuest(QUEST_ROW, dailyChallengeVersion);
			reloaded.DeserializeProgress();
			Assert.Equal(expectedProgress, reloaded._progress);
		}

		[Theory]
		[InlineData(-1, 200)]
		[InlineData(0, 100)]
		public void QuestProgressStopsAtTheTargetWhichHardModeDoublesForQuestsOnly(int dailyChallengeVersion, double expectedTarget)
		{
			Quest quest = StartQuest(dailyChallengeVersion);
			// Hard mode 3 is set after parsing. The 1000 progress then stops at 200 for the plain
			// quest and at 100 for the daily challenge, and either one counts as complete.
			DataPersister.instance._data._questHardMode = 3;

			quest.AddProgress(1000, 5000, false);

			Assert.Equal(expectedTarget, quest._progress);
			Assert.True(quest.IsComplete());
		}

	}
}
