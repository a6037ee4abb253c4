/*
 * Keeps a process-wide map from serial numbers to objects, so an object loaded once by
 * GetObjectWithSerialNumber is returned from memory on later lookups. While Software.Category is
 * Calculation, Add stores nothing, so uncached serial numbers go to the database loader on every
 * lookup.
 */
using BRABEREN.Management;
using System;
using System.Collections.Generic;

namespace BRABEREN.Core
{
    /// <summary>
    /// SerialNumber <-> Object 映射
    /// </summary>
    public static class CachingSystem
    {
        public static void CleanUp()
        {
            buffer.Clear();
        }

        public static void Add(long sn, object obj)
        {
            if (Software.Category == SoftwareCategory.Calculation)
            {
                return;
            }
            buffer[sn] = obj;
        }

        public static void Remove(long sn)
        {
            if (buffer.ContainsKey(sn))
            {
                buffer.Remove(sn);
            }
        }

        /// <summary>
        /// A cached hit is cast to T, so an entry of another type throws InvalidCastException. A
        /// miss asks Replacement&lt;T&gt; to load the object with dbinfo, caches what it finds and
        /// returns it, or returns null.
        /// </summary>
        public static object GetObjectWithSerialNumber<T>(long sn, object dbinfo) where T : IIdentity
        {
            object result;
            if (buffer.TryGetValue(sn, out result))
            {
                return (T)result;
            }
            else
            {
                var found = Replacement<T>.LoadSingleObjectFromDb(sn, out var loaded, dbinfo);
                if (found)
                {
                    Add(sn, loaded);
                    return loaded;
                }
                else
                {
                    return null;
                }
            }
        }

        //<SerialNumber, Object>
        private static Dictionary<long, object> buffer = new Dictionary<long, object>();
    }
}
