/*
 * Shares a content URL. The title and the description default to empty strings.
 */
namespace Valsaria.Services.Social.Facebook
{
    public interface IShareService
    {

        void ShareContent(string contentUrl, string Title = "", string Description = "");
    }
}
