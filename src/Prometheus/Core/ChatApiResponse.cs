using System.Collections.Generic;
using System.Linq;
using Prometheus.Core.Entities;
using Prometheus.Navigation;
using Valsaria.UI.Themes;

namespace Prometheus.Core
{
	// API RESPONSE_____________________________________________________________________________________________________

	public class ChatHelper
	{
		public ChatHelper()
		{
		}

		/// <summary>
		/// Opens the chat with one venue of the activity. The id of a "/chat/{id}" link is the
		/// venue's indice and opens that venue at once; otherwise, with several venues the user
		/// picks one first. The "/chat_login/" link asks for a login before the chat opens.
		/// </summary>
		public static void LoadChatPage(IList<Sede> sedi, string indiceSede = null, bool loginRequired = false)
		{
			if (loginRequired)
			{
				global::Prometheus.Helpers.GenericHelpers.CheckLogin(() => LoadChatPage(sedi, indiceSede));
				return;
			}
			if (sedi == null || sedi.Count == 0)
			{
				global::Prometheus.Prometheus.DisplayUnknownError();
				return;
			}
			var sede = string.IsNullOrWhiteSpace(indiceSede) ? null : sedi.FirstOrDefault(s => s.indice == indiceSede);
			if (sede == null && sedi.Count > 1)
			{
				var popup = Instantiator.GetThemedPopupForResult<global::Prometheus.Activity.VenueSelectPopup, Sede>(sedi);
				popup.OnResult += (sender, e) => OpenChat(e.Result.indice, e.Result.sede, null);
				ControllerPage.ShowPopup(popup);
				return;
			}
			sede = sede ?? sedi[0];
			OpenChat(sede.indice, sede.sede, null);
		}

		/// <summary>
		/// Opens the chat with the support activity named in the configuration.
		/// </summary>
		public static void LoadChatPageAssistenza()
		{
			OpenChat("0", Configs.AttivitaAssistenza, Configs.IdAttivitaAssistenza);
		}

		static void OpenChat(string indiceSede, string senderName, string idAttivita)
		{
			ControllerPage.PushNewPage(new global::Prometheus.Messages.ChatPage(indiceSede, senderName, "", idAttivita).GetThemedPage());
		}
	}

	public class Answer
	{
		public Answer() {}
	}
}
