using UnityEngine;

/// <summary>
/// The runner the engine keeps for action sequences (SVActionSequence of SVProtoAction). The
/// startup adds it; no part of this game starts a sequence through it, so it has nothing to run.
/// </summary>
public class SVActionManager : MonoBehaviour
{
}
