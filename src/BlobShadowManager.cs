/*
 * Draws one blob shadow per registered transform using a single particle system, which Start
 * creates from a prefab under this object. BlobShadow components add their transforms through
 * RegisterShadow. Each Update emits particles until there are enough, reads them into a buffer,
 * moves each to its transform's offset position and writes them back. A static flag switches the
 * whole system on or off.
 */
using System.Collections.Generic;
using UnityEngine;


public class BlobShadowManager : MonoBehaviour {
  public static BlobShadowManager Instance;
  public GameObject systemPrefab;
  private ParticleSystem system;
  public LayerMask BlobShadowLayerMask;

  public float offsetAngle = 30f;
  public float offsetLength = 7f;
  public float rotationAngle = -140f;

  /// <summary>
  /// Reusable buffer for GetParticles. Update enlarges it to the live count plus 10 when it is too
  /// small, so 12 particles give 22 slots.
  /// </summary>
  ParticleSystem.Particle[] particles = new ParticleSystem.Particle[10];
  List<Transform> transforms = new List<Transform>(0);

  private static bool _shadowsEnabled = true;
  public static bool BlobShadowsEnabled = true;

  void Awake() {
    if (Instance == null) {
      Instance = this;
    }
  }
  void Start() {
    GameObject go = Instantiate(systemPrefab) as GameObject;
    go.transform.parent = transform;
    go.transform.localPosition = Vector3.zero;
    ParticleSystem[] systems =  go.GetComponentsInChildren<ParticleSystem>(true);
    system = systems[0];
    system.gameObject.SetActive(_shadowsEnabled);
}

  /// <summary>
  /// Static so it can be called before any manager exists. Start later applies the stored value
  /// when it activates the system.
  /// </summary>
  public static void SetShadowsEnabled(bool enable) {
    if (_shadowsEnabled != enable) {
      _shadowsEnabled = enable;
      // in cast it's not visisble yet.
      if (Instance != null && Instance.system != null) {
        Instance.system.gameObject.SetActive(_shadowsEnabled);
      }
    }
  }

  public void RegisterShadow(Transform t) {
    transforms.Add(t);
  }

  Vector3 GetPosition(Transform t) {
    // With the default values, rotating (7,0,0) by 30° about Y gives about (6.06, 0, -3.5). Each
    // shadow sits at that world offset plus 0.1 up, whatever the transform's own rotation.
    Vector3 direction = Quaternion.Euler(0, offsetAngle, 0) * new Vector3(offsetLength, 0, 0);
    return t.position + new Vector3(0, 0.1f, 0) + direction;
  }

  float GetRotation(Transform t) {
    return rotationAngle + offsetAngle;
  }

  public void Update() {
    if (!_shadowsEnabled || !BlobShadowsEnabled) {
      return;
    }

    if (system.particleCount < transforms.Count) {
      system.Emit(transforms.Count - system.particleCount);
    }
    if (particles.Length < system.particleCount) {
      particles = new ParticleSystem.Particle[system.particleCount + 10];
    }
    int p = system.GetParticles(particles);

    // Walks backwards so that RemoveAt does not shift entries still to be visited.
    for (int i = transforms.Count - 1; i >= 0; i--) {
      // clean up any sticks that have been moved or removed.
      if (transforms[i] == null) {
        transforms.RemoveAt(i);
      } else if (i < particles.Length) {
        particles[i].lifetime = 0.1f;
        if (transforms[i].gameObject.activeInHierarchy) {
          particles[i].position = GetPosition(transforms[i]);
          particles[i].rotation = GetRotation(transforms[i]);
        } else {
          // Move offscreen for particle excess
          particles[i].position = new Vector3(0, -1000, 0);
        }
      }
    }

    // Particles with no matching transform are parked offscreen.
    for (int i = transforms.Count; i < p; i++) {
      // Move offscreen for particle excess
      particles[i].position = new Vector3(0, -1000, 0);
    }

    system.SetParticles(particles, p);
  }
}
