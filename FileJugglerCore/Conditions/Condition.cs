using System;
using FileJugglerCore.Log;

namespace FileJugglerCore.Conditions
{
    /// <summary>A test on a file; conditions form a tree under a rule.</summary>
    public abstract class Condition : ICloneable
    {
        public abstract ConditionResult Evaluate(RuleFileInformation fileInformation, IFileJugglerLogger logger);

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class ConditionResult
    {
        public ConditionResult(bool result)
        {
            Result = result;
        }

        public bool Result { get; }
    }
}
