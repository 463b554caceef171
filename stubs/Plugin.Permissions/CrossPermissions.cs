// Stand-in for the Plugin.Permissions package (not served): the device's permission grants, kept
// with the settings file (Plugin.Settings); a request asks the user on the device's screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, Location, Photos, Storage }

    public enum PermissionStatus { Denied, Granted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        private static readonly Lazy<IPermissions> current = new Lazy<IPermissions>(() => new SettingsPermissions());

        public static IPermissions Current => current.Value;
    }

    internal class SettingsPermissions : IPermissions
    {
        private static string Key(Permission permission) => "Permission." + permission;

        /// <summary>A permission never answered is Denied, as on Android.</summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            var stored = CrossSettings.Current.GetValueOrDefault(Key(permission), null);
            return Task.FromResult(Enum.TryParse(stored, out PermissionStatus status) ? status : PermissionStatus.Denied);
        }

        /// <summary>Asks once for each permission not yet granted and keeps the answer.</summary>
        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                var status = await CheckPermissionStatusAsync(permission);
                if (status != PermissionStatus.Granted)
                {
                    var button = await DeviceScreen.Prompts.Ask("permission", "Permission", "Allow the app to use: " + permission + "?", null, "Allow", "Deny");
                    status = button == "Allow" ? PermissionStatus.Granted : PermissionStatus.Denied;
                    CrossSettings.Current.AddOrUpdateValue(Key(permission), status.ToString());
                }
                results[permission] = status;
            }
            return results;
        }
    }
}
