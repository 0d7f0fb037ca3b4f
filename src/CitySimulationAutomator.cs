/*
 * Runs a named simulation test a set number of times, pushing its stored settings into the session
 * and simulation singletons. RunTest loads the data and applies the first run. Each later
 * ApplyTestData call uses up one more run, and HasTestsRemaining reports whether any runs are
 * left. Both fields are static, so all instances share one test in progress.
 */
using UnityEngine;
using System;

public class CitySimulationAutomator
{
    private static ProtoCitySimulationTest _activeTestData;
    private static int _remainingRuns;

    public void ClearTests()
    {
        _remainingRuns = 0;
    }

    public bool HasTestsRemaining()
    {
        return _remainingRuns > 0;
    }

    public void RunTest(string testName)
    {
        LoadTestData(testName);
        ApplyTestData();
    }

    public void ApplyTestData()
    {
        if (_activeTestData != null && _remainingRuns > 0)
        {
            CitySimulationSessionManager.Instance.stopAtLevel = _activeTestData.stopAtLevel;
            CitySimulationSessionManager.Instance.stopAfterDay = _activeTestData.stopAfterDay;
            CitySimulationSessionManager.Instance.sessionTimeMinutes = _activeTestData.sessionTimeMinutes;
            CitySimulationSessionManager.Instance.sessionsPerDay = _activeTestData.sessionsPerDay;
            

            // Session fields are already written when this aborts, and the run count is not
            // reduced.
            if (CitySimulationSessionManager.Instance.stopAtLevel == 0 && CitySimulationSessionManager.Instance.stopAfterDay == 0)
            {
                Debug.LogError("CitySimulationTasker::ApplyTestData is trying to run a test with no stopping condition. Aborting:" + _activeTestData.GetItemName());
                return;
            }

            try
            {
                // Quotes are stripped first; Enum.Parse is case-sensitive and throws
                // ArgumentException on an unknown name.
                CitySimulationManager.Instance.curStrategyType = (StrategyTypes)Enum.Parse(typeof(StrategyTypes), _activeTestData.curStrategyType.Replace("\"", string.Empty));
                CitySimulationManager.Instance.decoPlacementStyle = (PlacementStyle)Enum.Parse(typeof(PlacementStyle), _activeTestData.decoPlacementStyle.Replace("\"", string.Empty));
                CitySimulationManager.Instance.housePlacementStyle = (PlacementStyle)Enum.Parse(typeof(PlacementStyle), _activeTestData.housePlacementStyle.Replace("\"", string.Empty));
                CitySimulationManager.Instance.businessPlacementStyle = (PlacementStyle)Enum.Parse(typeof(PlacementStyle), _activeTestData.businessPlacementStyle.Replace("\"", string.Empty));
            }
            catch (ArgumentException)
            {
                Debug.LogError("CitySimulationTasker::ApplyTestData couldn't convert strategy/placement style data into enums. Spelling/capitalization problem probably. Aborting:" + _activeTestData.GetItemName());
                return;
            }

            // With numRuns 3, successful calls leave 2, 1, then 0; after that, calls do nothing.
            _remainingRuns--;

            if (!CitySimulationManager.Instance.IsSimulating)
            {
                CitySimulationManager.Instance.StartSimulator();
            }
        }
    }
                        
    private void LoadTestData(string testName) { 
        _activeTestData = SVProtoDatabase.GetDataByTypeAndId<ProtoCitySimulationTest>(testName);
        _remainingRuns = _activeTestData.numRuns;
    }
}
