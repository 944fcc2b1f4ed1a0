using System;
using FileJugglerCore.Log;
using LiteDB;

namespace FileJugglerCore.Variables
{
    /// <summary>
    /// A value read from a file (or its surroundings). Text fields refer to a variable with the
    /// token |Id|.
    /// </summary>
    public abstract class Variable : ICloneable
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public int GroupOrder { get; set; }
        public int Order { get; set; }
        public VariableType Type { get; set; }
        public bool Primary { get; set; }

        /// <summary>The condition class that tests this variable; null if it cannot be a condition.</summary>
        [BsonIgnore]
        public virtual Type ConditionType => null;

        /// <summary>The value last computed.</summary>
        [BsonIgnore]
        public string Content { get; set; }

        public abstract string GetValue(RuleFileInformation fileInformation, IFileJugglerLogger logger);

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
