namespace Prometheus.Core
{
	// API RESPONSE_____________________________________________________________________________________________________

	public class ChatHelper
	{
		/// <summary>
		/// Empty placeholder with no members.
		/// </summary>
		public ChatHelper()
		{
		}
	}

	public class Answer
	{
		public Answer() {}
	}
}
