/*
 * Marker component: ObsoleteEntityChecker treats any prefab carrying it as obsolete.
 */
using UnityEngine;

public class ObsoleteEntity : MonoBehaviour
{
}
