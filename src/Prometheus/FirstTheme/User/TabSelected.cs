/*
 * Identifies user tabs, from ProfileDetail (0) to Badge (9).
 */
namespace Prometheus.FirstTheme.User
{
    public enum TabSelected
    {
        ProfileDetail, Immobili, PointCard, Credit, Crediti, Moovment, Prize, GiftCard, Settings, Badge
    }
}
