/*
 * Catch-all entry for the condition list, with no type, group "Other variable", and both Order and
 * GroupOrder at int.MaxValue, so it sorts last.
 */
namespace FileJuggler.ViewModels
{
	public class OtherVariableConditionViewModel : RegisteredClassViewModel
	{
		public OtherVariableConditionViewModel(string name)
			: base(null, name, "Other variable", int.MaxValue)
		{
			this.GroupOrder = int.MaxValue;
		}
	}
}
