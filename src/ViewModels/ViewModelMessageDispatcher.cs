/*
 * Event hub that lets view models ask the window or controller for actions without holding
 * references to them. Each Request method raises its matching event only when it has subscribers,
 * so a request with none has no effect.
 */
using System;

using FileJuggler.ViewModels.RuleViewModels;

using FileJugglerCore;

namespace FileJuggler.ViewModels
{
	public class ViewModelMessageDispatcher
	{
		public event EventHandler<RuleItemViewModel> SaveRuleItemRequested;
		/// <summary>
		/// The dispatcher itself is passed as sender here and in RequestShowRuleItemInLog, while
		/// the sender-taking methods pass the caller's value through.
		/// </summary>
		public void RequestSaveRuleItem(RuleItemViewModel ruleItemViewModel)
		{
			if (this.SaveRuleItemRequested != null)
			{
				this.SaveRuleItemRequested(this, ruleItemViewModel);
			}
		}

		public event EventHandler ConfigurationSaved;
		public void SetConfigurationSaved()
		{
			if (this.ConfigurationSaved != null)
			{
				this.ConfigurationSaved(this, EventArgs.Empty);
			}
		}

		public event EventHandler<FileJugglerCore.RuleItem> ShowRuleItemInLogRequested;
		public void RequestShowRuleItemInLog(FileJugglerCore.RuleItem rule)
		{
			if (this.ShowRuleItemInLogRequested != null)
			{
				this.ShowRuleItemInLogRequested(this, rule);
			}
		}

		public event EventHandler<CopyRuleItemRequest> CopyRuleItemRequested;
		/// <summary>
		/// The CopyRuleItemRequest is built only when someone listens, and carries the item and the
		/// EditCopy flag.
		/// </summary>
		public void RequestCopyRuleItem(object sender, FileJugglerCore.RuleItem ruleItem, bool editCopy)
		{
			if (this.CopyRuleItemRequested != null)
			{
				var args = new CopyRuleItemRequest();
				args.RuleItem = ruleItem;
				args.EditCopy = editCopy;
				
				this.CopyRuleItemRequested(sender, args);
			}
		}

		public event EventHandler<RuleItem> EditRuleItemRequested;
		public void RequestEditRuleItem(object sender, RuleItem ruleItem)
		{
			if(this.EditRuleItemRequested != null)
			{
				this.EditRuleItemRequested(sender, ruleItem);
			}
		}

		public event EventHandler<RuleItemViewModel> CloseRuleItemRequested;
		/// <summary>
		/// MainWindow subscribes to this and removes the tab whose view model is the same instance
		/// as the one passed.
		/// </summary>
		public void RequestCloseRuleItem(object sender, RuleItemViewModel ruleItem)
		{
			if (this.CloseRuleItemRequested != null)
			{
				this.CloseRuleItemRequested(sender, ruleItem);
			}
		}

		public event EventHandler<RuleItem> DeleteRuleItemRequested;
		public void RequestDeleteRuleItem(object sender, RuleItem ruleItem)
		{
			if(this.DeleteRuleItemRequested != null)
			{
				this.DeleteRuleItemRequested(sender, ruleItem);
			}
		}
	}
}
