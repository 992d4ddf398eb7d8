/*
 * Handles back presses for an activity. Registered as enabled, it pops the top fragment back-stack
 * entry when there is one and otherwise does nothing, so the activity stays open.
 */
using AndroidX.AppCompat.App;

namespace CALMENO.DroidApp.v2
{
    public class BackPress : AndroidX.Activity.OnBackPressedCallback
    {
        AppCompatActivity act;
        public BackPress(AppCompatActivity act):base(true)
        {
            this.act = act;
        }
        public override void HandleOnBackPressed()
        {
            if(act.SupportFragmentManager.BackStackEntryCount > 0)
            {
                act.SupportFragmentManager.PopBackStack();
            }
        }
    }
}
