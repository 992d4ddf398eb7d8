// Stands in for Google.Android.Material.Slider of the Material Components binding: a slider that
// stores its range and value and tells its change listeners when the value changes.
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Google.Android.Material.Slider
{
    public partial interface IBaseOnChangeListener
    {
        void OnValueChange(Java.Lang.Object slider, float value, bool fromUser);
    }

    [Register("com.google.android.material.slider.BaseSlider")]
    public abstract partial class BaseSlider : View
    {
        private readonly List<IBaseOnChangeListener> listeners = new List<IBaseOnChangeListener>();
        private float value;

        protected BaseSlider(Context context) : base(context) { }
        protected BaseSlider(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected BaseSlider(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public float ValueFrom { get; set; }

        public float ValueTo { get; set; }

        /// <summary>Listeners hear only a real change, as on Android; setting the same value again is silent.</summary>
        public float Value
        {
            get => value;
            set
            {
                if (this.value == value)
                {
                    return;
                }
                this.value = value;
                foreach (IBaseOnChangeListener listener in listeners.ToArray())
                {
                    listener.OnValueChange(this, value, false);
                }
            }
        }

        /// <summary>The app reaches this through Class.ForName(...).GetDeclaredMethods(), as "addOnChangeListener".</summary>
        public void AddOnChangeListener(IBaseOnChangeListener listener)
        {
            listeners.Add(listener);
        }
    }

    [Register("com.google.android.material.slider.Slider")]
    public partial class Slider : BaseSlider
    {
        public Slider(Context context) : base(context) { }
        public Slider(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Slider(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
}
