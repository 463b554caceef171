using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace PhotoProofLibrary.Service
{
    /// <summary>
    /// Lazily created singleton that checks and requests device permissions through
    /// Plugin.Permissions. Every method returns true only when all permissions in its set end up
    /// Granted.
    /// </summary>
    public class PermissionService
    {

        private static PermissionService instance;

        private PermissionService()
        {
            
        }
        public static PermissionService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PermissionService();
                }
                return instance;
            }
        }
        /// <summary>
        /// Gets neede permissions to take pictures, read and write in files, etc
        /// </summary>
        private Permission[] NeededPermissions
        {
            get
            {
                // A new array is built on every read, so a caller cannot change the set used by
                // later checks.
                return new Permission[]
                {
                    Permission.Camera,
                    Permission.Location,
                    Permission.Photos,
                    Permission.Storage
                };
            }
        }

        /// <summary>
        /// Gets library permission to choose and access image files
        /// </summary>
        private Permission[] LibraryPermissions
        {
            get
            {
                return new Permission[]
                {
                    Permission.Photos,
                    Permission.Storage,
                };
            }
        }

        /// <summary>
        /// Tells if nedded permissions are all granted or not
        /// </summary>
        /// <returns>A promise containing a boolean if permissions are granted or not</returns>
        public async Task<bool> CheckNeededPermissions()
        {
            // Starts true, so an empty set counts as granted. The & operator never short-circuits,
            // so every permission is still checked after one fails.
            bool result = true;
            foreach (Permission permission in NeededPermissions)
            {
                result &= await checkPermission(permission);
            }
            return result;

        }

        /// <summary>
        /// Request needed permissions to take pictures, read, write in files, etc
        /// </summary>
        /// <returns>A promise containing a boolean if permissions are granted or not</returns>
        public async Task<bool> RequestNeededPermissions()
        {
            bool result = true;
            foreach (Permission permission in NeededPermissions)
            {
                // Every permission is requested in turn, even after an earlier one is refused. The
                // user may therefore see several prompts in one call.
                result &= await requestPermission(permission);
            }
            return result;
        }
        /// <summary>
        /// Tells if library permissions are all granted or not
        /// </summary>
        /// <returns>A promise containing a boolean if permissions are granted or not</returns>
        public async Task<bool> CheckLibraryPermissions()
        {
            bool result = true;
            foreach (Permission permission in LibraryPermissions)
            {
                result &= await checkPermission(permission);
            }
            return result;
        }

        /// <summary>
        /// Request library permissions to read images from library
        /// </summary>
        /// <returns>A promise containing a boolean if permissions are granted or not</returns>
        public async Task<bool> RequestLibraryPermissions()
        {
            bool result = true;
            foreach (Permission permission in LibraryPermissions)
            {
                result &= await requestPermission(permission);
            }
            return result;
        }

        /// <summary>
        /// Checks a permission
        /// </summary>
        /// <param name="permission">Permission to check</param>
        /// <returns>A promise containing a boolean if permission is granted or not</returns>
        private async Task<bool> checkPermission(Permission permission)
        {
            // Denied, Unknown or any other status that is not Granted counts as not granted.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
               return false;
            }

            return true;
        }


        /// <summary>
        /// Request one permission
        /// </summary>
        /// <param name="permission">Permission to request</param>
        /// <returns>A promise containing a boolean if permission is granted or not</returns>
        private async Task<bool> requestPermission(Permission permission)
        {
            // Checks the status first so the system prompt appears only for permissions not yet
            // granted.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { permission });
                // Replaces the checked status with the answer the user just gave.
                status = results[permission];
            }
            if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                return true;
            }
            return false;

        }


    }
}
