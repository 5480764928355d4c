/*
 * A single-method contract that performs a logout.
 */
using Valsaria.Entities;

namespace Valsaria.Utils
{
	public interface ILogoutManager
	{
        void Logout();
	}
}
