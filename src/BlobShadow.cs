using UnityEngine;

// Instead of moving the shadow via script, use a particle effect.
// This forces the shadow to be below the player no matter what rotation they are at,
// avoiding heavy perspective inaccuracies.
public class BlobShadow : MonoBehaviour {
  /// <summary>
  /// Registration is all this component does, so it turns itself off afterwards.
  /// </summary>
  void Start() {
    BlobShadowManager.Instance.RegisterShadow(transform);
    enabled = false; // dont run the update loop anyway
  }
}
