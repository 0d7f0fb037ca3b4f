using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scripted sequence (tutorial steps and the like): its nodes are the SVSequenceNodeController
/// components under it, run one at a time in hierarchy order. Entering a node validates and starts
/// it; each UpdateSequence evaluates the current node, and when it finishes the sequence leaves it
/// and moves on to the next node (or to the node chosen by SkipToNode). After the last node the
/// sequence completes; a failing node fails it. Every start, completion and failure is announced
/// through the static SequenceEvent. CheckpointNode is the index of the node being run, which is
/// what the manager saves and hands back to RestoreSequence.
/// </summary>
public class SVSequence : MonoBehaviour
{
	public delegate void SequenceEventHandler(SequenceEventType eventType, SVSequence sourceSequence, string customEventData);

	public static event SequenceEventHandler SequenceEvent;

	/// <summary>The sequence's game data; null for a sequence placed in the scene.</summary>
	[System.NonSerialized]
	public ProtoSequence data;

	private List<SVSequenceNodeController> _nodes;
	private int _currentNodeIndex = -1;
	private SVSequenceNodeController _skipTarget;

	public bool IsRunning { get; private set; }

	public int CheckpointNode { get; private set; }

	/// <summary>The data's id, or the object's name when there is no data.</summary>
	public string SequenceId
	{
		get { return (data != null && !string.IsNullOrEmpty(data.id)) ? data.id : gameObject.name; }
	}

	/// <summary>The sequence that follows this one, or null.</summary>
	public string NextSequenceId
	{
		get { return (data == null || string.IsNullOrEmpty(data.nextSequenceId)) ? null : data.nextSequenceId; }
	}

	/// <summary>The flag set when this sequence completes a chain, or null.</summary>
	public string CompletionFlag
	{
		get { return (data == null || string.IsNullOrEmpty(data.completionFlag)) ? null : data.completionFlag; }
	}

	public SVSequenceNodeController CurrentNode
	{
		get
		{
			if (_nodes == null || _currentNodeIndex < 0 || _currentNodeIndex >= _nodes.Count)
			{
				return null;
			}
			return _nodes[_currentNodeIndex];
		}
	}

	/// <summary>
	/// Finds the nodes and initialises them (which also deactivates them until they are entered).
	/// </summary>
	public void Init()
	{
		_nodes = new List<SVSequenceNodeController>(GetComponentsInChildren<SVSequenceNodeController>(true));
		for (int i = 0; i < _nodes.Count; i++)
		{
			_nodes[i].Init(this);
		}
	}

	/// <summary>
	/// Starts running at the node with the given index. With checkCanStart the manager must allow
	/// the sequence to start. False when it may not start or there is no such node.
	/// </summary>
	public bool StartSequence(int nodeIndex, bool checkCanStart)
	{
		EnsureInit();
		if (checkCanStart && data != null && SVSequenceManager.Instance != null && !SVSequenceManager.Instance.CanStartSequence(data))
		{
			return false;
		}
		if (nodeIndex < 0 || nodeIndex >= _nodes.Count)
		{
			Debug.LogError("Sequence " + SequenceId + " has no node " + nodeIndex);
			return false;
		}

		if (IsRunning)
		{
			LeaveCurrentNode();
		}
		IsRunning = true;
		RaiseSequenceEvent(SequenceEventType.SequenceStarted, string.Empty);
		EnterNode(nodeIndex);
		return true;
	}

	/// <summary>
	/// Marks a saved sequence as active again at the given node, to be started from there when the
	/// manager starts its active sequences.
	/// </summary>
	public void RestoreSequence(int nodeIndex)
	{
		EnsureInit();
		CheckpointNode = Mathf.Clamp(nodeIndex, 0, Mathf.Max(0, _nodes.Count - 1));
		RaiseSequenceEvent(SequenceEventType.SequenceStarted, string.Empty);
	}

	/// <summary>
	/// When the current node finishes, go on to the given node instead of the next one.
	/// </summary>
	public void SkipToNode(SVSequenceNodeController node)
	{
		_skipTarget = node;
	}

	/// <summary>
	/// Evaluates the current node and moves on when it has finished.
	/// </summary>
	public void UpdateSequence(float deltaTime)
	{
		if (!IsRunning)
		{
			return;
		}

		SVSequenceNodeController node = CurrentNode;
		if (node == null)
		{
			CompleteSequence();
			return;
		}

		SequenceTaskResult result = node.Evaluate();
		if (result == SequenceTaskResult.Finished)
		{
			int nextIndex = _currentNodeIndex + 1;
			if (_skipTarget != null)
			{
				int skipIndex = _nodes.IndexOf(_skipTarget);
				if (skipIndex >= 0)
				{
					nextIndex = skipIndex;
				}
				else
				{
					Debug.LogError("Sequence " + SequenceId + " cannot skip to a node it does not own");
				}
			}

			LeaveCurrentNode();
			if (nextIndex < _nodes.Count)
			{
				EnterNode(nextIndex);
			}
			else
			{
				CompleteSequence();
			}
		}
		else if (result == SequenceTaskResult.Failed)
		{
			FailSequence(node.lastFailureMessage);
		}
	}

	private void EnsureInit()
	{
		if (_nodes == null)
		{
			Init();
		}
	}

	private void EnterNode(int nodeIndex)
	{
		_currentNodeIndex = nodeIndex;
		CheckpointNode = nodeIndex;
		_skipTarget = null;

		SVSequenceNodeController node = _nodes[nodeIndex];
		node.ValidateTask();
		if (node.Failed)
		{
			FailSequence(node.lastFailureMessage);
			return;
		}

		node.StartTask();
		if (node.Failed)
		{
			FailSequence(node.lastFailureMessage);
		}
	}

	private void LeaveCurrentNode()
	{
		SVSequenceNodeController node = CurrentNode;
		if (node != null)
		{
			node.LeaveNode();
			node.ResetTask();
		}
		_currentNodeIndex = -1;
	}

	private void CompleteSequence()
	{
		LeaveCurrentNode();
		IsRunning = false;
		RaiseSequenceEvent(SequenceEventType.SequenceCompleted, string.Empty);
	}

	private void FailSequence(string message)
	{
		LeaveCurrentNode();
		IsRunning = false;
		RaiseSequenceEvent(SequenceEventType.Failed, message);
	}

	private void RaiseSequenceEvent(SequenceEventType eventType, string customEventData)
	{
		SequenceEventHandler handler = SequenceEvent;
		if (handler != null)
		{
			handler(eventType, this, customEventData);
		}
	}
}
