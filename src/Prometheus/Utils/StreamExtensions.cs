using System.IO;

namespace Prometheus.Utils
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the stream from its current position to the end.
        /// </summary>
        public static byte[] GetAllBytes(this Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
