// Stands in for AndroidX.Activity and AndroidX.Lifecycle: the component activity and its back-press dispatcher.
using System.Collections.Generic;
using System.Linq;

namespace AndroidX.Lifecycle
{
    public partial interface ILifecycleOwner
    {
    }
}

namespace AndroidX.Activity
{
    public partial class ComponentActivity : Android.App.Activity, AndroidX.Lifecycle.ILifecycleOwner
    {
        public OnBackPressedDispatcher OnBackPressedDispatcher { get; }

        public ComponentActivity()
        {
            OnBackPressedDispatcher = new OnBackPressedDispatcher(this);
        }
    }

    public abstract partial class OnBackPressedCallback : Java.Lang.Object
    {
        protected OnBackPressedCallback(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; set; }

        public abstract void HandleOnBackPressed();
    }

    public partial class OnBackPressedDispatcher : Java.Lang.Object
    {
        private readonly Android.App.Activity activity;
        private readonly List<OnBackPressedCallback> callbacks = new List<OnBackPressedCallback>();

        internal OnBackPressedDispatcher(Android.App.Activity activity)
        {
            this.activity = activity;
        }

        public void AddCallback(AndroidX.Lifecycle.ILifecycleOwner owner, OnBackPressedCallback onBackPressedCallback)
        {
            callbacks.Add(onBackPressedCallback);
        }

        /// <summary>The Back key: the last enabled callback handles it, else the activity finishes.</summary>
        public void OnBackPressed()
        {
            var callback = callbacks.LastOrDefault(c => c.Enabled);
            if (callback != null)
            {
                callback.HandleOnBackPressed();
            }
            else
            {
                activity.Finish();
            }
        }
    }
}

namespace AndroidX.Activity.Result
{
    /// <summary>Keeps the imported-only namespace visible to the app.</summary>
    internal static class ImportOnly
    {
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    /// <summary>Keeps the imported-only namespace visible to the app.</summary>
    internal static class ImportOnly
    {
    }
}
