// Stand-in of Xam.Plugin.Media (not served here): the members the app calls.
namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public bool SaveMetaData { get; set; } = true;
    }
}
