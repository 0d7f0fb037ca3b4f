/*
 * Marker attribute for classes that holds no data, so only its presence on a class carries
 * meaning.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class ProtoSkipOverrideCodeGenAttribute : Attribute
{
}
