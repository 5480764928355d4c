namespace Valsaria.Entities
{
    /// <summary>
    /// The enum for the possibile gender values of the person
    /// </summary>
    public enum Gender
    {
		/// <summary>
		/// Male is 0, so an unset field reads as Male, not as unknown.
		/// </summary>
		Male, Female, Other
    }
}
