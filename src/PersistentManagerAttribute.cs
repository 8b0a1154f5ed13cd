using System;

/// <summary>
/// Marks a manager that lives in the Managers object every scene holds, so it is there from the
/// loading screen on.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class PersistentManagerAttribute : Attribute
{
}
