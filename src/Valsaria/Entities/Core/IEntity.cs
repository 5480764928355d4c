using System.Runtime.CompilerServices;

namespace Valsaria.Entities.Core
{
    /// <summary>
    /// This is the interface to define an Entity in The Valsaria Library
    /// </summary>
	public interface IEntity
    {
		/// <summary>
		/// The identifier is a field of every entity of the application
		/// </summary>
        string Id { get; }
    }
}
