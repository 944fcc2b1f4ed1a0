/*
 * Row model for one file in a rule's file list. It is built from a RuleFileInformation, keeps
 * display strings beside sortable raw values, and listens to the rule's FileProcessed event to
 * switch from Pending to Processed.
 */
using System;
using System.IO;

using FileJugglerCore.State;
using FileJugglerCore;

namespace FileJuggler.ViewModels
{
	public class FileListItemViewModel : BaseViewModel
	{
		public string FilePath { get; set; }

		public string FolderPath { get; private set; }

		public string FileName { get; private set; }

		/// <summary>
		/// Set once from the rule state at construction, and afterwards only by RuleFileProcessed.
		/// </summary>
		public bool Ignored { get; private set; }

		public string IgnoredStatus
		{
			get 
			{
				if (this.Ignored == true)
				{
					return "Processed";
				}
				else
				{
					return "Pending";
				}
			}
		}

		public string Size { get; set; }
		public long SizeSort { get; set; }

		public string Accessed { get; set; }
		public DateTime AccessedSort { get; set; }

		public string Created { get; set; }
		public DateTime CreatedSort { get; set; }

		public string Modified { get; set; }
		public DateTime ModifiedSort { get; set; }


		public FileListItemViewModel(FileJugglerCore.RuleFileInformation ruleFileInformation, FileJugglerCore.Rule rule, string sourceWatchDirectoryPath)
		{
			this.FilePath = ruleFileInformation.FullName;
			this.FolderPath = Path.GetDirectoryName(this.FilePath);
			// A path relative to the watched folder: C:\In\Sub\a.txt with C:\In gives Sub\a.txt.
			// The file path must begin with sourceWatchDirectoryPath.
			this.FileName = this.FilePath.Substring(sourceWatchDirectoryPath.Length).TrimStart('\\');
			
			this.Ignored = rule.State.ShouldIgnoreFile(ruleFileInformation);

			// Integer division truncates, so 1500 bytes shows "1 Kb" and anything under 1024 shows
			// "0 Kb"; SizeSort keeps the exact byte count for sorting.
			this.Size = (ruleFileInformation.Length / 1024).ToString() + " Kb";
			this.SizeSort = ruleFileInformation.Length;

			this.Created = ruleFileInformation.Created.ToString();
			this.CreatedSort = ruleFileInformation.Created;

			this.Accessed = ruleFileInformation.Accessed.ToString();
			this.AccessedSort = ruleFileInformation.Accessed;

			this.Modified = ruleFileInformation.Modified.ToString();
			this.ModifiedSort = ruleFileInformation.Modified;

			// The handler stays attached to the rule, and a match needs the exact same full path
			// string.
			rule.FileProcessed += this.RuleFileProcessed;
		}

		void RuleFileProcessed(object sender, FileProcessEventArgs e)
		{
			if (this.FilePath == e.FilePath)
			{
				this.Ignored = true;
				this.OnPropertyChanged("Ignored");
				this.OnPropertyChanged("IgnoredStatus");
			}
		}
	}
}
