/*
 * Displays a month calendar starting from today's date and fetches the event list from the server
 * the first time the page appears. When a day is tapped, that day's events go to the DateSelected
 * handler. The calendar instance and reloadFlag are shared by the day-tap handler, the DidAppear
 * handler and LoadDates. LoadDates fills calendar.AllDates, which the day-tap handler then queries
 * by date. Setting reloadFlag back to true makes the next appearance fetch again.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Prometheus.Core.Entities;
using Prometheus.Core;
using System.Runtime;
using System;
using Prometheus.Core.HttpResponses;
using Valsaria.Widgets.Core;
using Valsaria.Utils;
using Prometheus.Core.Utils;
using System.Net.Http;
using Valsaria.Resources;

namespace Prometheus.FirstTheme.Product
{
    public partial class EventsPage : LoadingPage
    {
        public EventHandler<CalendarEventArgs> DateSelected { set; get; }
        public Core.Calendar calendar { get; set; }
        public bool reloadFlag { get; set; } = true;

        public EventsPage ()
        {
            InitializeComponent();

            Title = FirstTheme.Resources.Strings.Get("Events");
            calendar = new Core.Calendar(DateTime.Today);
            calendar.DaySelected += (sender,e)=>{
                var ea = (CalendarEventArgs) e;
                var n = ((Core.Calendar)sender).GetNumberOfDatesInDay(ea.DateSelected);
                if ( n > 0 ) 
                    DateSelected?.Invoke(((Core.Calendar)sender).GetEventiInDay(ea.DateSelected), ea);
                else
                    DisplayAlert ( Valsaria.Resources.Strings.Get("Warning") , FirstTheme.Resources.Strings.Get("NoEvents") , Valsaria.Resources.Strings.Get("Close") );

            };

            Calendar.Content = calendar; 

            DidAppear += ( sender, e ) => {
                if ( reloadFlag ) 
                {
                    LoadDates();

                    // Cleared right after the request starts, so returning to this page does not
                    // fetch again unless reloadFlag is set to true.
                    reloadFlag = false;
                }
            };

        }

        public void LoadDates ()
        {
            try
            {
                this.IsLoading = true;
                var hh = new HttpHelper();
                hh.Get<EventsHttpResponse>("api_events.php", new Dictionary<string, string>(), null, true);
                hh.OnResult += (sender, e) => {
                    // The loading indicator is turned off in both the result and the error
                    // handlers, whichever one fires.
                    this.IsLoading = false;
                    var eventArg = (HttpHelperEventArgs<EventsHttpResponse>)e;
                    var res = eventArg.response;
                    // A Success value of 1 marks a good response; any other value shows the
                    // server's ErrorMessage instead of updating the calendar.
                    if (res.Success == 1)
                    {
                        this.calendar.AllDates = res.events;
                    }
                    else
                        this.DisplayAlert("Errore", res.ErrorMessage, "Chiudi");
                };
                hh.OnError += (sender, e) => {
                    this.IsLoading = false;
                    this.DisplayAlert("Ops...","Non riesco a contattare il server, riprova più tardi.","Chiudi");
                };

               
            }catch( Exception ) 
            {
                // This catches only exceptions thrown while starting the request; failures
                // reported later come through OnError.
                this.IsLoading = false;
                this.DisplayAlert("Ops...","Non riesco a contattare il server, riprova più tardi.","Chiudi");

            }
        }


    }
}
