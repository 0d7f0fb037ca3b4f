/*
 * Field attributes that check a value through Eval, returning true when it passes; AllowMultiple
 * lets several checks stack on one field.
 */
using System;
using UnityEngine;

[AttributeUsage(
	AttributeTargets.Field,
	Inherited = false,
	AllowMultiple = true)]
public abstract class ProtoValidate : Attribute {
	public abstract bool Eval(object o);
}

[AttributeUsage(
	AttributeTargets.Field,
	Inherited = false,
	AllowMultiple = true)]
public class ProtoValidateNonNegativeInt32 : ProtoValidate {
	public override bool Eval(object o) {
		// The unboxing cast throws unless o is a boxed Int32, so -1 gives false and 0 gives true.
		Int32 val = (Int32)o;
		return val >= 0;
	}
}
