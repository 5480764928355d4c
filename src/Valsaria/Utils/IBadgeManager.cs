/*
 * Sets an integer badge number and reads it back.
 */
namespace Valsaria.Utils
{
    public interface IBadgeManager
    {
		void SetBadge(int number);

		int GetBadgeNumber();
	}
}
