/*
 * Code annotation that marks a method raising PropertyChanged, so that analysis tools treat its
 * string argument as a property name. It has no effect at run time.
 */
using System;

namespace FileJugglerCore.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute() { }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
