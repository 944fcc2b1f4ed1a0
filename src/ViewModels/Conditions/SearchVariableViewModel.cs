/*
 * One entry of a text condition's search dropdown: plain text, a search variable, "Other..." (opens
 * the variable window) or the other variable chosen there.
 */
using System;
using FileJuggler.ViewModels.Variables;

namespace FileJuggler.ViewModels.Conditions
{
    public enum SearchVariableViewModelKind
    {
        Text,
        Variable,
        Other,
        SelectedOther
    }

    public class SearchVariableViewModel
    {
        public SearchVariableViewModel(SearchVariableViewModelKind kind)
        {
            Kind = kind;
        }

        public SearchVariableViewModel(VariableViewModel variableViewModel, SearchVariableViewModelKind kind)
        {
            VariableViewModel = variableViewModel;
            Kind = kind;
        }

        public SearchVariableViewModelKind Kind { get; }
        public VariableViewModel VariableViewModel { get; }

        /// <summary>
        /// Guid.Empty for the Text and Other entries, which hold no variable.
        /// </summary>
        public Guid Id => VariableViewModel?.Id ?? Guid.Empty;

        public string Title
        {
            get
            {
                switch (Kind)
                {
                    case SearchVariableViewModelKind.Text:
                        return "Text";
                    case SearchVariableViewModelKind.Other:
                        return "Other...";
                    default:
                        return VariableViewModel.Title;
                }
            }
        }
    }
}
