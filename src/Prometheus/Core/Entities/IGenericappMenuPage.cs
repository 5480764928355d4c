/*
 * A menu page that can be told to load its user data.
 */
namespace Prometheus.Core.Entities
{
    public interface IGenericappMenuPage
    {
        void LoadUserData();
    }
}
