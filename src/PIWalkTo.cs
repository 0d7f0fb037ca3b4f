/*
 * Walks a peep between two game objects or two raw positions by requesting a path from the
 * navigation agent, waiting for planning, then steering along it each frame. Near the end it
 * steers onto the destination's own navigation path, queues the interaction offered by the
 * destination's behavior slots, and may fade the peep out. Interrupts are refused before Run sets
 * the controller and once that hand-off has begun.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PIWalkTo : PeepInteraction
{
	protected GameObject _from;
	protected GameObject _to;

	protected Vector3 _fromPos;
	protected Vector3 _toPos;
	protected bool _usePosition;

	protected List<Vector3> _startNavPath;
	protected string _walkAnim;

	protected bool _shouldFade;

	protected bool _transitioning;
	
	protected PeepInteractionController _controller;
	
	public PIWalkTo(GameObject sourceObject, GameObject destObject, string walkAnim = null, bool shouldFade = true)
	{
		_from = sourceObject;
		_to = destObject;
		_walkAnim = walkAnim;
		_shouldFade = shouldFade;
	}

	public PIWalkTo(Vector3 fromPosition, Vector3 toPosition, string walkAnim = null, bool shouldFade = true)
	{
		_usePosition = true;
		_fromPos = fromPosition;
		_toPos = toPosition;
		_walkAnim = walkAnim;
		_shouldFade = shouldFade;
	}

    public override bool CanInterrupt()
    {
		// _controller is assigned only in Run, and _transitioning is never cleared once set.
		return !_transitioning && _controller != null;
    }

	/// <summary>
	/// In position mode the stored points are used directly. In object mode the walk starts at the
	/// source's street entrance, with the source's navigation path kept for prepending, or at the
	/// peep's position if there is no source. A missing destination is picked from the spawners and
	/// stored in _to. The result is false when no end point exists or the path request is refused.
	/// </summary>
	protected bool ComputePath()
	{
		_startNavPath = null;

		Vector3 start, dest;
		if (_usePosition) {
			start = _fromPos;
			dest = _toPos;
		} else {
			if (_from != null) {
				_startNavPath = NavigationPath.GetNavigationPath(_from);
				start = NavigationPath.GetStreetEntrance(_from);
			} else {
				start = _controller.transform.position;
			}
			if (_to == null) {
				PeepManager.PeepSpawner ps = PeepManager.Instance.ChooseEndPoint(_controller.gameObject);
				if (ps == null || ps.entity == null) {
					return false;
				}
				_to = ps.entity;
			}
			dest = NavigationPath.GetStreetEntrance(_to);
		}

		return _controller.NavAgent.RequestPath(start, dest);
	}

    public override IEnumerator Run(InteractionController controller)
    {
		_controller = controller as PeepInteractionController;

		string animMapping = (string.IsNullOrEmpty(_walkAnim)) ? "walk" : _walkAnim;
		// If the animation mapping is missing, the run ends before any path is requested.
		if (!_controller.PeepAnimationController.ContainsMapping(animMapping)) {
			yield break;
		}

		if (!ComputePath()) {
			yield break;
		}

		while(_controller.NavAgent.Planning) {
			yield return null;
		}
		if (_controller.NavAgent.FailedToFindPath) {
			yield break;
		}

		List<Vector3> path = new List<Vector3>(_controller.NavAgent.Path);
		// The source object's path goes ahead of the planned street path, so the peep first leaves
		// the source along it.
		if (_startNavPath != null) {
			path.InsertRange(0, _startNavPath);
		}

		_controller.PeepAnimationController.PlayAnimation(animMapping);
		_controller.NavAgent.SteerAlongPath(path.ToArray());

		bool choseTransition = false;
		bool fading = false;
		while(!_controller.NavAgent.Arrived) {
			_controller.NavAgent.MovementUpdate(Time.deltaTime);

			// Two thresholds are used: within 20 units the hand-off runs once, and afterwards,
			// within 15 units of the end of the newly steered path, the fade starts once.
			if (!choseTransition && _controller.NavAgent._steeringAgent.GetRemainingDistance() < 20f) {
				// Reached end of path

				// it can happen that there's no dest game object if the destination node is a temporary node and
				// the peeps were asked to go elsewhere
				if (_to == null) {
					yield break;
				}

				_transitioning = true;

				List<Vector3> _endNavPath = NavigationPath.GetNavigationPath(_to, false);
				if (_endNavPath != null) {
					_controller.NavAgent.SteerAlongPath(_endNavPath.ToArray());
				}

				BehaviorSlotSets slots = _to.GetComponent<BehaviorSlotSets>();
				if (slots != null) {
					PeepInteraction nextInteraction = slots.GetInteraction(_controller.gameObject);
					if (nextInteraction != null) {
						_controller.EnqueueInteraction(nextInteraction);
					}
				}

				choseTransition = true;

			} else if (choseTransition && _shouldFade && !fading && _controller.NavAgent._steeringAgent.GetRemainingDistance() < 15f) {
				// Reached transition node
				// Fade peep out
				fading = true;
				_controller.Peep.FadeOut(0.5f, false);
			}

			yield return null;
		}

		yield break;
	}
}
