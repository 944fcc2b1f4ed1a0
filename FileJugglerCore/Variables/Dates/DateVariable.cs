/*
 * Gives the created, modified or accessed date of a file as year-month-day text. Each subclass
 * picks one date through GetDate, and the base formats that date and stores it in Content.
 */
using System;
using FileJugglerCore.Log;

namespace FileJugglerCore.Variables.Dates
{
    /// <summary>A date of the file as year-month-day, for example 2024-05-31.</summary>
    public abstract class DateVariable : Variable
    {
        public abstract DateTime GetDate(RuleFileInformation fileInformation);

        public override string GetValue(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            // The time of day is dropped, so two times on the same day give the same text.
            return Content = GetDate(fileInformation).ToString("yyyy-MM-dd");
        }
    }

    public class CreatedDateVariable : DateVariable
    {
        public override DateTime GetDate(RuleFileInformation fileInformation) => fileInformation.Created;
    }

    public class ModifiedDateVariable : DateVariable
    {
        public override DateTime GetDate(RuleFileInformation fileInformation) => fileInformation.Modified;
    }

    public class AccessedDateVariable : DateVariable
    {
        public override DateTime GetDate(RuleFileInformation fileInformation) => fileInformation.Accessed;
    }
}
