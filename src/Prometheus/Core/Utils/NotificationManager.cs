/*
 * Keeps app-wide unread and alert counters in public static fields and refreshes them from the
 * notification endpoint. UpdateBadge first sets the external cart count, either from its arguments
 * or from Configs, then sends a get_all request. When a successful response arrives, the handler
 * copies each server count into the static fields, compares them with the values stored in Configs
 * to decide whether the menu must be rebuilt, and writes them back into Configs. It then sets the
 * platform app badge and fires the Configs update events, so readers of the fields or of Configs
 * see the latest counts once the handler has run.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.HttpResponses;
using Valsaria;
using Valsaria.Errors;
using Valsaria.UI;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Device = Xamarin.Forms.Device;
using Application = Xamarin.Forms.Application;
using DependencyService = Xamarin.Forms.DependencyService;

namespace Prometheus.Core.Utils
{
    public class NotificationManager
    {
        /// <summary>
        /// Within this file these counters are written only by the UpdateBadge result handler.
        /// NOtificationsBadgeNumber is the sum of two server counts rather than a single one.
        /// </summary>
        public static int MessagesBadgeNumber = 0;
        public static int NOtificationsBadgeNumber = 0;

        public static int MessagesBadgeNumberVetrina = 0;
        public static int MessagesBadgeNumberAdminIscritto = 0;
        public static int MessagesBadgeNumberAdmin = 0;
        public static int FormsBadgeNumberAdmin = 0;
        public static int ReservationBadgeNumberAdmin = 0;
        public static int ReservationBadgeNumberAdminOrdini = 0;
        public static int ReservationBadgeNumberAdminAppuntamenti = 0;
        public static int MessagesProjectBadgeNumberAdmin = 0;
        public static int CartProductsNumber = 0;
        public static int CalendarAlert = 0;
        public static int InstantWinAlert = 0;
        public static int ExternalCartProductsNumber = 0;
        public static int CommunityPostAlert = 0;
        public static int CommunityChatAlert = 0;
        

        /// <summary>
        /// With set_badge_external_cart true, badge_external_cart becomes the external cart count,
        /// so (true, 3) sets 3. Otherwise the count is copied from Configs.ExternalCartProducts.
        /// The response carries no external cart value, so the later comparison sees an external
        /// cart change only when the caller passes a new value.
        /// </summary>
        public static void UpdateBadge(bool set_badge_external_cart = false, int badge_external_cart=0)
        {
            Dictionary<string, string> queryParams = new Dictionary<string, string>();
            // This try covers only building and sending the request, including an
            // InvalidLoginException from the helper, which arrives after Logout has already run.
            // The result handler runs when its event is raised, so its exceptions are not caught
            // here.
            try
            {
                if (set_badge_external_cart)
                {
                    ExternalCartProductsNumber = badge_external_cart;
                }
                else
                {
                    ExternalCartProductsNumber = Configs.ExternalCartProducts;
                        }
                // These two parameters, plus the static ones the helper adds, make up the request
                // to api_notification_list.php.
                queryParams["action"] = "get_all";
                queryParams["non_lette"] = "1";
                
                var client = new Utils.HttpHelper();
                client.Get<NotificationBadgeHttpResponse>("api_notification_list.php", queryParams);
                client.OnResult += (sender, e) => {

                    // The cast expects OnResult to deliver HttpHelperEventArgs typed for
                    // NotificationBadgeHttpResponse; the payload is read from its response field.
                    var ea = (HttpHelperEventArgs<NotificationBadgeHttpResponse>)e;


                    NotificationBadgeHttpResponse r = ea.response;
                    
                    // Only a Success value of 1 updates anything; any other value leaves the
                    // counters, Configs and the badges untouched.
                    if(r.Success == 1)
                    {
                        
                        //Settiamo il badge sull'applicazione
                        MessagesBadgeNumber = r.non_lette_chat;
                        // Adds two server counts: non_lette_prodotto 2 and non_lette_prenotazione
                        // 3 give 5.
                        NOtificationsBadgeNumber = r.non_lette_prodotto + r.non_lette_prenotazione;

                        MessagesBadgeNumberVetrina = r.non_lette_chat_vetrina;
                        MessagesBadgeNumberAdminIscritto = r.non_lette_chat_admin_iscritto;
                        MessagesBadgeNumberAdmin = r.non_lette_chat_admin;
                        FormsBadgeNumberAdmin = r.non_lette_form_admin;
                        ReservationBadgeNumberAdmin = r.non_lette_reservation_admin;
                        ReservationBadgeNumberAdminOrdini = r.non_lette_reservation_admin_ordini;
                        ReservationBadgeNumberAdminAppuntamenti = r.non_lette_reservation_admin_appuntamenti;
                        MessagesProjectBadgeNumberAdmin = r.non_lette_chat_progetto;
                        CartProductsNumber = r.cart_products;
                        CalendarAlert = r.calendar_alert;
                        InstantWinAlert = r.instant_win_alert;
                        CommunityPostAlert = r.non_lette_community_post;
                        CommunityChatAlert = r.non_lette_community_chat;



                        // Must be computed before Configs is overwritten below, because after that
                        // every pair would match. It is true when any one of the sixteen counters
                        // differs from the value stored in Configs.
                        var refreshMenu = Configs.DaLeggereNotifiche != NOtificationsBadgeNumber ||
                                          Configs.DaLeggereMessaggi != MessagesBadgeNumber ||
                                          Configs.DaLeggereMessaggiVetrina != MessagesBadgeNumberVetrina ||
                                          Configs.DaLeggereMessaggiAdminIscritto != MessagesBadgeNumberAdminIscritto ||
                                          Configs.DaLeggereMessaggiAdmin != MessagesBadgeNumberAdmin ||
                                          Configs.DaLeggereFormsAdmin != FormsBadgeNumberAdmin ||
                                          Configs.DaLeggereReservationAdmin != ReservationBadgeNumberAdmin ||
                                          Configs.DaLeggereReservationAdminOrdini != ReservationBadgeNumberAdminOrdini ||
                                          Configs.DaLeggereReservationAdminAppuntamenti != ReservationBadgeNumberAdminAppuntamenti ||
                                          Configs.DaLeggereMessaggiProgetto != MessagesProjectBadgeNumberAdmin ||
                                          Configs.CartProducts != CartProductsNumber ||
                                          Configs.ExternalCartProducts != ExternalCartProductsNumber ||
                                          Configs.CalendarAlert != CalendarAlert  ||
                                          Configs.InstantWinAlert != InstantWinAlert ||
                                          Configs.CommunityPostAlert != CommunityPostAlert ||
                                          Configs.CommunityChatAlert != CommunityChatAlert;





                        // Stores the new counts in Configs, so the next response is compared
                        // against them.
                        Configs.DaLeggereNotifiche = NOtificationsBadgeNumber;
                        Configs.DaLeggereMessaggi = MessagesBadgeNumber;
                        Configs.DaLeggereMessaggiVetrina = MessagesBadgeNumberVetrina;
                        Configs.DaLeggereMessaggiAdminIscritto = MessagesBadgeNumberAdminIscritto;
                        Configs.DaLeggereMessaggiAdmin = MessagesBadgeNumberAdmin;
                        Configs.DaLeggereFormsAdmin = FormsBadgeNumberAdmin;
                        Configs.DaLeggereReservationAdmin = ReservationBadgeNumberAdmin;
                        Configs.DaLeggereReservationAdminOrdini = ReservationBadgeNumberAdminOrdini;
                        Configs.DaLeggereReservationAdminAppuntamenti = ReservationBadgeNumberAdminAppuntamenti;
                        Configs.DaLeggereMessaggiProgetto = MessagesProjectBadgeNumberAdmin;
                        Configs.CartProducts = CartProductsNumber;
                        Configs.ExternalCartProducts = ExternalCartProductsNumber;
                        Configs.CalendarAlert = CalendarAlert;
                        Configs.InstantWinAlert = InstantWinAlert;
                        Configs.CommunityPostAlert = CommunityPostAlert;
                        Configs.CommunityChatAlert = CommunityChatAlert;
                        
                        
                        
                        // The badge manager comes from DependencyService. When no platform
                        // implementation is registered, Get returns null and the app badge is not
                        // set. The badge value is read from Configs after the updates above.
                        var badgeManager = DependencyService.Get<IBadgeManager>();
                        if(badgeManager != null)
                        {
                            badgeManager.SetBadge(Configs.GetAllUnreadNotification);

                        }

                        // The menu is rebuilt only when Configs.LoadAtLeasOnce is set and at least
                        // one counter changed. The cast requires Application.Current to implement
                        // IRefreshMenu.
                        if (Configs.LoadAtLeasOnce && refreshMenu)
                        {

                            ((IRefreshMenu)Application.Current).RefreshMenu();
                        }
                        // Both update events fire on every successful response, even when no
                        // counter changed.
                        Configs.DaLeggereUpdatedInvoke();
                        Configs.CartProductsUpdatedInvoke();
                    }


                };
            }
            catch (Exception ex)
            {

                //ignoriamo l'eccezione
            }

        }




    }
}
