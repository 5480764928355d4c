/*
 * Options for picking files. Directory and Name hide the base members, so a reference typed as
 * MediaStorageOptions sees separate values that are never set here. MaxSize defaults to 100.
 */
#region

using System.Collections.Generic;


#endregion

namespace Valsaria.Services.Media.Core
{
    public class FilePickerOptions : MediaStorageOptions
    {
        public new string Directory { get; set; }
        public new string Name { get; set; }
        public List<FileExtensions> SupportedExtension { get; set; }
        public int MaxSize { get; set; } = 100;
    }
}
