/*
 * Orders raycast hits by distance, nearest first, for use in sorting.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class RaySorter : Comparer<RaycastHit>
{
    public override int Compare(RaycastHit x, RaycastHit y)
    {
        return x.distance.CompareTo(y.distance);
    }
}
