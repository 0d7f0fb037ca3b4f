/*
 * Holds the inspector-assigned, ordered array of construction stages and exposes it with its
 * length.
 */
using UnityEngine;

[ExecuteInEditMode]
public sealed class ConstructionStageSequence : MonoBehaviour
{
    [SerializeField]    private ConstructionStage[] _stages;

	public ConstructionStage[] GetStages()
	{
		return _stages;
	}

    public int StageCount
    {
        get { return _stages.Length; }
    }
}
