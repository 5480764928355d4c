/*
 * Requests the app's runtime permissions on Android 6.0 (API 23) and later. It checks storage read
 * and write, camera, and fine and coarse location, collects every one not yet granted, and asks
 * for them all in one request with code 0. Before API 23 there is nothing to ask at runtime, so it
 * starts the location service directly. On newer releases this method does not start it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Xamarin.Essentials;
using Valsaria.Utils;

namespace Prometheus.Droid
{
    public class PermissionRequester: IPermissionRequester
    {
        public void RequestPermission()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                Permission permissionStatusFile = MainActivity.Instance.CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage);
                Permission permissionStatusFileWrite = MainActivity.Instance.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage);

                // Both storage permissions must be granted. If either is missing, both are
                // requested again.
                var hasFilePermissions = permissionStatusFile == Permission.Granted && permissionStatusFileWrite == Permission.Granted;

                List<string> listPermissionsNeeded = new List<string>();
                
                if (!hasFilePermissions)
                {
                    listPermissionsNeeded.Add(Android.Manifest.Permission.ReadExternalStorage);
                    listPermissionsNeeded.Add(Android.Manifest.Permission.WriteExternalStorage);
                }                

                //Camera
                Permission permissionStatusCamera = MainActivity.Instance.CheckSelfPermission(Android.Manifest.Permission.Camera);
                var hasCameraPermission = permissionStatusCamera == Permission.Granted;
                if (!hasCameraPermission) {
                    listPermissionsNeeded.Add(Android.Manifest.Permission.Camera);
                }                

                //Location
                Permission permissionStatus = MainActivity.Instance.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation);
                Permission permissionStatus2 = MainActivity.Instance.CheckSelfPermission(Android.Manifest.Permission.AccessCoarseLocation);
                // Same pairing as storage: fine and coarse location are both requested unless both
                // are granted.
                var hasLocationPermission = permissionStatus == Permission.Granted && permissionStatus2 == Permission.Granted;

                if (!hasLocationPermission) {
                    listPermissionsNeeded.Add(Android.Manifest.Permission.AccessFineLocation);
                    listPermissionsNeeded.Add(Android.Manifest.Permission.AccessCoarseLocation);                    
                }

                if (listPermissionsNeeded.Count > 0) {
                    // Request code 0 is what the activity's permission-result callback receives
                    // for this batch.
                    MainActivity.Instance.RequestPermissions(listPermissionsNeeded.ToArray(), 0);
                }
                else {
                    //Permissions  all OK.
                    Debug.WriteLine("Permissions all OK");
                }
            }
            else {
                // Before API 23, manifest permissions are granted at install time, so the location
                // service can start at once.
                Prometheus.StartLocationService();
            }
        }
    }
}
