/*
 * Collects one or more files for a tagged form field as a stack of FileBoxView boxes.
 * AddNewFileBoxView creates each box, hooks its choose and delete callbacks, appends it to
 * filePickerList and mirrors it into FileBoxStack through UpdateStack. In MultiFile mode, choosing
 * a file in a box adds another box, and deleting removes a box as long as more than one remains.
 * Both callbacks raise FilesChanged and OnChange, and deleting a box in modify mode records its
 * original name for GetDeletedFields. Type must be set, by the two-argument constructor or the
 * property, before any box callback runs, because its getter throws until then.
 */
namespace Valsaria.UI.Forms
{
    using System;
    using System.Collections.Generic;
    using Core;
    using Resources;
    using Utils;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    public partial class TaggedFilePicker : StackLayout, ITaggedField, Lorvara.Core.Models.Interfaces.ILorvaraValidableView, ITaggedFileField
    {
        #region Public properties

        /// <summary>
        /// Raised by UpdateStack after every change to the visible stack, whether one box was
        /// appended or the whole stack was rebuilt.
        /// </summary>
        public EventHandler ContentChanged;

        public List<string> SavedFields { get; set; } = new List<string>();

        /// <summary>
        /// Boxes in display order. UpdateStack copies them into FileBoxStack.Children, but
        /// getFirstFile removes entries without rebuilding the stack unless the list becomes empty.
        /// </summary>
        private List<FileBoxView> filePickerList { get; set; }

        /// <summary>
        /// Comma-terminated names of deleted boxes that were in modify mode, for example
        /// "a.pdf,b.jpg,". It starts null, so GetDeletedFields returns null when nothing was
        /// recorded.
        /// </summary>
        private string DeletedFiles { get; set; }

        private bool _isRequired;

        public bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                _isRequired = value;
                RequiredLabelView.IsVisible = value;
            }
        }

        public string Tag { get; set; }

        public string Title
        {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text = value;
                TitleContainer.IsVisible = !string.IsNullOrWhiteSpace(value);
                AlertContainer.IsVisible = !string.IsNullOrWhiteSpace(value);
            }
        }

        /// <summary>
        /// Tracks whether Type was assigned. The Type getter throws while it is false, and only the
        /// parameterless constructor leaves it false.
        /// </summary>
        private bool _typeSet;
        private FieldType _type;

        public FieldType Type
        {
            get
            {
                if (!_typeSet)
                {
                    throw new InvalidOperationException("Non puoi accedere a questa proprietà fino a quando non l'avrai, prima, inizializzata.");
                }

                return _type;
            }
            // Only File and MultiFile are accepted. Any other value throws before _type or
            // _typeSet change, so a failed set keeps the previous state.
            set
            {
                if (value != FieldType.File && value != FieldType.MultiFile)
                {
                    throw new NotSupportedException("TaggedFilePicker Può essere solo di tipo 'File' o 'MultiFile'");
                }

                _type = value;
                _typeSet = true;
            }
        }

        public string Value { get; set; }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

        #endregion

        #region Constructors

        public TaggedFilePicker()
        {
            InitializeComponent();
            this._typeSet = false;
            filePickerList = new List<FileBoxView>();
        }

        /// <summary>
        /// Sets Type first, which throws for anything but File or MultiFile, then applies the
        /// alternative styling when ShowLorvaraGraphic is true. The flag is also passed to every
        /// box created later.
        /// </summary>
        public TaggedFilePicker(FieldType filePickerType, bool ShowLorvaraGraphic = false)
            : this()
        {
            this.Type = filePickerType;
            _showLorvaraGraphic = ShowLorvaraGraphic;

            if (_showLorvaraGraphic)
            {
                this.BackgroundColor = Color.White;
                this.content.Padding = new Thickness(17);
                // Hidden here even if IsRequired was already true; a later IsRequired assignment
                // makes it visible again.
                this.RequiredLabelView.IsVisible = false;
                this.TitleLabelView.TextColor = Color.Gray;
                this.AlertLabelView.TextColor = Color.Gray;
                this.AlertLabelView.FontAttributes = FontAttributes.Italic;
                this.AlertLabelView.FontSize = 10;
                this.AlertLabelView.Text = Prometheus.Core.Configs.AlertFilesTxt;
                this.separator.IsVisible = true;
            }
        }

        #endregion

        #region Methods

        public EventHandler FilesChanged { get; set; }

        /// <summary>
        /// Builds one box, prefilled from val, filename and filebytes when given, and copies
        /// SoloFoto and any non-default colors onto it. Colors set after a box exists are not
        /// applied to that box.
        /// </summary>
        public void AddNewFileBoxView(string val = null, string filename = null, byte[] filebytes = null)
        {
            // Captured only by this box's FileChoosen handler, so each box keeps its own count of
            // how many times a file was chosen in it.
            var countEmpty = 0;
            //creo una box View personalizzata
            var filePicker = new FileBoxView(val, filename, _showLorvaraGraphic, filebytes);
            filePicker.SoloFoto = this.SoloFoto;
            if (BorderColor != Color.Default)
                filePicker.BorderColor = BorderColor;
            if (BackColor != Color.Default)
                filePicker.BackgroundColor = BackColor;

            //dico che se viene fatto'altro tap', ricalcolo il layout
            filePicker.FileChoosen = (sender, e) =>
            {
                // Ignores callbacks whose sender hash code differs from this box's, so only the
                // box that owns the handler reacts.
                if (filePicker.GetHashCode() != sender.GetHashCode()) return;

                if (Type == FieldType.MultiFile)
                {
                    // When this box's count equals its NumberFiles minus one, the new box gets
                    // only this box's original val; otherwise it is prefilled from the sender's
                    // FileName, FilePath and bytes. With NumberFiles 1, the first choice (count 0)
                    // takes the first branch, and later choices copy the sender.
                    if (countEmpty == ((FileBoxView)sender).NumberFiles - 1)
                        AddNewFileBoxView(val);
                    else
                        AddNewFileBoxView(((FileBoxView)sender).FileName, ((FileBoxView)sender).FilePath, ((FileBoxView)sender).fileByteArray);

                    countEmpty++;
                }


                if (FilesChanged != null)
                    FilesChanged.Invoke(this, new EventArgs());

                OnChange?.Invoke(this, EventArgs.Empty);
            };

            filePicker.FileDeleted = (sender, e) =>
            {
                FileBoxView item = (FileBoxView)sender;

                // In File mode, or when only one box is left, the box stays in the list, so
                // MultiFile always keeps at least one box.
                if (Type == FieldType.MultiFile && filePickerList.Count > 1)
                {
                    filePickerList.Remove(item);
                    UpdateStack();

                    // ForceUpdate fires only when a removal leaves exactly one box.
                    if (ForceUpdate != null && filePickerList.Count == 1)
                    {
                        ForceUpdate.Invoke(this, new EventArgs());
                    }

                }

                // For a box in modify mode, the original name is appended to DeletedFiles and the
                // box replaces whatever Item held before.
                if (item.isModifyng)
                {
                    DeletedFiles += $"{item.OriginalFileName},";

                    Item = item;
                }

                if (FilesChanged != null)
                    FilesChanged.Invoke(this, new EventArgs());

                OnChange?.Invoke(this, EventArgs.Empty);

                // Notification order is FilesChanged, then OnChange, then FileDelete.
                if (this.FileDelete != null)
                    this.FileDelete.Invoke(this, new EventArgs());
            };


            filePickerList.Add(filePicker);
            // Appends only the new box to the stack instead of rebuilding it.
            UpdateStack("add");
        }

        public EventHandler ForceUpdate { get; set; }

        /// <summary>
        /// True when at least one box has non-empty bytes or is in modify mode, whatever Type is.
        /// It also colors the title Maroon on failure and Gray on success, so calling it changes
        /// the view. An empty list gives false.
        /// </summary>
        public bool IsValueValid()
        {
            var result = false;

            foreach (var filePickerElement in filePickerList)
            {
                if ((filePickerElement.fileByteArray != null && filePickerElement.fileByteArray.Length > 0)
                    || filePickerElement.isModifyng)
                {
                   result = true;
                    
                }
            }

            if(!result)
            {
                this.TitleLabelView.TextColor = Color.Maroon;
            }else
            {
                this.TitleLabelView.TextColor = Color.Gray;
            }

            return result;
        }

        private void UpdateStack(string mode = "")
        {
            if (mode == "add")
            {
                // "add" mode assumes the new box is the last list entry, which AddNewFileBoxView
                // ensures by adding to the list first.
                int index = filePickerList.Count - 1;
                FileBoxView item = filePickerList[index];

                this.FileBoxStack.Children.Add(item);
            }
            else
            {

                // Any other mode rebuilds the children from filePickerList, which is how removals
                // become visible.
                this.FileBoxStack.Children.Clear();
                foreach (FileBoxView item in filePickerList)
                {
                    this.FileBoxStack.Children.Add(item);
                }
            }

            if (this.ContentChanged != null)
                this.ContentChanged(this, EventArgs.Empty);

        }
        #endregion

        bool ITaggedField.IsEnabled
        {
            get => base.IsEnabled;
            set => base.IsEnabled = value;
        }

        Color ITaggedField.BackgroundColor
        {
            get => base.BackgroundColor;
            set => base.BackgroundColor = value;
        }

        /// <summary>
        /// Unlike IsValueValid, this leaves colors alone. In MultiFile mode it is true once any box
        /// has content. In File mode each box overwrites the result, so only the last box decides.
        /// With no boxes it returns false without reading Type.
        /// </summary>
        public bool IsValid()
        {
            var first = false;
            foreach (var filePickerElement in filePickerList)
            {
                if(Type == FieldType.MultiFile)
                {
                    if(!first)
                        first = (filePickerElement.fileByteArray != null && filePickerElement.fileByteArray.Length > 0)
                            || filePickerElement.isModifyng;
                }else
                {
                    first = (filePickerElement.fileByteArray != null && filePickerElement.fileByteArray.Length > 0)
                        || filePickerElement.isModifyng;
                }
        
            }

            return first;
        }

        /// <summary>
        /// Takes boxes from the end of filePickerList, removing each one, and returns the first
        /// with non-null bytes under the key "media". Boxes without bytes are removed and skipped
        /// by recursion. Example: [A with bytes, B without] removes B, returns A and leaves the
        /// list empty. Once the list is empty, the pair's value is null.
        /// </summary>
        public KeyValuePair<string, FileByteStream> getFirstFile()
        {

            if (filePickerList.Count > 0)
            {

                int index = filePickerList.Count - 1;
                FileBoxView item = filePickerList[index];
                filePickerList.Remove(item);

                // Index 0 means the list is now empty, and only then is the visible stack rebuilt.
                if (index == 0)
                {
                    UpdateStack();
                }

                if (item.fileByteArray != null)
                {
                    var fileByteS = new KeyValuePair<string, FileByteStream>("media", new FileByteStream()
                    {
                        FileName = item.FileName,
                        ByteStream = item.fileByteArray
                        });

                    return fileByteS;
                }
                else
                {
                    return this.getFirstFile();
                }
            }

            return new KeyValuePair<string, FileByteStream>("media",null);
        }

        /// <summary>
        /// Reads the box at lastIndex without removing it. An index outside the list throws
        /// ArgumentOutOfRangeException; an empty list or a box without bytes gives null.
        /// </summary>
        public FileByteStream getIndexFile(int lastIndex)
        {
            if (filePickerList.Count > 0)
            {

                FileBoxView item = filePickerList[lastIndex];
 
                if (item.fileByteArray != null)
                {
                    var fileByteS = new FileByteStream()
                    {
                        FileName = item.FileName,
                        ByteStream = item.fileByteArray
                    };

                    return fileByteS;
                }
                else
                {
                    return null;
                }
            }

            return null;
        }

        public string GetDeletedFields()
        {
            return DeletedFiles;
        }

        private bool _showLorvaraGraphic { get; set; }

        public bool SoloFoto { get; set; }

        public EventHandler FileDelete { get; set; }

        /// <summary>
        /// Raised with FilesChanged, after a file is chosen or deleted.
        /// </summary>
        public event EventHandler OnChange;

        /// <summary>
        /// Outline and background of the file boxes added after they are set; Color.Default keeps
        /// the boxes' own.
        /// </summary>
        public Color BorderColor { get; set; } = Color.Default;

        public Color BackColor { get; set; } = Color.Default;

        /// <summary>
        /// Setting it recolors both the title and the alert label. Reading returns only the title
        /// color, which IsValueValid also overwrites.
        /// </summary>
        public Color TextColor
        {
            get => TitleLabelView.TextColor;
            set
            {
                TitleLabelView.TextColor = value;
                AlertLabelView.TextColor = value;
            }
        }

        /// <summary>
        /// Last box deleted while in modify mode, set by the delete handler; null until such a
        /// deletion.
        /// </summary>
        public FileBoxView Item { get; set; }
    }
}
