/*
 * Code annotations for analysis tools: NotNull marks a value that must not be null, and
 * UsedImplicitly marks a member that is used only through reflection or XAML. They have no effect
 * at run time.
 */
using System;

namespace FileJuggler.Annotations
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
