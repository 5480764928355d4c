/*
 * Holds one flat set of dashboard appearance settings as string properties and decides whether two
 * such sets are equal by comparing every property by string value. Nothing here parses, validates
 * or converts a value, so the strings are compared exactly as they were assigned. Equals is the
 * only behaviour; every other member is an auto-property that starts null. SummaryElement.Colors
 * hands out the instance held in Configs.DashboardColors, so all summary elements read this same
 * type.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Core.Entities
{
    /// <summary>
    /// Every property is an independent string with no default, so a new instance has all 63 of
    /// them null. Equals treats null and an empty string as different, so an instance with unset
    /// fields does not equal one whose fields were set to empty strings.
    /// </summary>
    public class AppDashboardColors
    {
        /// <summary>
        /// The bckg_box_ group runs through bckg_box_tessera and is followed by the bckg_tab_
        /// group. Each property has its own hand-written check in Equals, so a property added to
        /// this list has no effect on equality until a matching check is added there.
        /// </summary>
        public string bckg_box_aiuto { get; set; }
        public string bckg_box_buono { get; set; }
        public string bckg_box_cashback { get; set; }
        public string bckg_box_chiama { get; set; }
        public string bckg_box_community { get; set; }
        public string bckg_box_post { get; set; }
        public string bckg_box_profilo { get; set; }
        public string bckg_box_punti { get; set; }
        public string bckg_box_push { get; set; }
        public string bckg_box_sfoglia { get; set; }
        public string bckg_box_tessera { get; set; }
        public string bckg_tab_amici { get; set; }
        public string bckg_tab_bacheca { get; set; }
        public string bckg_tab_chat { get; set; }
        public string bckg_tab_commenti { get; set; }
        public string bckg_tab_iscritto { get; set; }
        /// <summary>
        /// The colore_ entries are plain strings like the rest. Any string can be assigned, and
        /// only exact string equality matters to this class.
        /// </summary>
        public string colore_buono_spesa { get; set; }
        public string colore_cashback { get; set; }
        public string colore_offline { get; set; }
        public string colore_online { get; set; }
        public string colore_punti_tessera { get; set; }
        /// <summary>
        /// The icon_ group runs through icon_share_txt_post. Renaming any of these properties means
        /// renaming the matching pair of references in Equals too.
        /// </summary>
        public string icon_amici_colore { get; set; }
        public string icon_amici_sfondo { get; set; }
        public string icon_apri_colore_bacheca { get; set; }
        public string icon_apri_colore_post { get; set; }
        public string icon_apri_colore_tessera { get; set; }
        public string icon_apri_sfondo_bacheca { get; set; }
        public string icon_apri_sfondo_post { get; set; }
        public string icon_apri_sfondo_tessera { get; set; }
        public string icon_apri_txt_bacheca { get; set; }
        public string icon_apri_txt_post { get; set; }
        public string icon_apri_txt_tessera { get; set; }
        public string icon_chat_colore { get; set; }
        public string icon_chat_sfondo { get; set; }
        public string icon_push_colore { get; set; }
        public string icon_push_sfondo { get; set; }
        public string icon_share_colore_post { get; set; }
        public string icon_share_sfondo_post { get; set; }
        public string icon_share_txt_post { get; set; }
        /// <summary>
        /// id_attivita is compared like every other string, so two sets that differ only in it are
        /// not equal.
        /// </summary>
        public string id_attivita { get; set; }
        /// <summary>
        /// The txt_ group runs to the end of the property list. Its checks are the last ones in
        /// Equals, in the same order as declared here.
        /// </summary>
        public string txt_apri { get; set; }
        public string txt_bacheca { get; set; }
        public string txt_box_aiuto { get; set; }
        public string txt_box_chiama { get; set; }
        public string txt_box_punti { get; set; }
        public string txt_box_sfoglia { get; set; }
        public string txt_commenti { get; set; }
        public string txt_data_iscritto { get; set; }
        public string txt_data_post { get; set; }
        public string txt_dicitura_tessera { get; set; }
        public string txt_nome_tessera { get; set; }
        public string txt_numero_tessera { get; set; }
        public string txt_nuovo_iscritto { get; set; }
        public string txt_qr_code { get; set; }
        public string txt_testo_post { get; set; }
        public string txt_titolo_amici { get; set; }
        public string txt_titolo_cashback { get; set; }
        public string txt_titolo_chat { get; set; }
        public string txt_titolo_community { get; set; }
        public string txt_titolo_iscritto { get; set; }
        public string txt_titolo_post { get; set; }
        public string txt_titolo_profilo { get; set; }
        public string txt_titolo_push { get; set; }

        /// <summary>
        /// Returns true only when obj is an AppDashboardColors, or a subclass of it, and all 63
        /// string properties match under string ==. That operator compares contents ordinally, not
        /// references.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null obj also fails the is test, so Equals(null) returns false rather than
            // throwing.
            if (!(obj is AppDashboardColors))
            {
                return false;
            }

            // val starts true and can only be cleared. No check returns early, so every property
            // is still compared after the first mismatch, and the result is false once any one
            // differs. Example: two instances equal in everything except txt_titolo_push pass the
            // first 62 checks with val still true. The last check then clears it and false is
            // returned.
            bool val = true;
            // The cast cannot fail, because the is test above has already returned for any other
            // type or for null.
            AppDashboardColors c = (AppDashboardColors)obj;

            // Each check compares one property pair. Null on both sides counts as equal. Null
            // against an empty string, or strings that differ only in letter case, count as
            // different.
            if (this.bckg_box_aiuto != c.bckg_box_aiuto)
            {
                val = false;
            }
            if (this.bckg_box_buono != c.bckg_box_buono)
            {
                val = false;
            }
            if (this.bckg_box_cashback != c.bckg_box_cashback)
            {
                val = false;
            }
            if (this.bckg_box_chiama != c.bckg_box_chiama)
            {
                val = false;
            }
            if (this.bckg_box_community != c.bckg_box_community)
            {
                val = false;
            }
            if (this.bckg_box_post != c.bckg_box_post)
            {
                val = false;
            }
            if (this.bckg_box_profilo != c.bckg_box_profilo)
            {
                val = false;
            }
            if (this.bckg_box_punti != c.bckg_box_punti)
            {
                val = false;
            }
            if (this.bckg_box_push != c.bckg_box_push)
            {
                val = false;
            }
            if (this.bckg_box_sfoglia != c.bckg_box_sfoglia)
            {
                val = false;
            }
            if (this.bckg_box_tessera != c.bckg_box_tessera)
            {
                val = false;
            }
            if (this.bckg_tab_amici != c.bckg_tab_amici)
            {
                val = false;
            }
            if (this.bckg_tab_bacheca != c.bckg_tab_bacheca)
            {
                val = false;
            }
            if (this.bckg_tab_chat != c.bckg_tab_chat)
            {
                val = false;
            }
            if (this.bckg_tab_commenti != c.bckg_tab_commenti)
            {
                val = false;
            }
            if (this.bckg_tab_iscritto != c.bckg_tab_iscritto)
            {
                val = false;
            }
            // The checks follow the same order as the property declarations, one check per
            // property. This makes it possible to confirm, by reading side by side, that no
            // property is skipped or checked twice.
            if (this.colore_buono_spesa != c.colore_buono_spesa)
            {
                val = false;
            }
            if (this.colore_cashback != c.colore_cashback)
            {
                val = false;
            }
            if (this.colore_offline != c.colore_offline)
            {
                val = false;
            }
            if (this.colore_online != c.colore_online)
            {
                val = false;
            }
            if (this.colore_punti_tessera != c.colore_punti_tessera)
            {
                val = false;
            }
            if (this.icon_amici_colore != c.icon_amici_colore)
            {
                val = false;
            }
            if (this.icon_amici_sfondo != c.icon_amici_sfondo)
            {
                val = false;
            }
            if (this.icon_apri_colore_bacheca != c.icon_apri_colore_bacheca)
            {
                val = false;
            }
            if (this.icon_apri_colore_post != c.icon_apri_colore_post)
            {
                val = false;
            }
            if (this.icon_apri_colore_tessera != c.icon_apri_colore_tessera)
            {
                val = false;
            }
            if (this.icon_apri_sfondo_bacheca != c.icon_apri_sfondo_bacheca)
            {
                val = false;
            }
            if (this.icon_apri_sfondo_post != c.icon_apri_sfondo_post)
            {
                val = false;
            }
            if (this.icon_apri_sfondo_tessera != c.icon_apri_sfondo_tessera)
            {
                val = false;
            }
            if (this.icon_apri_txt_bacheca != c.icon_apri_txt_bacheca)
            {
                val = false;
            }
            if (this.icon_apri_txt_post != c.icon_apri_txt_post)
            {
                val = false;
            }
            if (this.icon_apri_txt_tessera != c.icon_apri_txt_tessera)
            {
                val = false;
            }
            if (this.icon_chat_colore != c.icon_chat_colore)
            {
                val = false;
            }
            if (this.icon_chat_sfondo != c.icon_chat_sfondo)
            {
                val = false;
            }
            if (this.icon_push_colore != c.icon_push_colore)
            {
                val = false;
            }
            if (this.icon_push_sfondo != c.icon_push_sfondo)
            {
                val = false;
            }
            if (this.icon_share_colore_post != c.icon_share_colore_post)
            {
                val = false;
            }
            if (this.icon_share_sfondo_post != c.icon_share_sfondo_post)
            {
                val = false;
            }
            if (this.icon_share_txt_post != c.icon_share_txt_post)
            {
                val = false;
            }
            // Identifier and display strings are treated the same way as colour strings; there is
            // no special handling for any property.
            if (this.id_attivita != c.id_attivita)
            {
                val = false;
            }
            if (this.txt_apri != c.txt_apri)
            {
                val = false;
            }
            if (this.txt_bacheca != c.txt_bacheca)
            {
                val = false;
            }
            if (this.txt_box_aiuto != c.txt_box_aiuto)
            {
                val = false;
            }
            if (this.txt_box_chiama != c.txt_box_chiama)
            {
                val = false;
            }
            if (this.txt_box_punti != c.txt_box_punti)
            {
                val = false;
            }
            if (this.txt_box_sfoglia != c.txt_box_sfoglia)
            {
                val = false;
            }
            if (this.txt_commenti != c.txt_commenti)
            {
                val = false;
            }
            if (this.txt_data_iscritto != c.txt_data_iscritto)
            {
                val = false;
            }
            if (this.txt_data_post != c.txt_data_post)
            {
                val = false;
            }
            if (this.txt_dicitura_tessera != c.txt_dicitura_tessera)
            {
                val = false;
            }
            if (this.txt_nome_tessera != c.txt_nome_tessera)
            {
                val = false;
            }
            if (this.txt_numero_tessera != c.txt_numero_tessera)
            {
                val = false;
            }
            if (this.txt_nuovo_iscritto != c.txt_nuovo_iscritto)
            {
                val = false;
            }
            if (this.txt_qr_code != c.txt_qr_code)
            {
                val = false;
            }
            if (this.txt_testo_post != c.txt_testo_post)
            {
                val = false;
            }
            if (this.txt_titolo_amici != c.txt_titolo_amici)
            {
                val = false;
            }
            if (this.txt_titolo_cashback != c.txt_titolo_cashback)
            {
                val = false;
            }
            if (this.txt_titolo_chat != c.txt_titolo_chat)
            {
                val = false;
            }
            if (this.txt_titolo_community != c.txt_titolo_community)
            {
                val = false;
            }
            if (this.txt_titolo_iscritto != c.txt_titolo_iscritto)
            {
                val = false;
            }
            if (this.txt_titolo_post != c.txt_titolo_post)
            {
                val = false;
            }
            if (this.txt_titolo_profilo != c.txt_titolo_profilo)
            {
                val = false;
            }
            if (this.txt_titolo_push != c.txt_titolo_push)
            {
                val = false;
            }

            // val is still true here only if none of the 63 checks found a difference.
            return val;
        }
    }
}
