namespace Prometheus.Core.Social.Facebook
{
    /// <summary>
    /// Login service for facebook: the same members as Core.Social.ILoginService.
    /// </summary>
    public interface ILoginService : Core.Social.ILoginService
    {
    }
}
