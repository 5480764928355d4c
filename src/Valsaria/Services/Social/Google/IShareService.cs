/*
 * Shares a content URL. It has the same name as the Facebook interface but lives in a different
 * namespace.
 */
namespace Valsaria.Services.Social.Google
{
    public interface IShareService
    {
        void ShareContent(string contentUrl);
    }
}
