using System;

namespace FileJugglerCore.Annotations
{
    /// <summary>Marks a method that raises PropertyChanged for the property named by its argument (for analysis tools).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
