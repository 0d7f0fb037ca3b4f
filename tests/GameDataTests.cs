/*
 * Loads the shipped game-data file straight from the source tree and checks a few settings and a
 * record lookup by type and id. It also checks that a value overridden by its path shows both in
 * the record's field and in the record's own path lookup.
 */
using System;
using System.IO;
using Xunit;

public class GameDataTests
{
	// src/Resources of this checkout, found upwards from the test's folder.
	public static string ResourcesFolder()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string candidate = Path.Combine(dir.FullName, "src", "Resources");
			if (Directory.Exists(candidate)) return candidate;
		}
		throw new DirectoryNotFoundException("src/Resources");
	}

	[Fact]
	public void ShippedDataLoadsItsSettingsRecordsAndTakesAnOverride()
	{
		// This replaces the static database instance, so later tests in the same process see this
		// data.
		SVProtoDatabase.instance = SVProtoDatabase.LoadFromBytes(File.ReadAllBytes(Path.Combine(ResourcesFolder(), "ProtoDatabase.bytes")));

		Assert.Equal(20, (int)SVProtoDatabase.GetSetting("tileSize"));
		Assert.Equal("Coins", (string)SVProtoDatabase.GetSetting("softCostCurrencyName"));
		ProtoCraft factory = SVProtoDatabase.GetDataByTypeAndId<ProtoCraft>("Factory_L1");
		Assert.NotNull(factory);
		Assert.Null(SVProtoDatabase.GetDataByTypeAndId<ProtoCraft>("House_L1"));

		factory.OverrideValue("24.0.2", 7);
		Assert.Equal(7, factory.costIncrease[0].amount);
		Assert.Equal(7, Convert.ToInt32(factory.GetValue("24.0.2")));
	}
}
