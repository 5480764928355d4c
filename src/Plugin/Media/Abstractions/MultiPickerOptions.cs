/*
 * Settings for a multi-image picker screen: bar style, overlay path, button and title texts, and a
 * selection cap that defaults to 10 images.
 */
namespace Plugin.Media.Abstractions
{
    public class MultiPickerOptions
    {
        public MultiPickerBarStyle BarStyle { get; set; }
        public string PathToOverlay { get; set; }
        public int MaximumImagesCount { get; set; } = 10;
        public string AlbumSelectTitle { get; set; }
        public string PhotoSelectTitle { get; set; }
        public string BackButtonTitle { get; set; }
        public string DoneButtonTitle { get; set; }
        public string LoadingTitle { get; set; }
    }
}
