/*
 * Turns one stored log document into display fields: time, level, a message whose {key}
 * placeholders are filled from the document's other fields, the file, the rule and a readable rule
 * description. An instance can start as a "Loading..." placeholder and be filled later by
 * SetDocument, or carry a plain message set through SetMessage. HasDocument tells whether either
 * has happened.
 */
using FileJugglerCore.Log;
using LiteDB;
using System;
using System.Collections.Generic;

namespace FileJuggler.ViewModels
{
	/// <summary>
	/// Class DatabaseLogItemViewModel.
	/// </summary>
	public class DatabaseLogItemViewModel
	{
		private Dictionary<Guid, string> RuleDescriptions { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseLogItemViewModel"/> class.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="ruleDescriptions">The rule descriptions.</param>
		public DatabaseLogItemViewModel(BsonDocument document,
			Dictionary<Guid, string> ruleDescriptions)
		{
			this.RuleDescriptions = ruleDescriptions;
			this.SetDocument(document);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseLogItemViewModel" /> class.
		/// </summary>
		/// <param name="ruleDescriptions">The rule descriptions.</param>
		public DatabaseLogItemViewModel(Dictionary<Guid, string> ruleDescriptions)
		{
			this.RuleDescriptions = ruleDescriptions;
			this.Time = "Loading...";
		}

		/// <summary>
		/// Gets a value indicating whether this instance has document.
		/// </summary>
		/// <value><c>true</c> if this instance has document; otherwise, <c>false</c>.</value>
		public bool HasDocument { get; private set; }

		/// <summary>
		/// Sets the document.
		/// </summary>
		/// <param name="document">The document.</param>
		public void SetDocument(BsonDocument document)
		{
			// Underscore keys hold the record's own fields: _t is the time, _mt the message with
			// placeholders and _l the level.
			DateTime time = (DateTime)BsonMapper.Global.Deserialize(typeof(DateTime), document["_t"]);
			this.Time = time.ToString();

			this.Message = document["_mt"];
			this.Level = document["_l"];

			// Debug messages are indented by three spaces.
			if (this.Level == "Debug") this.Message = "   " + this.Message;
				
			// Every key without an underscore is a property. For example, with _mt "Moved {file}"
			// and file "a.txt", the message becomes "Moved a.txt". Properties with an empty value
			// leave their placeholder untouched.
			foreach (string key in document.Keys)
			{
				if (!key.StartsWith("_"))
				{
					string value = document[key].IsString
							? document[key].AsString
							: document[key].ToString();

					if (!string.IsNullOrEmpty(value))
					{
						this.Message = this.Message.Replace("{" + key + "}", value);
						// The file and rule values are also kept for their own columns.
						if (key == "file") this.File = value;
						if (key == "rule") this.Rule = value;
					}
				}
			}
			// The rule is shown by its description when it parses as a Guid found in the map;
			// otherwise the raw rule text is shown, or null if the document had no rule.
			if (Guid.TryParse(this.Rule, out Guid ruleId)
				&& this.RuleDescriptions.ContainsKey(ruleId))
			{
				this.RuleDescription = this.RuleDescriptions[ruleId];
			}
			else
			{
				this.RuleDescription = this.Rule;
			}

			this.HasDocument = true;
		}

		/// <summary>
		/// Sets the message.
		/// </summary>
		/// <param name="message">The message.</param>
		public void SetMessage(string message)
		{
			// Used for the limit row; HasDocument is set so that the row counts as loaded.
			this.Message = message;
			this.Time = "";
			this.HasDocument = true;
		}

		/// <summary>
		/// Gets the time.
		/// </summary>
		/// <value>The time.</value>
		public string Time { get; private set; }
		/// <summary>
		/// Gets the level.
		/// </summary>
		/// <value>The level.</value>
		public string Level { get; private set; }
		/// <summary>
		/// Gets the message.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; private set; }
		/// <summary>
		/// Gets the file.
		/// </summary>
		/// <value>The file.</value>
		public string File { get; private set; }
		/// <summary>
		/// Gets the rule.
		/// </summary>
		/// <value>The rule.</value>
		public string Rule { get; private set; }
		/// <summary>
		/// Gets the rule description.
		/// </summary>
		/// <value>The rule description.</value>
		public string RuleDescription { get; private set; }
	}
}
