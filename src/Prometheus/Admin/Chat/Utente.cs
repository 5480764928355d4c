namespace Prometheus.Admin.Chat
{
    /// <summary>
    /// A member of the staff, as the chat endpoints send it: for assignments, participants and
    /// invitations.
    /// </summary>
    public class Utente
    {
        public string id { get; set; }
        public string user { get; set; }
        public string nome { get; set; }
        public string cognome { get; set; }
        public string nome_utente { get; set; }
        public string cognome_utente { get; set; }
        public string immagine { get; set; }

        public string CellTitle
        {
            get
            {
                var nome_completo = (nome_utente + " " + cognome_utente).Trim();
                return string.IsNullOrWhiteSpace(nome_completo) ? user : nome_completo;
            }
        }
    }
}
