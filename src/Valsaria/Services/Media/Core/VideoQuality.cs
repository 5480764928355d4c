/*
 * Video quality levels Low, Medium and High, valued 0 to 2.
 */
namespace Valsaria.Services.Media.Core
{
    public enum VideoQuality
    {
        Low,
        Medium,
        High
    }
}
