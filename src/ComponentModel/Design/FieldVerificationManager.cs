/*
 * A process-wide registry mapping verification keys to instances. Instances are held through weak
 * references, so registering one does not keep it alive. Keys are registered, renamed and removed
 * here, and FieldVerificationMarkMap.Verify drops any mark whose key IsRegistered rejects.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.BatchProcessor.ComponentModel.Design
{
    public static class FieldVerificationManager
    {
        private static Dictionary<string, WeakReference> verificationMap;

        public static void RegisterInstance(string verificationKey, object instance)
        {
            if (verificationMap == null)
            {
                verificationMap = new Dictionary<string, WeakReference>();
            }
            // Registering a key that is already present replaces its previous entry.
            verificationMap[verificationKey] = new WeakReference(instance);
        }

        public static void UnregisterIntsance(string verificationKey)
        {
            if (verificationMap != null)
            {
                verificationMap.Remove(verificationKey);
            }
        }

        public static void ChangeRegistration(string oldVerificationKey, string newVerificationKey)
        {
            if (verificationMap != null && verificationMap.ContainsKey(oldVerificationKey))
            {
                // The same WeakReference moves to the new key, replacing any entry already there.
                // Nothing happens when the old key is absent.
                verificationMap[newVerificationKey] = verificationMap[oldVerificationKey];
                verificationMap.Remove(oldVerificationKey);
            }
        }

        public static bool IsRegistered(string verificationKey)
        {
            WeakReference reference = null;
            if (verificationMap != null && verificationKey != null && verificationMap.TryGetValue(verificationKey, out reference))
            {
                return (reference != null && reference.IsAlive);
            }
            // A key that is not in the map counts as registered only when it is null or empty. For
            // example, IsRegistered(null) is true, while an unknown "abc" is false.
            return string.IsNullOrEmpty(verificationKey);
        }

        public static object GetInstance(string verificationKey)
        {
            WeakReference reference = null;
            // Returns null before anything is registered, for unknown keys, and for instances that
            // have been collected. Once the map exists, a null key throws ArgumentNullException
            // from TryGetValue.
            if (verificationMap != null && verificationMap.TryGetValue(verificationKey, out reference))
            {
                if (reference == null || !reference.IsAlive)
                {
                    return null;
                }
                return reference.Target;
            }
            return null;
        }
    }
}
