namespace Valsaria.Utils
{
	/// <summary>
	/// ILocaleInfo Interface
	/// </summary>
	public interface ILocaleInfo
	{
		/// <summary>
		/// The language code.
		/// </summary>
		string LanguageCode { get; }
	}
}
