/*
 * Payload for CopyRuleItemRequested, holding the item and the EditCopy flag passed to
 * RequestCopyRuleItem.
 */
using FileJugglerCore;

namespace FileJuggler.ViewModels
{
	public class CopyRuleItemRequest
	{
		public RuleItem RuleItem { get; set; }

		public bool EditCopy { get; set; }
	}
}
