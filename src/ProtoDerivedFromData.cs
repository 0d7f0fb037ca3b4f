/*
 * Class-only attribute that stores an integer tag and a base Type, both set through its
 * constructor.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class ProtoDerivedFromData : Attribute
{
	public int tag;
	public Type baseType;
	public ProtoDerivedFromData(int t, Type derivedFrom)
	{
		tag = t;
		baseType = derivedFrom;
	}
}
