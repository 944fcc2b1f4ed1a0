using System;

namespace FileJugglerCore
{
    /// <summary>A condition or action class offered in the rule editor.</summary>
    public class RegisteredClass
    {
        public RegisteredClass(Type type, string name, string group, int order)
        {
            Type = type;
            Name = name;
            Group = group;
            Order = order;
        }

        public Type Type { get; }
        public string Name { get; }
        public string Group { get; }
        public int Order { get; }
    }
}
