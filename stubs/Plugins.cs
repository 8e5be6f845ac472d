// Stand-ins for Plugin.Permissions and Plugin.CurrentActivity, which no registry serves: the status
// comes from ContextCompat.CheckSelfPermission, and a request goes through
// ActivityCompat.RequestPermissions on the current activity; the activity hands Android's answer back
// through PermissionsImplementation.Current.OnRequestPermissionsResult. Only the members the app calls.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera, Microphone }

    public enum PermissionStatus { Denied, Granted, Unknown }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        private const int RequestCode = 25;
        private TaskCompletionSource<Dictionary<Permission, PermissionStatus>> request;
        private Permission[] requested;

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        private static string ManifestName(Permission permission) => permission == Permission.Camera ? Android.Manifest.Permission.Camera : Android.Manifest.Permission.RecordAudio;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            var status = ContextCompat.CheckSelfPermission(Application.Context, ManifestName(permission));
            return Task.FromResult(status == Android.Content.PM.Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            request = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>();
            requested = permissions;
            // Asks for every permission given, even ones already granted, where the plugin first
            // leaves out those it finds granted.
            ActivityCompat.RequestPermissions(CurrentActivity.CrossCurrentActivity.Current.Activity, permissions.Select(ManifestName).ToArray(), RequestCode);
            return request.Task;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode != RequestCode || request == null) return;
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in requested)
            {
                int i = System.Array.IndexOf(permissions, ManifestName(permission));
                results[permission] = i >= 0 && grantResults[i] == Android.Content.PM.Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
            request.TrySetResult(results);
        }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; private set; }

        /// <summary>
        /// Only keeps the given activity, where the plugin also follows later activities through
        /// the application's lifecycle callbacks.
        /// </summary>
        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}
