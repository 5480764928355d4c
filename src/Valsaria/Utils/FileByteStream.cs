using Android.Provider;
using Android.Content;
using Android.Graphics;
using Android.Hardware;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Newtonsoft.Json;
using ValsariaFramework;

namespace Valsaria.Utils
{
    /// <summary>
    /// Holds a file's name with its raw bytes for upload.
    /// </summary>
    public class FileByteStream
    {
        public string FileName { get; set; }
        public byte[] ByteStream { get; set; }
    }

}
