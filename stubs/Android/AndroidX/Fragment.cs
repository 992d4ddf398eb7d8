// Stands in for AndroidX.Fragment.App: fragments with their lifecycle, dialog fragments, and a fragment
// manager whose transactions and back-stack pops run on the UI thread after the current work, as Android
// runs them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public partial class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        private FragmentManager supportFragmentManager;

        public FragmentManager SupportFragmentManager => supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this));
    }

    public partial class Fragment : Java.Lang.Object
    {
        private bool created;

        public Fragment()
        {
        }

        public FragmentActivity Activity { get; private set; }

        public Bundle Arguments { get; set; }

        public Context Context => Activity;

        public Resources Resources => (Activity ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to a context.")).Resources;

        public string Tag { get; internal set; }

        public View View { get; private set; }

        public bool IsAdded { get; private set; }

        public bool IsVisible => IsAdded && View != null && View.Visibility == ViewStates.Visible;

        internal int ContainerId { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public void StartActivity(Intent intent)
        {
            (Activity ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to Activity")).StartActivity(intent);
        }

        /// <summary>Attach, OnCreate (first time), OnCreateView, view into the container, OnViewCreated, OnStart, OnResume.</summary>
        internal virtual void Add(FragmentActivity activity, ViewGroup container)
        {
            Attach(activity);
            // Prints the fragment's class name to the runtime's output, which the AndroidX
            // fragment manager does not do.
            StandIn.Runtime.Print("fragment " + GetType().Name);
            Create();
            View = OnCreateView(activity.LayoutInflater, container, null);
            if (View != null)
            {
                container?.AddView(View);
                OnViewCreated(View, null);
            }
            OnStart();
            OnResume();
        }

        /// <summary>OnPause, OnStop, the view leaves its container; destroyed, also OnDestroy and detach.</summary>
        internal virtual void Remove(bool destroy)
        {
            IsAdded = false;
            OnPause();
            // No onDestroyView runs after OnStop and no onDetach runs after OnDestroy in this
            // stub, unlike AndroidX, which calls both when the view goes and the fragment is
            // destroyed.
            OnStop();
            View?.ParentGroup?.RemoveView(View);
            View = null;
            if (destroy)
            {
                OnDestroy();
                created = false;
                Activity = null;
            }
        }

        internal void Attach(FragmentActivity activity)
        {
            Activity = activity;
            IsAdded = true;
        }

        internal void Create()
        {
            if (!created)
            {
                created = true;
                // OnCreate always gets a null bundle in this stub, unlike AndroidX, which passes
                // the saved state when the fragment is recreated.
                OnCreate(null);
            }
        }

        internal void SetView(View view)
        {
            View = view;
        }
    }

    public partial class DialogFragment : Fragment
    {
        private bool dismissed;
        private FragmentManager manager;

        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity);
        }

        /// <summary>Adds the fragment (after the current UI work): its dialog is built, shown, and printed once resumed.</summary>
        public virtual void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            this.manager = manager;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        /// <summary>Closes the dialog; OnDismiss then removes the fragment.</summary>
        public virtual void Dismiss()
        {
            if (dismissed)
            {
                return;
            }
            dismissed = true;
            if (Dialog != null && Dialog.IsShowing)
            {
                Dialog.Dismiss();
            }
            else
            {
                manager?.RemoveNow(this);
            }
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            dismissed = true;
            manager?.RemoveNow(this);
        }

        public override void OnStart()
        {
            base.OnStart();
            Dialog?.Show(false);
        }

        internal override void Add(FragmentActivity activity, ViewGroup container)
        {
            if (dismissed)
            {
                return;
            }
            Attach(activity);
            Create();
            Dialog = OnCreateDialog(null);
            Dialog.Name = GetType().Name;
            Dialog.Dismissed = d => OnDismiss(d);
            var view = OnCreateView(LayoutInflater.From(Dialog.Context), null, null);
            SetView(view);
            if (view != null)
            {
                Dialog.SetContentView(view);
                OnViewCreated(view, null);
            }
            OnStart();
            OnResume();
            if (Dialog.IsShowing)
            {
                // Prints a description of the shown dialog, which AndroidX does not do.
                StandIn.Runtime.Print(Dialog.Describe());
            }
        }

        internal override void Remove(bool destroy)
        {
            dismissed = true;
            Dialog?.Dismiss();
            base.Remove(destroy);
        }
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        private readonly FragmentActivity activity;
        private readonly List<Fragment> added = new List<Fragment>();
        private readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        private readonly List<Action> pending = new List<Action>();

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        public int BackStackEntryCount => backStack.Count;

        public IBackStackEntry GetBackStackEntryAt(int index)
        {
            return backStack[index];
        }

        /// <summary>An added fragment with the tag, else one kept by the back stack.</summary>
        public Fragment FindFragmentByTag(string tag)
        {
            return added.LastOrDefault(f => f.Tag == tag) ?? Kept().LastOrDefault(f => f.Tag == tag);
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        /// <summary>Pops the top entry after the current UI work.</summary>
        public void PopBackStack()
        {
            Schedule(() => PopTo(backStack.Count - 1));
        }

        /// <summary>Pops down to the named entry (kept, or popped with PopBackStackInclusive); a null name with the flag pops all.</summary>
        public void PopBackStack(string name, int flags)
        {
            var inclusive = (flags & PopBackStackInclusive) != 0;
            Schedule(() =>
            {
                var index = name == null ? (inclusive ? 0 : backStack.Count - 1) : backStack.FindLastIndex(t => t.Name == name);
                if (index >= 0)
                {
                    PopTo(name == null || inclusive ? index : index + 1);
                }
            });
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            Schedule(() => Apply(transaction));
        }

        /// <summary>Removes a dialog fragment at once (its dialog is gone); one whose show is still queued is dropped after it.</summary>
        internal void RemoveNow(Fragment fragment)
        {
            if (added.Remove(fragment))
            {
                fragment.Remove(true);
            }
            else
            {
                Schedule(() => added.Remove(fragment));
            }
        }

        /// <summary>Queues the action (from any thread); the first one queued posts the run of all, as Android runs pending transactions together.</summary>
        private void Schedule(Action action)
        {
            lock (pending)
            {
                pending.Add(action);
                if (pending.Count == 1)
                {
                    StandIn.Runtime.Post(Flush);
                }
            }
        }

        /// <summary>Runs the queued transactions and pops on the fragment lists, then moves only the fragments whose place changed:
        /// those gone are paused and stopped (and destroyed unless the back stack keeps them), those new are created and resumed.</summary>
        private void Flush()
        {
            var before = added.ToList();
            List<Action> actions;
            lock (pending)
            {
                actions = pending.ToList();
                pending.Clear();
            }
            actions.ForEach(a => a());
            var kept = Kept().ToList();
            foreach (var fragment in before.Where(f => !added.Contains(f)))
            {
                fragment.Remove(!kept.Contains(fragment));
            }
            foreach (var fragment in added.Where(f => !before.Contains(f)).ToList())
            {
                var container = fragment.ContainerId == 0 ? null : activity.FindViewById<ViewGroup>(fragment.ContainerId)
                    ?? throw new ArgumentException($"No view found for id 0x{fragment.ContainerId:x} for fragment {fragment.GetType().Name}");
                fragment.Add(activity, container);
            }
        }

        private void Apply(FragmentTransaction transaction)
        {
            foreach (var op in transaction.Ops)
            {
                switch (op.Kind)
                {
                    case OpKind.Add:
                        Place(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case OpKind.Replace:
                        op.Removed.AddRange(added.Where(f => f.ContainerId == op.ContainerId && f != op.Fragment));
                        added.RemoveAll(op.Removed.Contains);
                        Place(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case OpKind.Remove:
                        if (added.Remove(op.Fragment))
                        {
                            op.Removed.Add(op.Fragment);
                        }
                        break;
                }
            }
            if (transaction.AddedToBackStack)
            {
                backStack.Add(transaction);
            }
        }

        /// <summary>Reverses the entries above the index, top first: what they added goes, what they removed comes back.</summary>
        private void PopTo(int index)
        {
            while (backStack.Count > Math.Max(index, 0))
            {
                var transaction = backStack[backStack.Count - 1];
                backStack.RemoveAt(backStack.Count - 1);
                foreach (var op in Enumerable.Reverse(transaction.Ops))
                {
                    if (op.Kind != OpKind.Remove)
                    {
                        added.Remove(op.Fragment);
                    }
                    op.Removed.ForEach(f => Place(f, op.Kind == OpKind.Remove ? f.ContainerId : op.ContainerId, f.Tag));
                }
            }
        }

        private void Place(Fragment fragment, int containerId, string tag)
        {
            fragment.Tag = tag ?? fragment.Tag;
            fragment.ContainerId = containerId;
            if (!added.Contains(fragment))
            {
                added.Add(fragment);
            }
        }

        /// <summary>The fragments the back stack holds on to.</summary>
        private IEnumerable<Fragment> Kept()
        {
            return backStack.SelectMany(t => t.Ops).SelectMany(o => o.Removed.Append(o.Fragment)).Where(f => f != null);
        }

        public partial interface IBackStackEntry
        {
            string Name { get; }
        }

        internal enum OpKind
        {
            Add,
            Replace,
            Remove
        }

        internal sealed class Op
        {
            internal OpKind Kind;
            internal int ContainerId;
            internal Fragment Fragment;
            internal string Tag;
            internal readonly List<Fragment> Removed = new List<Fragment>();
        }
    }

    public partial class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
    {
        private readonly FragmentManager manager;
        private bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public string Name { get; private set; }

        internal bool AddedToBackStack { get; private set; }

        internal List<FragmentManager.Op> Ops { get; } = new List<FragmentManager.Op>();

        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            return Op(FragmentManager.OpKind.Add, 0, fragment, tag);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            return Op(FragmentManager.OpKind.Replace, containerViewId, fragment, tag);
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            return Op(FragmentManager.OpKind.Remove, 0, fragment, null);
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            AddedToBackStack = true;
            Name = name;
            return this;
        }

        /// <summary>
        /// The animation ids are ignored in this stub, unlike AndroidX, which plays them when the
        /// transaction runs.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit)
        {
            return this;
        }

        /// <summary>
        /// All four animation ids are ignored in this stub, unlike AndroidX, which plays the pop
        /// animations when the entry is popped.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            return this;
        }

        /// <summary>Runs the transaction on the UI thread after the current work.</summary>
        public int Commit()
        {
            if (committed)
            {
                throw new InvalidOperationException("commit already called");
            }
            committed = true;
            manager.Enqueue(this);
            // Always -1 here, unlike AndroidX, which returns the back stack entry's id when
            // AddToBackStack was called and a negative number otherwise.
            return -1;
        }

        public int CommitAllowingStateLoss()
        {
            // Commit here has no saved-state check, so both calls behave alike, unlike AndroidX,
            // whose Commit throws once the activity's state is saved while this call does not.
            return Commit();
        }

        private FragmentTransaction Op(FragmentManager.OpKind kind, int containerId, Fragment fragment, string tag)
        {
            Ops.Add(new FragmentManager.Op { Kind = kind, ContainerId = containerId, Fragment = fragment, Tag = tag });
            return this;
        }
    }
}
