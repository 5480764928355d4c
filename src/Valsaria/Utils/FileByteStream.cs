/*
 * Holds a file name paired with its raw byte content.
 */
using Newtonsoft.Json;

namespace Valsaria.Utils
{
    public class FileByteStream
    {
        public string FileName { get; set; }
        public byte[] ByteStream { get; set; }
    }

}
