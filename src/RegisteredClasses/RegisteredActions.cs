/*
 * The registered actions as AppConfig built them. The list itself is the action dropdown; it also
 * gives the view-model type for each action type and the merged action views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FileJuggler.ViewModels;

namespace FileJuggler.RegisteredClasses
{
    public class RegisteredActions : List<RegisteredClassViewModel>
    {
        public RegisteredActions()
            : base(AppConfig.RegisteredActions.OrderBy(rc => rc.Order).Select(rc => new RegisteredClassViewModel(rc.Type, rc.Name, rc.Group, rc.Order)))
        {
        }

        public Dictionary<Type, Type> ViewModels => AppConfig.ActionViewModels;
        public ResourceDictionary Views => AppConfig.ActionViews;
    }
}
