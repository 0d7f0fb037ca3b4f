using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The QA panel the HUD's DebugPanelButton opens: its buttons run the city simulation automator, open
/// the log console, call the debug hooks (save, load and upload the user blob) and show the stats.
/// </summary>
public class DebugPanel : MonoBehaviour
{
	private const string QA_SIMULATION_TEST = "QA_OneDay";
	private const string QA_BLOB_FILE = "QABlob.txt";
	private const string QA_TEST_BLOB = "QACity";

	[SerializeField] protected UILabel _outputLabel;

	public void OnSimulateClicked()
	{
		Close();
		CitySimulationManager.Instance.testAutomator.RunTest(QA_SIMULATION_TEST);
	}

	public void OnLogConsoleClicked()
	{
		Close();
		SVUIManager.Instance.OpenDialogByProtoId("CityLoggingDialog");
	}

	public void OnSaveBlobClicked()
	{
		Show("SaveUserBlob " + QA_BLOB_FILE + ": " + CityDebugHooks.SaveUserBlob(QA_BLOB_FILE));
	}

	/// <summary>
	/// The test blob replaces the save, and the game loads again from it; the running city is not saved
	/// over it.
	/// </summary>
	public void OnLoadBlobClicked()
	{
		string result = null;
		IEnumerator load = CityDebugHooks.LoadTestBlob(QA_TEST_BLOB, s => result = s);
		while (load.MoveNext())
		{
		}
		Show("LoadTestBlob " + QA_TEST_BLOB + ": " + result);
		if (result == "true\n")
		{
			SVGameLoadManager.Reload();
		}
	}

	public void OnUploadBlobClicked()
	{
		Show("UploadBlob " + QA_BLOB_FILE + " to " + (string)SVProtoDatabase.GetSetting("QABlobUploadUrl"));
		CityDebugHooks.Instance.StartCoroutine(CityDebugHooks.UploadBlob(QA_BLOB_FILE, true));
	}

	public void OnStatsClicked()
	{
		StringBuilder text = new StringBuilder();
		Hashtable stats = FindObjectOfType<GameDebug>().GetStatsValues();
		List<string> names = new List<string>();
		foreach (object name in stats.Keys)
		{
			names.Add((string)name);
		}
		names.Sort(System.StringComparer.Ordinal);
		foreach (string name in names)
		{
			// GameDebug's entries hold an amount and its units.
			object entry = stats[name];
			text.Append(name).Append(' ').Append(entry.GetType().GetField("amount").GetValue(entry)).Append(' ').Append(entry.GetType().GetField("units").GetValue(entry)).Append('\n');
		}
		text.Append("averageFps ").Append(FPSTracker.Instance.GetAverageFPS().ToString("F1"));
		Show(text.ToString());
	}

	private void Show(string text)
	{
		_outputLabel.text = text;
	}

	private void Close()
	{
		GetComponent<SVDialog>().CloseDialog();
	}
}
