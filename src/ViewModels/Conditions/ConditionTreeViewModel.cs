/*
 * Wraps core condition objects so they can be edited in the condition tree. FileTypeViewModel
 * builds fixed lists of expression choices and file type choices, preselects the entries that
 * match the wrapped FileType, and writes each new selection straight back into that FileType.
 * TestConditionViewModel passes its Result through to the wrapped TestCondition without keeping a
 * copy. AddConditionDummy is a tree item that wraps no condition and only passes its parent to the
 * base.
 */
using System;
using System.Linq;
using System.ComponentModel;
using FileJuggler.ViewModels.Conditions;
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Conditions
{
    public class FileTypeViewModel : DescendantConditionViewModel
    {
        /// <summary>
        /// The wrapped condition that the setters change in place, so a selection reaches the core
        /// object as soon as it is made, with no separate save step.
        /// </summary>
        private FileType fileType;
        private BindingList<FileJuggler.ViewModels.FileTypeExpressionsItems> fileTypeExpressionsItems = new BindingList<FileJuggler.ViewModels.FileTypeExpressionsItems>();
        private BindingList<FileJuggler.ViewModels.FileTypeItem> fileTypeItems = new BindingList<FileJuggler.ViewModels.FileTypeItem>();

        public FileTypeViewModel(FileType condition, BaseConditionViewModel parentViewModel) : base(condition, parentViewModel)
        {
            this.fileType = condition;

            fileTypeExpressionsItems.Add(new FileJuggler.ViewModels.FileTypeExpressionsItems()
            {
                Expression = FileTypeExpressions.Is,
                Name = "Is"
            });
            fileTypeExpressionsItems.Add(new FileJuggler.ViewModels.FileTypeExpressionsItems()
            {
                Expression = FileTypeExpressions.NoIs,
                Name = "Is not"
            });
            // First throws InvalidOperationException if the condition holds an expression other
            // than the two listed above. The field is set rather than the property, so
            // construction raises no change notification and writes nothing back.
            this.fileTypeExpressionsItem = fileTypeExpressionsItems.First(x => x.Expression == fileType.FileTypeExpression);

            fileTypeItems.Add(new FileJuggler.ViewModels.FileTypeItem()
            {
                Type = FileJugglerCore.FileSystem.FileTypes.Audio,
                Name = "Audio"
            });
            fileTypeItems.Add(new FileJuggler.ViewModels.FileTypeItem()
            {
                Type = FileJugglerCore.FileSystem.FileTypes.Compressed,
                Name = "Compressed"
            });
            fileTypeItems.Add(new FileJuggler.ViewModels.FileTypeItem()
            {
                Type = FileJugglerCore.FileSystem.FileTypes.Document,
                Name = "Document"
            });
            fileTypeItems.Add(new FileJuggler.ViewModels.FileTypeItem()
            {
                Type = FileJugglerCore.FileSystem.FileTypes.Image,
                Name = "Images"
            });
            fileTypeItems.Add(new FileJuggler.ViewModels.FileTypeItem()
            {
                Type = FileJugglerCore.FileSystem.FileTypes.Video,
                Name = "Video"
            });
            fileTypeItems.Add(new FileJuggler.ViewModels.FileTypeItem()
            {
                Type = FileJugglerCore.FileSystem.FileTypes.DiskImage,
                Name = "Disk image"
            });
            // First throws if FileTypeSelected is not one of the six types listed above, so a new
            // FileTypes value needs its own entry here. As above, setting the field skips
            // notification and write-back.
            this.fileFileTypeItem = fileTypeItems.First(x => x.Type == fileType.FileTypeSelected);

        }

        private FileTypeExpressionsItems fileTypeExpressionsItem;

        public BindingList<FileTypeExpressionsItems> FileTypeExpressionsItems
        {
            get
            {
                return fileTypeExpressionsItems;
            }
        }

        public FileTypeExpressionsItems FileTypeExpressionsItem
        {
            get
            {
                return fileTypeExpressionsItem;
            }
            set
            {
                fileTypeExpressionsItem = value;
                // A null value throws NullReferenceException here, after the field has already
                // changed.
                fileType.FileTypeExpression = value.Expression;
                OnPropertyChanged("FileTypeExpressionsItem");
            }
        }

        #region TypeItems
        private FileTypeItem fileFileTypeItem;

        public BindingList<FileJuggler.ViewModels.FileTypeItem> FileTypeItems
        {
            get
            {
                return fileTypeItems;
            }
        }

        public FileTypeItem FileTypeSelected
        {
            get
            {
                return fileFileTypeItem;
            }
            set
            {
                fileFileTypeItem = value;
                // The chosen type is written into the core condition; a null value throws after
                // the field is set.
                fileType.FileTypeSelected = value.Type;
                OnPropertyChanged("FileTypeSelected");
            }
        }
        #endregion     
    }

    class TestConditionViewModel : DescendantConditionViewModel
    {
        private TestCondition testCondition;

        public Boolean Result
        {
            // Reads and writes go straight through to the TestCondition.
            get { return testCondition.Result; }
            set 
            {
                testCondition.Result = value;
                OnPropertyChanged("Result");
            }
        }

        public TestConditionViewModel(TestCondition condition, BaseConditionViewModel parentViewModel)
            : base(condition, parentViewModel)
        {
            this.testCondition = condition;
        }
    }

    public class AddConditionDummy : TreeViewItemViewModel
    {
        public AddConditionDummy(BaseConditionViewModel parent)
            : base(parent, false)
        {
        }
    }

    public static class TextSearchExpressionTypeViewModel
    {
        /// <summary>
        /// Both members are static, so one ExpressionType and Name pair is shared by every user in
        /// the process.
        /// </summary>
        public static TextSearchExpressionType ExpressionType { get; set; }
        public static string Name { get; set; }
    }
}
