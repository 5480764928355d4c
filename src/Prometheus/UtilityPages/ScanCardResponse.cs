/*
 * Data shapes for the card-scanning and contact-list replies. ScanCardHttpResponse carries the
 * parsed card and an image string. CardData holds names, notes and lists of emails, phones, jobs,
 * websites and addresses, and its Cell properties reduce these to single display strings, with an
 * empty string when a value is absent.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.Entities;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Prometheus.Helpers;
using Xamarin.Forms.Xaml;
using Valsaria.Utils;

namespace Prometheus.UtilityPages
{
	public class ScanCardHttpResponse : HttpResponse
	{
		public CardData card_data { get; set; }
        public String image { get; set; }
    }

	public class CardData
	{
		public string id { get; set; }
		public string firstName { get; set; }
		public string lastName { get; set; }
		public string middleName { get; set; }
		public string notes { get; set; }
		public List<EmailCard> emails { get; set; }
		public List<PhoneCard> phones { get; set; }
		public List<JobsCard> jobs { get; set; }
		public List<WebsiteCard> websites { get; set; }
		public List<AddressCard> addresses { get; set; }
		public string card { get; set; }

    	public string CellTitle
		{
			get
			{
				try {			
					// With both names null or empty the joined value is a single space, which
					// counts as whitespace and becomes ""; a card with only a first name keeps a
					// trailing space.
					string retval=this.firstName+" "+this.lastName;
					if(String.IsNullOrWhiteSpace(retval)) return "";
					return retval;
				}
				catch
				{
					return "";
				}
			}
		}

        public string CellEmail
		{
			get
			{
				try {			
				  	// Only the first address is shown; a null or empty list gives "".
				  	if(this.emails != null && this.emails.Count>0) return this.emails[0].address;
					return "";
				}
				catch
				{
					return "";
				}
			}
		}

		


    	// Phone
    	public string CellPhone
		{
			get
			{
				try {			
					// Only the first number is shown; a null or empty list gives "".
					if(this.phones != null && this.phones.Count>0) return this.phones[0].number;
					return "";
				}
				catch
				{
					return "";
				}
			}
		}

		
	}

	public class EmailCard
	{
		public string address { get; set; }
	}

	public class PhoneCard
	{
		public String number { get; set; }
		public string type { get; set; }
	}

	public class JobsCard
	{
		public string company { get; set; }
		public string title { get; set; }
	}

	public class WebsiteCard
	{
		public string url { get; set; }
	}

	public class AddressCard
	{
		public string fullAddress { get; set; }
		public string parsedAddress { get; set; }
	}


	/// <summary>
	/// Reply holding a collection of cards together with the results_loaded and num_contatti
	/// counts, as sent by the server.
	/// </summary>
	public class ContattiHttpResponse : HttpResponse
	{
		public ObservableCollection<CardData> contatti { get; set; }
		public int results_loaded { get; set; }
		public int num_contatti { get; set; }
	}

}
