// Stands in for Google Material's BottomSheet: the dialog fragment whose dialog is a bottom sheet, the
// sheet dialog with its design_bottom_sheet container, and the sheet's behaviour (values kept).
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace Google.Android.Material.BottomSheet
{
    public partial class BottomSheetDialogFragment : AppCompatDialogFragment
    {
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new BottomSheetDialog(Activity);
        }
    }

    /// <summary>Holds its content in a frame with the app's id design_bottom_sheet; printed as a "sheet".</summary>
    public partial class BottomSheetDialog : AppCompatDialog
    {
        private readonly FrameLayout sheet;

        public BottomSheetDialog(Context context) : base(context)
        {
            sheet = new FrameLayout(context);
            var id = StandIn.Res.Id("Id", "design_bottom_sheet");
            if (id != 0)
            {
                sheet.Id = id;
            }
            ((ViewGroup)Window.DecorView).AddView(sheet);
        }

        public BottomSheetBehavior Behavior { get; } = new BottomSheetBehavior();

        internal override string Kind => "sheet";

        public override void SetContentView(View view)
        {
            sheet.RemoveAllViews();
            sheet.AddView(view);
        }
    }

    public partial class BottomSheetBehavior : Java.Lang.Object
    {
        public int PeekHeight { get; set; }

        public int MaxWidth { get; set; }

        public bool Draggable { get; set; } = true;
    }
}
