// Stand-in of package Plugin.Permissions (not served here) for the headless host.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Reminders, Sensors, Sms, Storage, Speech, LocationAlways, LocationWhenInUse, MediaLibrary }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission) { Permission = permission; }
        public Permission Permission { get; }
    }

    public class PhotosPermission : BasePermission
    {
        public PhotosPermission() : base(Permission.Photos) { }
    }

    // Headless: a permission stays Unknown until the app asks for it; the host user grants every request.
    public class PermissionsImplementation : IPermissions
    {
        readonly Dictionary<Permission, PermissionStatus> _status = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
            CheckPermissionStatusAsync(new T().Permission);

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (_status)
                return Task.FromResult(_status.TryGetValue(permission, out var s) ? s : PermissionStatus.Unknown);
        }

        public async Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            var permission = new T().Permission;
            return (await RequestPermissionsAsync(permission))[permission];
        }

        /// <summary>
        /// Marks every listed permission Granted at once, without any dialog, unlike the plugin,
        /// which asks the user; later checks then return Granted as well.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            lock (_status)
                foreach (var p in permissions)
                    results[p] = _status[p] = PermissionStatus.Granted;
            return Task.FromResult(results);
        }

        /// <summary>
        /// Always false in this stub, unlike the plugin, which asks the system whether to show a
        /// rationale.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }
}
