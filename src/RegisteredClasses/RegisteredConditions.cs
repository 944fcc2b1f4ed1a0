/*
 * The registered conditions as AppConfig built them: the view-model type for each condition type,
 * the merged condition views, and the conditions offered at the root of a rule (the condition lists).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FileJuggler.ViewModels;
using FileJugglerCore.Conditions;

namespace FileJuggler.RegisteredClasses
{
    public class RegisteredConditions
    {
        public RegisteredConditions()
        {
            RootConditions = AppConfig.RegisteredConditions
                .Where(rc => rc.Type.IsSubclassOf(typeof(ConditionList)))
                .OrderBy(rc => rc.Order)
                .Select(rc => new RegisteredClassViewModel(rc.Type, rc.Name, rc.Group, rc.Order))
                .ToList();
        }

        public IEnumerable<RegisteredClassViewModel> RootConditions { get; }
        public Dictionary<Type, Type> ViewModels => AppConfig.ConditionViewModels;
        public ResourceDictionary Views => AppConfig.ConditionViews;
    }
}
