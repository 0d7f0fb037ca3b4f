/*
 * Loops forever: the peep idles for the length of the "stand and look" animation, then picks a
 * spawner end point and walks a planned path to its street entrance. Any failure in choosing,
 * distance, requesting or planning restarts the loop, so the peep idles again before every new
 * attempt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PIWalkForever : PIWalkTo
{
	private const float MIN_DIST = 20f;

    public PIWalkForever() : base(null, null, null, true) {}

	public override IEnumerator Run(InteractionController controller)
	{
		_controller = controller as PeepInteractionController;
		while (true) {
			float duration = _controller.PeepAnimationController.PlayAnimation("stand and look");
			yield return new WaitForSeconds(duration);

			Vector3 pathRequestStart = _controller.transform.position;

			PeepManager.PeepSpawner ps = PeepManager.Instance.ChooseEndPoint(_controller.gameObject);
			if (ps == null || ps.entity == null) {
				continue;
			}

			GameObject destObject = ps.entity;
			Vector3 pathRequestEnd = NavigationPath.GetStreetEntrance(destObject);
			// Destinations nearer than MIN_DIST are skipped; one 12 units away, for example, leads
			// to another idle and a fresh pick.
			if (Vector3.Distance(pathRequestStart, pathRequestEnd) < MIN_DIST) {
				continue;
			}

			if (!_controller.NavAgent.RequestPath(pathRequestStart, pathRequestEnd)) {
				continue;
			}

			while (_controller.NavAgent.Planning) {
				yield return null;
			}
			if (_controller.NavAgent.FailedToFindPath) {
				continue;
			}

			List<Vector3> path = new List<Vector3>(_controller.NavAgent.Path);
			_controller.PeepAnimationController.PlayAnimation("walk");
			_controller.NavAgent.SteerAlongPath(path.ToArray());

			while(!_controller.NavAgent.Arrived) {
				_controller.NavAgent.MovementUpdate(Time.deltaTime);
				yield return null;
			}
		}
	}
}
