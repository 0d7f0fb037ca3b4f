/*
 * Unity MonoBehaviour whose Start hook, run once before the first frame, does nothing.
 */
using UnityEngine;
using ProtoBuf;

public class SVPlayerExample : MonoBehaviour
{

    void Start()
    {
    }
}
