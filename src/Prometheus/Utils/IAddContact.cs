/*
 * Adds contact data taken from a single UtilityPages.CardData argument.
 */
namespace Prometheus.Utils
{
    public interface IAddContact
    {
        void AddContactData(UtilityPages.CardData card_data);
    }
}
