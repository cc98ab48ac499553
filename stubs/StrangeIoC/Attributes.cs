// Stands in for StrangeIoC's injection attributes (global namespace, read by TallenorRoot).
using System;

/// <summary>Marks a property or field that the injector fills.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class InjectAttribute : Attribute
{
}

/// <summary>Marks a method the injector calls after filling the [Inject] members.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PostConstructAttribute : Attribute
{
}
