/*
 * File extensions as members named png, pdf and jpg, valued 0 to 2.
 */
namespace Valsaria.Services.Media.Core
{
    public enum FileExtensions
    {
        png, pdf, jpg
    }
}
