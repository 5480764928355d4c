// Stand-in of Stripe.Android (Stripe's card entry and tokens for Android, not served here): only the members the head calls. Stripe cannot be reached from here: no card entered is valid and a token request is refused.
using System;
using System.Threading.Tasks;
using Android.Content;

namespace Stripe
{
	public class StripeView : Android.Views.ViewGroup
	{
		public StripeView(Context context) : base(context) { }

		public Card Card { get; } = new Card();
	}

	public class Card
	{
		public string Number { get; set; }
		public bool IsCardValid => false;
		public bool IsValidCvc => false;
		public bool IsValidExpiryDate => false;
		public bool IsValidExpiryMonth => false;
		public bool IsValidExpiryYear => false;
	}

	public class Token
	{
		public string Id { get; set; }
	}

	public class StripeCardException : Exception
	{
		public StripeCardException(string message) : base(message) { }
	}

	public static class StripeClient
	{
		public static string DefaultPublishableKey { get; set; }

		public static Task<Token> CreateToken(Card card, string publishableKey = null) =>
			Task.FromException<Token>(new StripeCardException("Card payments are not available"));
	}
}
