// Stands in for Android.OS of Mono.Android: the Bundle (passed and stored, with the ints put in it) and the window token type.
using System.Collections.Generic;

namespace Android.OS
{
    public partial class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public void PutInt(string key, int value)
        {
            ints[key] = value;
        }

        /// <summary>The int put under the key, else 0.</summary>
        public int GetInt(string key)
        {
            return ints.TryGetValue(key, out var value) ? value : 0;
        }
    }

    public partial interface IBinder
    {
    }
}
