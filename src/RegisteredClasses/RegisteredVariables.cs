/*
 * At construction, pairs each user-creatable variable type from the controller with a view model
 * type and an editor window type, found by naming convention through reflection. The resulting
 * maps drive view model creation, window creation, making new user variables from a template, and
 * editing clones. Creating the object throws if any user-creatable variable has no matching view
 * model or window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore;
using FileJugglerCore.Variables;
using FileJugglerCore.Variables.FileContents;

namespace FileJuggler.RegisteredClasses
{
    public class RegisteredVariables
    {
        /// <summary>
        /// Both maps are keyed by the concrete variable type.
        /// </summary>
        private readonly Dictionary<Type, Type> variableViewModelTypes = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, Type> variableViewWindowTypes = new Dictionary<Type, Type>();

        private readonly Controller controller;

        public RegisteredVariables(Controller controller)
        {
            this.controller = controller;
            EnumerateVariables();
        }

        /// <summary>
        /// A fixed list of variable types for searches, independent of the controller.
        /// </summary>
        public static IEnumerable<Type> GetAvailableSearchVariables()
        {
            yield return typeof(FileContentsWordlistVariable);
            yield return typeof(FileContentsDictionaryVariable);
            yield return typeof(FileContentsPatternVariable);
            yield return typeof(FileContentsRegexVariable);
            yield return typeof(FileContentsDateVariable);
        }

        /// <summary>
        /// For FileContentsRegexVariable, it looks for
        /// FileJuggler.ViewModels.Variables.FileContentsRegexVariableViewModel, then a view model
        /// named after the direct base class. The window name swaps "ViewModel" for "Window" under
        /// FileJuggler.Controls.Variables, falling back to the view model's base type. Only one
        /// inheritance level is tried.
        /// </summary>
        private void EnumerateVariables()
        {
            foreach (Variable variable in controller.Variables.Where(v => v.Type == VariableType.UserCreatable))
            {
                Type variableType = variable.GetType();

                // Type.GetType without an assembly name searches only the calling assembly and the
                // core library, so these types must live in this assembly.
                Type viewModelType = Type.GetType("FileJuggler.ViewModels.Variables." + variableType.Name + "ViewModel");

                if (viewModelType == null)
                {
                    if (variableType.BaseType != null)
                    {
                        Type viewModelBaseType = Type.GetType("FileJuggler.ViewModels.Variables." + variableType.BaseType.Name + "ViewModel");
                        if (viewModelBaseType != null)
                        {
                            viewModelType = viewModelBaseType;
                        }
                    }
                }

                if (viewModelType == null)
                {
                    throw new Exception("Variable ViewModel doesn't exist for: " + variableType.Name);
                }

                // Each concrete type may appear only once among user-creatable variables, since
                // Add throws on a repeated key.
                variableViewModelTypes.Add(variableType, viewModelType);

                string viewWindowTypeString = "FileJuggler.Controls.Variables." + viewModelType.Name.Replace("ViewModel", "Window");

                Type viewWindowType = Type.GetType(viewWindowTypeString);

                if (viewWindowType == null)
                {
                    if (viewModelType.BaseType != null)
                    {
                        viewWindowTypeString = "FileJuggler.Controls.Variables." + viewModelType.BaseType.Name.Replace("ViewModel", "Window");
                        viewWindowType = Type.GetType(viewWindowTypeString);
                    }
                }



                if (viewWindowType == null)
                {
                    throw new Exception("Variable Window doesn't exist for: " + variableType.Name);
                }

                variableViewWindowTypes.Add(variableType, viewWindowType);
            }
        }

        /// <summary>
        /// Unregistered types fall back to the base VariableViewModel. The chosen type needs a
        /// public constructor taking the variable.
        /// </summary>
        public VariableViewModel CreateViewModel(Variable variable)
        {
            Type viewModelType = typeof(VariableViewModel);
            if (variableViewModelTypes.ContainsKey(variable.GetType()))
            {
                viewModelType = variableViewModelTypes[variable.GetType()];
            }
            return (VariableViewModel) Activator.CreateInstance(viewModelType, variable);
        }

        /// <summary>
        /// Clones the template so it stays untouched, then gives the copy a unique title, the User
        /// type and a fresh Id. Returns the new view model only if the dialog ends with true, and
        /// null otherwise. The variable is not added anywhere here.
        /// </summary>
        public VariableViewModel CreateNewUserVariableUsingWindow(VariableViewModel userCreatableVariable, Window ownerWindow = null)
        {
            Variable newVariable = (Variable) (userCreatableVariable.Variable.Clone());
            VariableViewModel newViewModel = CreateViewModel(newVariable);

            newViewModel.Title = GetNewVariableTitle(userCreatableVariable);
            newViewModel.Type = VariableType.User;
            newViewModel.Id = Guid.NewGuid();

            Window window = CreateWindowForVariable(newViewModel);

            if (ownerWindow != null)
            {
                window.Owner = ownerWindow;
            }

            window.ShowDialog();

            // DialogResult stays null when the window closes without setting it, which counts as
            // cancel.
            if (window.DialogResult.HasValue)
            {
                if (window.DialogResult.Value == true)
                {
                    return newViewModel;
                }
            }

            return null;
        }

        /// <summary>
        /// For Name "Regex", this tries "New regex variable", then "New regex variable #2". From #3
        /// on, it keeps the text up to the last '#' and appends the next number.
        /// </summary>
        private string GetNewVariableTitle(VariableViewModel variable)
        {
            string title = "New " + variable.Name.ToLower() + " variable";

            int variableNumber = 2;
            while (controller.Variables.Any(x => x.Title == title))
            {
                if (variableNumber == 2)
                {
                    title += " #" + variableNumber;
                }
                else
                {
                    title = title.Substring(0, title.LastIndexOf('#') + 1) + variableNumber;
                }
                variableNumber++;
            }

            return title;
        }

        public Window CreateWindowForVariable(VariableViewModel variableViewModel)
        {
            Type type = variableViewModel.Variable.GetType();

            // The indexer throws for types not registered at construction, such as variables that
            // are not user-creatable.
            Type variableWindowType = variableViewWindowTypes[type];

            return (Window)Activator.CreateInstance(variableWindowType, variableViewModel);
        }

        /// <summary>
        /// Edits a clone, so cancelling leaves the original unchanged. It returns the edited clone
        /// on true and the original view model otherwise.
        /// </summary>
        public VariableViewModel EditVariableAsClone(VariableViewModel variableViewModel, Window ownerWindow)
        {
            Variable newVariable = (Variable) (variableViewModel.Variable.Clone());
            VariableViewModel newViewModel = CreateViewModel(newVariable);
            Window window = CreateWindowForVariable(newViewModel);
            window.Owner = ownerWindow;
            window.ShowDialog();
            if (window.DialogResult.HasValue)
            {
                if (window.DialogResult.Value == true)
                {
                    return newViewModel;
                }
            }
            return variableViewModel;
        }
    }
}
