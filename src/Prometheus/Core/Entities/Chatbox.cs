/*
 * Holds the chat data exchanged with the server: a page of messages with its counters and
 * participant lists, single messages, the reply to a send, and a communication with attached
 * documents. Messaggio keeps raw string fields and adds read-only view properties that format the
 * timestamp, read state, subtitles and image source. The image source goes through a shared static
 * picture manager, so an image fetched once is then served from disk. CopyMessageObject clones a
 * message through reflection.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Widgets;
using Valsaria.Utils;

namespace Prometheus.Core.Entities
{
	/// <summary>
	/// Page of chat messages plus read counters and the project name; staff chats also carry the
	/// ban, credit, assignment and group fields.
	/// </summary>
	public class Messaggi : HttpResponse {
		public List<Messaggio> messages { get; set; }
		public int limit_number { get; set; }
		public int messaggi_letti { get; set; }
		public string project_name { get; set; }
		public string bannato { get; set; }
		public bool gestione_credito { get; set; }
		public List<global::Prometheus.Admin.Chat.Utente> utenti_assegnati { get; set; }
		public List<global::Prometheus.Admin.Chat.Utente> partecipanti { get; set; }
		public List<global::Prometheus.Admin.Chat.Utente> utenti_invitabili { get; set; }
		public List<global::Prometheus.Admin.Chat.Utente> assegnabile_a { get; set; }
		public string nome_gruppo { get; set; }
		public FriendshipStatus friendship_status { get; set; }
	}
	public class Messaggio
	{
		public string Id { get; set; }
		public string Id_attivita { get; set; }
		public string Indice_sede { get; set; }
		public string Id_utente { get; set; }
		public string Id_iscritto { get; set; }
		public string Lat { get; set; }
		public string Lng { get; set; }
		public string Id_room { get; set; }
		public string Recipient { get; set; }
		public string Tipo { get; set; }
		public string Tipo_host { get; set; }
		public string Testo { get; set; }
		public string _data { get; set; }
		public string Data
		{
			set
			{
				_data = value;
			}
			get
			{
				// The raw text is parsed with the current culture on every read and formatted as
				// day, short month and time. DateTime.Parse throws when _data is null or
				// unparseable, and both subtitle getters that read Data share that behaviour.
				return DateTime.Parse(_data).ToString("dd MMM HH:mm");
			}
		}
		public string nome_allegato { get; set; }
		public Boolean IsLetto
		{
			get
			{
				// Only a Letto_crm value of exactly "1" counts as read; the Letto property is not
				// consulted.
				if (this.Letto_crm == "1")
					return true;
				return false;
			}
		}
		public Color CheckColor
		{
			get
			{
				// Unread messages get a silver tick and read ones a light blue tick.
				if (!IsLetto)
					return Color.Silver;
				return Color.FromHex("#4FC3F7");
			}
		}
		public string LettoText
		{
			get
			{
				if (!IsLetto)
					return "Non Letto";
				return "Letto";
			}
		}
		public string Archiviato { get; set; }
		public string Letto { get; set; }
		public string Notifica { get; set; }
		public string Letto_crm { get; set; }
		public string Nome_sede { get; set; }
		public string File { get; set; }
		public string Preview { get; set; }
		public string Previewbox { get; set; }
		public string Nome { get; set; }
		public ImageSource Source { get; set; }
		public string CellSubtitleMine
		{
			get
			{
				string firstPart = "";
				// Stored preferences are read on every access. The text falls back to "Tu - " when
				// nobody is logged in or no user is stored.
				if (UserPreferences.Get<Boolean>("logged", false)) {
					User utente = UserPreferences.JsonGet<User>("user", null);
					if (utente == null)
						firstPart = "Tu - ";
					else
						firstPart = utente.nome_utente + " - ";
				} else {
					firstPart = "Tu - ";
				}
				return firstPart + Data;
			}
		}
		public string CellSubtitleTheirs
		{
			get
			{
				// The host type is shown in brackets only when it is present.
				if (!String.IsNullOrEmpty(Tipo_host))
					return Nome + " (" + Tipo_host + ") - " + Data;
				return Nome + " - " + Data;
			}
		}
		/// <summary>
		/// Image lookup order: the explicit Source first, then the on-disk cache, then a download.
		/// A downloaded image is saved to disk once it arrives, so the next read comes from the
		/// cache.
		/// </summary>
		public ImageSource DinamicSource
		{
			get {
				if (this.Source != null)
					return this.Source;
				else
				{
					// Spaces are escaped as %20 for both the cache filename and the download URL,
					// so the two stay in step. A null Previewbox throws here.
					string namefile = SmoothImageView.GetFilenameFromUrl(this.Previewbox.Replace(" ", "%20"));
					byte[] existing = manager.GetPictureFromDisk(namefile);
					if (existing != null) {
						return ImageSource.FromStream(() => new MemoryStream(existing));
					} else {
						// A new HttpClient is created on each read that misses the cache.
						var client = new HttpClient();
						string url = this.Previewbox.Replace(" ", "%20");
						return new StreamImageSource {
							Stream = async token => {
								try {
									var contents = await client.GetByteArrayAsync(url);
									manager.SavePictureToDisk(namefile, contents);
									return new MemoryStream(contents);
								} catch (Exception) {
									return null;
								}
							}
						};
					}
				}
			}
		}
		/// <summary>
		/// Resolved once through DependencyService when the type is first used, and shared by every
		/// message.
		/// </summary>
		private static IPictureManager manager { get; set; } = DependencyService.Get<IPictureManager>();
		public Boolean isLoader { get; set; }
		public Messaggio(string data, string testo, string recipient, string nome_sede, string tipo, ImageSource source)
		{
			this.Data = data;
			this.Testo = testo;
			this.Recipient = recipient;
			this.Nome_sede = nome_sede;
			this.Tipo = tipo;
			this.Source = source;
		}

		public Messaggio()
		{

		}

		public static Messaggio CopyMessageObject(Messaggio objToCopy)
		{
			Type type;
			PropertyInfo[] properties;
			Messaggio obj = new Messaggio();
			// A null argument yields a fresh empty message rather than null.
			if (objToCopy != null)
			{
				type = objToCopy.GetType();
				properties = type.GetProperties();
				foreach (PropertyInfo prop in properties)
				{
					// Only properties with a public setter are copied, which skips the computed
					// view properties. Data is skipped because its getter returns formatted text
					// and its setter would overwrite _data with that text. _data itself is copied
					// instead, keeping the raw timestamp. Values are assigned as they are, so
					// reference values such as Source are shared with the original.
					if (prop.GetSetMethod() != null && prop.Name != nameof(Data))
					{
						object propValue = prop.GetValue(objToCopy);
						prop.SetValue(obj, propValue);
					}
				}
			}
			return obj;
		}
	}

	public class SendResponse : HttpResponse
	{
		public string data { get; set; }
		public string id_chat { get; set; }
		public List<global::Prometheus.Admin.Chat.Utente> utenti_assegnati { get; set; }
		public List<global::Prometheus.Admin.Chat.Utente> partecipanti { get; set; }
		public List<global::Prometheus.Admin.Chat.Utente> utenti_invitabili { get; set; }
	}
	public class Comunicazione
	{
		public string data { get; set; }
		public List<Document> doc { get; set; }
		public string id { get; set; }
		public string id_attivita { get; set; }
		public string mittente { get; set; }
		public string mittente_email { get; set; }
		public string testo { get; set; }
		public string titolo { get; set; }
	}
}
