/*
 * Sends an invite using an app link URL and a preview image URL.
 */
namespace Valsaria.Services.Social.Facebook
{
	public interface IInviteService
	{

		void SendInvite(string appLinkUrl, string previewImageUrl);
	}
}
