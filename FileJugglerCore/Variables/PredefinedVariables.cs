/*
 * Builds the list of variables offered to rules. Make sets a fixed id, display name, group and
 * position on a fresh instance of each kind. Group order and order sort the list into File, Dates,
 * Custom dates, File contents and Computer, and Type separates built-in variables from templates
 * the user copies. Only the four file variables are marked Primary.
 */
using System;
using System.Collections.Generic;
using FileJugglerCore.Variables.Computer;
using FileJugglerCore.Variables.CustomDateAndTime;
using FileJugglerCore.Variables.Dates;
using FileJugglerCore.Variables.FileContents;
using FileJugglerCore.Variables.FileNameAndPath;
using FileJugglerCore.Variables.FileProperties;

namespace FileJugglerCore.Variables
{
    /// <summary>
    /// The built-in variables and the templates users make their own variables from. Ids are fixed so
    /// that saved rules find them again.
    /// </summary>
    public static class PredefinedVariables
    {
        /// <summary>
        /// Only these four ids are exposed as fields. The other ids appear only inline in the list
        /// that Create builds.
        /// </summary>
        public static readonly Guid FileNameId = new Guid("6f1c2a01-0000-4000-8000-000000000001");
        public static readonly Guid FileExtensionId = new Guid("6f1c2a01-0000-4000-8000-000000000002");
        public static readonly Guid FileSizeId = new Guid("6f1c2a01-0000-4000-8000-000000000003");
        public static readonly Guid FileTypeId = new Guid("6f1c2a01-0000-4000-8000-000000000004");

        /// <summary>
        /// Each call returns new instances, so a caller can change Content or settings without
        /// touching another caller's list.
        /// </summary>
        public static List<Variable> Create()
        {
            // The three date variables and the three custom date variables share names and differ
            // only by Group. Computer name has group order 9, which sorts it after the groups
            // numbered 1 to 4.
            return new List<Variable>
            {
                Make(new FileNameVariable(), FileNameId, "File name", "File", 1, 1, VariableType.Predefined, true),
                Make(new FileExtensionVariable(), FileExtensionId, "File extension", "File", 1, 2, VariableType.Predefined, true),
                Make(new FileSizeVariable(), FileSizeId, "File size", "File", 1, 3, VariableType.Predefined, true),
                Make(new FileTypeVariable(), FileTypeId, "File type", "File", 1, 4, VariableType.Predefined, true),

                Make(new CreatedDateVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000011"), "Created date", "Dates", 2, 1, VariableType.Predefined, false),
                Make(new ModifiedDateVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000012"), "Modified date", "Dates", 2, 2, VariableType.Predefined, false),
                Make(new AccessedDateVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000013"), "Accessed date", "Dates", 2, 3, VariableType.Predefined, false),

                Make(new CreatedCustomDateVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000021"), "Created date", "Custom dates", 3, 1, VariableType.UserCreatable, false),
                Make(new ModifiedCustomDateVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000022"), "Modified date", "Custom dates", 3, 2, VariableType.UserCreatable, false),
                Make(new AccessedCustomDateVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000023"), "Accessed date", "Custom dates", 3, 3, VariableType.UserCreatable, false),

                Make(new FileContentsRegexVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000041"), "Regular expression", "File contents", 4, 1, VariableType.UserCreatable, false),
                Make(new FileContentsWordlistVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000042"), "Word list", "File contents", 4, 2, VariableType.UserCreatable, false),
                Make(new FileContentsDictionaryVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000043"), "Dictionary", "File contents", 4, 3, VariableType.UserCreatable, false),
                Make(new FileContentsPatternVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000044"), "Pattern", "File contents", 4, 4, VariableType.UserCreatable, false),
                Make(new FileContentsDateVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000045"), "Date", "File contents", 4, 5, VariableType.UserCreatable, false),

                Make(new ComputerNameVariable(), new Guid("6f1c2a01-0000-4000-8000-000000000031"), "Computer name", "Computer", 9, 1, VariableType.ComputerName, false),
            };
        }

        /// <summary>
        /// Sets the shared properties on the given instance and returns it, so that the call can
        /// sit inline in the list initializer.
        /// </summary>
        private static Variable Make(Variable variable, Guid id, string name, string group, int groupOrder, int order, VariableType type, bool primary)
        {
            variable.Id = id;
            variable.Name = name;
            // Title starts out equal to Name.
            variable.Title = name;
            variable.Group = group;
            variable.GroupOrder = groupOrder;
            variable.Order = order;
            // Type comes from the caller, not from the variable class. The file and date variables
            // are Predefined, the custom date and content variables are UserCreatable templates,
            // and the computer name is ComputerName.
            variable.Type = type;
            variable.Primary = primary;
            return variable;
        }
    }
}
