/*
 * Editor for a file type condition, offering an is/is-not choice and five fixed file types, each
 * paired with a display name. The constructor selects the items matching the model, and the
 * setters write the chosen enum values straight back to it.
 */
using System.ComponentModel;
using System.Linq;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileSystem;

namespace FileJuggler.ViewModels.Conditions
{
    /// <summary>
    /// Display pairing for a file type value.
    /// </summary>
    public class FileTypeItem
    {
        public FileTypes Type { get; set; }
        public string Name { get; set; }
    }
    public class FileTypeExpressionsItems
    {
        public FileTypeExpressions Expression { get; set; }
        public string Name { get; set; }
    }
    public class FileTypeVariableConditionViewModel : ConditionViewModel
    {
        private FileTypeVariableCondition fileType;
        private FileTypeExpressionsItems fileTypeExpressionsItem;
        private FileTypeItem fileFileTypeItem;

        private BindingList<FileTypeExpressionsItems> fileTypeExpressionsItems = new BindingList<FileTypeExpressionsItems>();
        private BindingList<FileTypeItem> fileTypeItems = new BindingList<FileTypeItem>();

        public FileTypeVariableConditionViewModel(FileTypeVariableCondition condition, ViewModelServices viewModelServices) : base(condition, viewModelServices) 
        {
            // fileType is assigned first because both selections below read it.
            fileType = condition;
            fileTypeExpressionsItems.Add(new FileTypeExpressionsItems { Expression = FileTypeExpressions.TypeIs, Name = "Is" });
            fileTypeExpressionsItems.Add(new FileTypeExpressionsItems { Expression = FileTypeExpressions.TypeIsNot, Name = "Is not" });
            // First throws if the model's expression is neither of the two listed values, whereas
            // an unlisted file type below just leaves the selection null.
            fileTypeExpressionsItem = fileTypeExpressionsItems.First(x => x.Expression == fileType.FileTypeExpression);
            
            fileTypeItems.Add(new FileTypeItem { Type = FileTypes.Audio, Name = "Audio" });
            fileTypeItems.Add(new FileTypeItem { Type = FileTypes.Compressed, Name = "Compressed" });
            fileTypeItems.Add(new FileTypeItem { Type = FileTypes.Document, Name = "Document" });
            fileTypeItems.Add(new FileTypeItem { Type = FileTypes.Image, Name = "Image" });
            fileTypeItems.Add(new FileTypeItem { Type = FileTypes.Video, Name = "Video" });
            fileFileTypeItem = fileTypeItems.FirstOrDefault(x => x.Type == fileType.FileTypeSelected);
        }

        public BindingList<FileTypeExpressionsItems> FileTypeExpressionsItems => fileTypeExpressionsItems;
        /// <summary>
        /// Setting writes the expression into the model immediately and raises a change the owning
        /// switcher relays; null cannot be assigned since the value is dereferenced.
        /// </summary>
        public FileTypeExpressionsItems FileTypeExpressionsItem 
        {
            get => fileTypeExpressionsItem;
            set
            {
                fileTypeExpressionsItem = value;
                fileType.FileTypeExpression = value.Expression;
                OnPropertyChanged(nameof(FileTypeExpressionsItem));
            }
        }

        public BindingList<FileTypeItem> FileTypeItems => fileTypeItems;
        /// <summary>
        /// Same write-through for the file type, bound under the name FileTypeSelected.
        /// </summary>
        public FileTypeItem FileTypeSelected 
        {
            get => fileFileTypeItem;
            set
            {
                fileFileTypeItem = value;
                fileType.FileTypeSelected = value.Type;
                OnPropertyChanged(nameof(FileTypeSelected));
            }
        }
    }
}
