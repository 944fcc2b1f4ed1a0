/*
 * Holds the core configuration for the whole application and, from its registered condition and
 * action types, builds lookups that pair each rule part with an editing view model and a XAML
 * view. SetConfiguration must run before any getter: it stores the configuration and fills the two
 * type maps and the two merged resource dictionaries, and the getters only hand back what it
 * built. Conditions and actions follow the same naming scheme, differing only in namespace and
 * folder.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FileJuggler.ViewModels;
using FileJuggler.ViewModels.Conditions;
using FileJuggler.ViewModels.Actions;
using FileJugglerCore;
using FileJugglerCore.Conditions;
using FileJugglerCore.Actions;

namespace FileJuggler
{
    public static class AppConfig
    {
        private static CoreConfig config;

        private static Dictionary<Type, Type> conditionViewModels = new Dictionary<Type, Type>();
        private static Dictionary<Type, Type> actionViewModels = new Dictionary<Type, Type>();
        private static ResourceDictionary conditionViews = new ResourceDictionary();
        private static ResourceDictionary actionViews = new ResourceDictionary();

        public static void SetConfiguration(CoreConfig configuration)
        {
            config = configuration;

            // Create dictionaries of condition/action class types and views.

            foreach (RegisteredClass rc in configuration.RegisteredConditions)
            {
                // The view model is found purely by name, so a condition class Foo needs
                // FileJuggler.ViewModels.Conditions.FooViewModel; because the name has no assembly
                // part, Type.GetType looks only in the calling assembly and mscorlib, and a
                // missing class stops setup with an exception.
                Type t = Type.GetType("FileJuggler.ViewModels.Conditions." + rc.Type.Name + "ViewModel");
                if (t == null)
                    throw new Exception("No ViewModel found for this condition type: " + rc.Type.Name);
                conditionViewModels[rc.Type] = t;


                // Each condition's view is its own XAML resource dictionary at
                // Controls\Conditions\<name>.xaml, merged into one dictionary so a lookup on
                // ConditionViews searches all of them.
                string sourcePath = @"Controls\Conditions\" + rc.Type.Name + ".xaml";
                ResourceDictionary rd = new ResourceDictionary();
                rd.Source = new Uri(sourcePath, UriKind.Relative);
                conditionViews.MergedDictionaries.Add(rd);
            }

            foreach (RegisteredClass rc in configuration.RegisteredActions)
            {
                Type t = Type.GetType("FileJuggler.ViewModels.Actions." + rc.Type.Name + "ViewModel");
                if (t == null)
                    throw new Exception("No ViewModel found for this action type: " + rc.Type.Name);
                actionViewModels[rc.Type] = t;

                string sourcePath = @"Controls\Actions\" + rc.Type.Name + ".xaml";
                ResourceDictionary rd = new ResourceDictionary();
                rd.Source = new Uri(sourcePath, UriKind.Relative);
                actionViews.MergedDictionaries.Add(rd);
            }
        }


        /// <summary>
        /// These read through config, so they throw a null reference exception if used before
        /// SetConfiguration.
        /// </summary>
        public static ReadOnlyCollection<RegisteredClass> RegisteredConditions { get { return config.RegisteredConditions; } }
        public static Dictionary<Type, Type> ConditionViewModels { get { return conditionViewModels; } }
        public static ResourceDictionary ConditionViews { get { return conditionViews; } }
        public static ReadOnlyCollection<RegisteredClass> RegisteredActions { get { return config.RegisteredActions; } }
        public static Dictionary<Type, Type> ActionViewModels { get { return actionViewModels; } }
        public static ResourceDictionary ActionViews { get { return actionViews; } }

        public static string ConfigurationPath { get { return config.ConfigurationPath; } }

    }
}
