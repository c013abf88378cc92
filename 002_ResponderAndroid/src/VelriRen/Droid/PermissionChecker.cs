/*
 * Tracks a fixed set of Android runtime permissions for a service. AddPermission registers each
 * one with an importance, Init supplies the data handle, and CheckPermissions writes one boolean
 * per permission and collects the denied ESSENTIAL ones. RequestPermissions asks the user for that
 * missing list, and OnPermissionResult applies the answers to both the stored values and the list.
 */
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Content;
using Android.Content.PM;
using System.Collections.Generic;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Log;
using VelriRen.XF;

namespace VelriRen.Droid
{
    public class PermissionChecker
    {
        
        public enum Importance { LOW, MEDIUM, ESSENTIAL };


        private Context context;
        private IDataHandle dataHandle;
        /// <summary>
        /// Parallel to importances: index i in one list matches index i in the other.
        /// </summary>
        private List<string> permissions;
        private List<string> missingPermissions;
        private List<Importance> importances;

        /// <summary>
        /// Returns 0 before CheckPermissions has run.
        /// </summary>
        public int MissingCount
        {
            get {
                if (missingPermissions != null)
                    return missingPermissions.Count;
                return 0;
            }
        }

        public PermissionChecker(Context c)
        {
            context = c;
            permissions = new List<string>();
            importances = new List<Importance>();
        }

        
        
        public void AddPermission(string permission, Importance importance = Importance.MEDIUM)
        {
            permissions.Add(permission);
            importances.Add(importance);
        }

       
        public void Init(IDataHandle dh)
        {
            dataHandle = dh;
        }


        public void CheckPermissions()
        {
            // Rebuilt from scratch on each check; Init must have been called first, since
            // dataHandle is used at once.
            missingPermissions = new List<string>();
            dataHandle.StartTransaction();
            for (int i = 0; i < permissions.Count; i++)
            {
                var perm = ContextCompat.CheckSelfPermission(context, permissions[i]);
                string key;
                
                // The stored key is the part after the last dot, e.g.
                // "android.permission.INTERNET" becomes "INTERNET"; a name without dots is used
                // whole.
                int p = permissions[i].LastIndexOf('.');
                if (p > -1)
                    key = permissions[i].Substring(p + 1);
                else
                    key = permissions[i];
                if (perm == Android.Content.PM.Permission.Granted)
                {
                    dataHandle.SetValue(key, true);
                }
                else
                {
                    dataHandle.SetValue(key, false);
                    // Only ESSENTIAL permissions count as missing; LOW and MEDIUM denials are just
                    // recorded as false.
                    if (importances[i] >= Importance.ESSENTIAL)
                        missingPermissions.Add(permissions[i]);
                }
            }
            dataHandle.CommitTransaction();
        }


        public bool RequestPermissions()
        {
            if (missingPermissions?.Count > 0)
            {
                var activity = ((DralavanAppDroid)DralavanApp.GetDralavanApp()).CurrentActivity;
                if (activity != null)
                {
                    // Request code 1; the answer comes back through OnPermissionResult, and true
                    // only means a request was issued.
                    ActivityCompat.RequestPermissions(activity, missingPermissions.ToArray(), 1);
                    return true;
                }
            }
            return false;
        }


        public void OnPermissionResult(string[] perm, bool[] granted)
        {
            // Results that arrive before any CheckPermissions are ignored, and names not
            // registered here are skipped.
            if (missingPermissions != null)
            {
                dataHandle.StartTransaction();
                for (int i = 0; i < perm.Length; i++)
                {
                    if (permissions.Contains(perm[i]))
                    {
                        string key;
                        int p = perm[i].LastIndexOf('.');
                        if (p > -1)
                            key = perm[i].Substring(p + 1);
                        else
                            key = perm[i];

                        dataHandle.SetValue(key, granted[i]);
                        SetMissingPermission(perm[i], granted[i]);
                    }
                }
                dataHandle.CommitTransaction();
            }
        }

        private void SetMissingPermission(string perm, bool granted)
        {
            // c ends as the index of perm in the list, or as the list's count when perm is absent.
            // A granted perm that is present is removed, and a denied perm that is absent is added
            // whatever its importance.
            int c = 0; 
            foreach (var p in missingPermissions)
            {
                if (p == perm)
                    break;
                c++;
            }
            if (c < missingPermissions.Count & granted)
                missingPermissions.RemoveAt(c);
            else if (c >= missingPermissions.Count && !granted)
                missingPermissions.Add(perm);
        }
    }
}
