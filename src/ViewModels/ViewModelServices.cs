/*
 * Groups the registered-classes accessor, the message dispatcher and a LiteDB-backed state object
 * in one read-only holder, so view models receive these shared services through a single
 * constructor argument.
 */
using FileJuggler.RegisteredClasses;
using FileJugglerCore.State.LiteDb.Controller;

namespace FileJuggler.ViewModels
{
    public class ViewModelServices
    {
        public ViewModelServices(IRegisteredClassesAccessor registeredClassesAccessor, ViewModelMessageDispatcher messageDispatcher, LiteDbEvernoteState evernoteState)
        {
            RegisteredClassesAccessor = registeredClassesAccessor;
            MessageDispatcher = messageDispatcher;
            EvernoteState = evernoteState;
        }

        public IRegisteredClassesAccessor RegisteredClassesAccessor { get; }
        public ViewModelMessageDispatcher MessageDispatcher { get; }
        public LiteDbEvernoteState EvernoteState { get; }
    }
}
