using System;

namespace aqua.Aspects
{
    /// <summary>
    /// Marks a method that runs very often (e.g. on every request): keep it free of logging, locking and
    /// database round trips that are not strictly needed. Informational only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class HotPathAttribute : Attribute
    {
    }
}
