/*
 * An empty MonoBehaviour with no fields, methods or behavior of its own.
 */
#pragma warning disable 219
using UnityEngine;
using Wellezo.Core.Apptamination;
using Wellezo.Core.Util;
using Wellezo.Dravalin;

public class DebugFilterController : MonoBehaviour
{
}
