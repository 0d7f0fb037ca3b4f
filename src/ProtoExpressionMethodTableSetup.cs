using System;

/// <summary>
/// Usable only on methods, and at most once per method.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class ProtoExpressionMethodTableSetup : Attribute
{

}
