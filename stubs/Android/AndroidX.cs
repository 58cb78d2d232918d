// Stand-in for the AndroidX libraries the app uses (Xamarin.AndroidX.Activity, .Fragment, .AppCompat,
// .ConstraintLayout, .Core, .CursorAdapter, .SwipeRefreshLayout, .CoordinatorLayout, .DrawerLayout),
// Xamarin.Google.Android.Material and Xamarin.Android.Net's AndroidMessageHandler. RecyclerView is in
// AndroidX.RecyclerView.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AndroidX.Activity
{
    /// <summary>Gives Back to the activity's own Back (finish): the app adds no callbacks.</summary>
    public class OnBackPressedDispatcher : Java.Lang.Object
    {
        private readonly Action _fallback;

        public OnBackPressedDispatcher(Action fallbackOnBackPressed)
        {
            _fallback = fallbackOnBackPressed;
        }

        public void OnBackPressed() => _fallback();
    }

    public class ComponentActivity : Android.App.Activity
    {
        private OnBackPressedDispatcher _dispatcher;

        public ComponentActivity()
        {
        }

        public OnBackPressedDispatcher OnBackPressedDispatcher => _dispatcher ??= new OnBackPressedDispatcher(Finish);

        public override void OnBackPressed() => OnBackPressedDispatcher.OnBackPressed();
    }
}

namespace AndroidX.Fragment.App
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Views;
    using AndroidX.Activity;
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
        }

        public View View { get; internal set; }
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public FragmentManager ParentFragmentManager { get; internal set; }
        public string Tag { get; internal set; }
        /// <summary>The container view id the fragment was added to (0 if none).</summary>
        public int Id { get; internal set; }
        public bool IsAdded => ParentFragmentManager != null;
        public bool IsResumed { get; internal set; }
        public LayoutInflater LayoutInflater => Activity?.LayoutInflater;

        /// <summary>
        /// This throws InvalidOperationException, where the AndroidX Fragment throws
        /// Java.Lang.IllegalStateException, so a catch for the Java type misses it.
        /// </summary>
        public FragmentActivity RequireActivity() => Activity ?? throw new InvalidOperationException($"Fragment {this} not attached to an activity.");
        public Context RequireContext() => RequireActivity();

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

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

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        /// <summary>
        /// Never called in this stub; FragmentManager calls it when the activity saves its state.
        /// </summary>
        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public void StartActivity(Intent intent) => RequireContext().StartActivity(intent);
    }

    public class DialogFragment : Fragment
    {
        public DialogFragment()
        {
        }

        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(RequireContext());

        public virtual void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        public virtual void Dismiss()
        {
            if (IsAdded)
            {
                // The dialog closes only when this queued removal runs; DialogFragment.Dismiss
                // dismisses its dialog at once and then commits the removal.
                ParentFragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
            }
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
        }

        internal void CreateDialog()
        {
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
        }

        internal void ShowDialog() => Dialog?.Show();

        internal void DismissDialog()
        {
            if (Dialog != null)
            {
                Dialog.Dismiss();
                OnDismiss(Dialog);
            }
        }
    }

    public abstract class FragmentTransaction : Java.Lang.Object
    {
        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment, string tag);
        public abstract FragmentTransaction Add(Fragment fragment, string tag);
        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag);
        public abstract FragmentTransaction Remove(Fragment fragment);
        public abstract FragmentTransaction AddToBackStack(string name);
        public abstract FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit);
        public abstract int Commit();
        public abstract int CommitAllowingStateLoss();
    }

    public abstract class FragmentManager : Java.Lang.Object
    {
        public virtual IList<Fragment> Fragments => new List<Fragment>();
        public abstract int BackStackEntryCount { get; }
        public abstract Fragment FindFragmentById(int id);
        public abstract FragmentTransaction BeginTransaction();
        public abstract bool PopBackStackImmediate();
        public abstract bool ExecutePendingTransactions();
    }

    /// <summary>
    /// Keeps the added fragments of an activity and takes them through their lifecycle: an added fragment
    /// is attached and created, its view made by OnCreateView and put into its container view, then
    /// started and resumed as far as the activity is.
    /// </summary>
    internal sealed class FragmentManagerImpl : FragmentManager
    {
        private readonly FragmentActivity _activity;
        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly List<List<Op>> _backStack = new List<List<Op>>();
        private readonly Queue<Action> _pending = new Queue<Action>();

        public FragmentManagerImpl(FragmentActivity activity)
        {
            _activity = activity;
        }

        private enum OpKind
        {
            Add,
            Remove,
        }

        private sealed record Op(OpKind Kind, Fragment Fragment, int ContainerId, string Tag);

        public override IList<Fragment> Fragments => _added.ToList();

        public override int BackStackEntryCount => _backStack.Count;

        public override Fragment FindFragmentById(int id)
        {
            for (var i = _added.Count - 1; i >= 0; i--)
            {
                var fragment = _added[i];
                // Besides the id the fragment was added with, this also matches its view's id or
                // any ancestor view's id; FragmentManager.FindFragmentById matches only the
                // fragment's own id from XML or its container.
                if (fragment.Id == id || fragment.View?.Id == id)
                {
                    return fragment;
                }
                for (var parent = fragment.View?.Parent as View; parent != null; parent = parent.Parent as View)
                {
                    if (parent.Id == id)
                    {
                        return fragment;
                    }
                }
            }
            return null;
        }

        public override FragmentTransaction BeginTransaction() => new Transaction(this);

        public override bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (_backStack.Count == 0)
            {
                return false;
            }
            var ops = _backStack[^1];
            _backStack.RemoveAt(_backStack.Count - 1);
            foreach (var op in Enumerable.Reverse(ops))
            {
                if (op.Kind == OpKind.Add)
                {
                    RemoveFragment(op.Fragment);
                }
                else
                {
                    AddFragment(op.Fragment, op.ContainerId, op.Tag);
                }
            }
            return true;
        }

        public override bool ExecutePendingTransactions()
        {
            var any = false;
            while (_pending.Count > 0)
            {
                _pending.Dequeue()();
                any = true;
            }
            return any;
        }

        private void Run(List<Op> ops, bool addToBackStack)
        {
            var executed = new List<Op>();
            foreach (var op in ops)
            {
                if (op.Kind == OpKind.Add)
                {
                    AddFragment(op.Fragment, op.ContainerId, op.Tag);
                    executed.Add(op);
                }
                else if (_added.Contains(op.Fragment))
                {
                    executed.Add(op with { ContainerId = op.Fragment.Id, Tag = op.Fragment.Tag });
                    RemoveFragment(op.Fragment);
                }
            }
            if (addToBackStack)
            {
                _backStack.Add(executed);
            }
        }

        private void AddFragment(Fragment fragment, int containerId, string tag)
        {
            // Adding a fragment that is already added puts it in the list twice here;
            // FragmentManager throws IllegalStateException for it.
            fragment.ParentFragmentManager = this;
            fragment.Activity = _activity;
            fragment.Id = containerId;
            fragment.Tag = tag;
            _added.Add(fragment);
            fragment.OnAttach(_activity);
            fragment.OnCreate(null);
            var container = containerId == 0 ? null : _activity.FindViewById(containerId) as ViewGroup;
            if (containerId != 0 && container == null)
            {
                throw new InvalidOperationException($"No view found for id 0x{containerId:x} for fragment {fragment.GetType().Name}");
            }
            // A dialog fragment has its dialog before its view is created, as on Android.
            var dialogFragment = fragment as DialogFragment;
            // The dialog is made even when the fragment has a container; DialogFragment shows a
            // dialog only when added with container id 0, and otherwise puts its view in the
            // container alone.
            dialogFragment?.CreateDialog();
            var view = fragment.OnCreateView(_activity.LayoutInflater, container, null);
            fragment.View = view;
            if (view != null)
            {
                container?.AddView(view);
                dialogFragment?.Dialog.SetContentView(view);
                fragment.OnViewCreated(view, null);
            }
            if (_activity.State is LifecycleState.Started or LifecycleState.Resumed or LifecycleState.Paused)
            {
                fragment.OnStart();
                dialogFragment?.ShowDialog();
            }
            if (_activity.State == LifecycleState.Resumed)
            {
                fragment.OnResume();
                fragment.IsResumed = true;
            }
        }

        private void RemoveFragment(Fragment fragment)
        {
            if (fragment.IsResumed)
            {
                fragment.OnPause();
                fragment.IsResumed = false;
            }
            // OnStop runs even for a fragment that was never started; FragmentManager only
            // reverses the lifecycle steps a fragment actually reached.
            fragment.OnStop();
            (fragment as DialogFragment)?.DismissDialog();
            if (fragment.View != null)
            {
                fragment.OnDestroyView();
                (fragment.View.Parent as ViewGroup)?.RemoveView(fragment.View);
                fragment.View = null;
            }
            fragment.OnDestroy();
            fragment.OnDetach();
            _added.Remove(fragment);
            fragment.ParentFragmentManager = null;
        }

        internal void DispatchStart() => _added.ToList().ForEach(f =>
        {
            f.OnStart();
            (f as DialogFragment)?.ShowDialog();
        });

        internal void DispatchResume() => _added.ToList().ForEach(f =>
        {
            f.OnResume();
            f.IsResumed = true;
        });

        internal void DispatchPause() => _added.Where(f => f.IsResumed).ToList().ForEach(f =>
        {
            f.OnPause();
            f.IsResumed = false;
        });

        internal void DispatchStop() => _added.ToList().ForEach(f => f.OnStop());

        internal void DispatchDestroy()
        {
            foreach (var fragment in Enumerable.Reverse(_added.ToList()))
            {
                RemoveFragment(fragment);
            }
            _backStack.Clear();
        }

        private sealed class Transaction : FragmentTransaction
        {
            private readonly FragmentManagerImpl _manager;
            private readonly List<Op> _ops = new List<Op>();
            private bool _addToBackStack;
            private bool _committed;

            public Transaction(FragmentManagerImpl manager)
            {
                _manager = manager;
            }

            public override FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
            {
                _ops.Add(new Op(OpKind.Add, fragment, containerViewId, tag));
                return this;
            }

            public override FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

            public override FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
            {
                // The fragments to replace are picked when Replace is called, so one added to the
                // container later, before this commits, stays; FragmentManager picks them when the
                // transaction runs.
                foreach (var old in _manager._added.Where(f => f.Id == containerViewId && containerViewId != 0))
                {
                    _ops.Add(new Op(OpKind.Remove, old, 0, null));
                }
                return Add(containerViewId, fragment, tag);
            }

            public override FragmentTransaction Remove(Fragment fragment)
            {
                _ops.Add(new Op(OpKind.Remove, fragment, 0, null));
                return this;
            }

            public override FragmentTransaction AddToBackStack(string name)
            {
                _addToBackStack = true;
                return this;
            }

            /// <summary>
            /// Animations are ignored; fragments appear and go at once.
            /// </summary>
            public override FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

            /// <summary>Runs on the next turn of the main-thread queue (or at ExecutePendingTransactions).</summary>
            public override int Commit()
            {
                // Commit never throws after the activity has saved its state, as
                // FragmentTransaction.Commit does, so it and CommitAllowingStateLoss behave the
                // same.
                Seal();
                var action = new Action(() => _manager.Run(_ops, _addToBackStack));
                _manager._pending.Enqueue(action);
                Looper.MainLooper.Post(() => _manager.ExecutePendingTransactions());
                // Returns the back-stack count at commit time whether or not AddToBackStack was
                // called; FragmentTransaction.Commit returns a negative number when it was not.
                return _manager._backStack.Count;
            }

            public override int CommitAllowingStateLoss() => Commit();

            private void Seal()
            {
                if (_committed)
                {
                    throw new InvalidOperationException("commit already called");
                }
                _committed = true;
            }
        }
    }

    public class FragmentActivity : ComponentActivity
    {
        private FragmentManagerImpl _fragmentManager;

        public FragmentActivity()
        {
        }

        public virtual FragmentManager SupportFragmentManager => Manager;

        private FragmentManagerImpl Manager => _fragmentManager ??= new FragmentManagerImpl(this);

        protected override void OnStart()
        {
            base.OnStart();
            Manager.DispatchStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            Manager.DispatchResume();
        }

        protected override void OnPause()
        {
            Manager.DispatchPause();
            base.OnPause();
        }

        protected override void OnStop()
        {
            Manager.DispatchStop();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            Manager.DispatchDestroy();
            base.OnDestroy();
        }

        /// <summary>Back pops the fragment back stack first.</summary>
        public override void OnBackPressed()
        {
            if (!Manager.PopBackStackImmediate())
            {
                base.OnBackPressed();
            }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    using AndroidX.Fragment.App;

    public class AppCompatActivity : FragmentActivity
    {
        public AppCompatActivity()
        {
        }
    }

    public class AppCompatDialogFragment : DialogFragment
    {
        public AppCompatDialogFragment()
        {
        }
    }
}

namespace AndroidX.AppCompat.View.Menu
{
    /// <summary>Imported by the app; nothing in it is used.</summary>
    public class MenuBuilder : Java.Lang.Object
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    using Android.Content;
    using Android.Content.Res;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using AndroidX.CursorAdapter.Widget;

    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context) { }
        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatEditText(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatSpinner : Spinner
    {
        public AppCompatSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayoutCompat : ViewGroup
    {
        public LinearLayoutCompat(Context context) : base(context) { }
        public LinearLayoutCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayoutCompat(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected LinearLayoutCompat(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>
    /// A search field: its text view (id search_src_text from the app's R.txt) carries the query; typing
    /// tells the query-text listener, the editor action submits.
    /// </summary>
    public class SearchView : LinearLayoutCompat
    {
        private AutoCompleteTextView _searchText;
        private IOnQueryTextListener _queryTextListener;

        public SearchView(Context context) : base(context) => Init(context);
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) => Init(context);
        public SearchView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Init(context);
        protected SearchView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private void Init(Context context)
        {
            _searchText = new AutoCompleteTextView(context);
            var id = ResourceTable.GetId("id", "search_src_text");
            _searchText.Id = id == 0 ? -1 : id;
            _searchText.TextChanged += (s, e) => _queryTextListener?.OnQueryTextChange(e.Text);
            _searchText.EditorAction += (s, e) => e.Handled = Submit();
            AddView(_searchText);
        }

        public string Query => _searchText?.Text;

        public string QueryHint
        {
            get => _searchText?.Hint;
            set => _searchText.Hint = value;
        }

        public virtual CursorAdapter SuggestionsAdapter { get; set; }

        public virtual void SetOnQueryTextListener(IOnQueryTextListener listener) => _queryTextListener = listener;

        /// <summary>The app shows no suggestions list, so no suggestion is ever clicked.</summary>
        public virtual void SetOnSuggestionListener(IOnSuggestionListener listener)
        {
        }

        public void SetQuery(string query, bool submit)
        {
            _searchText.Text = query;
            if (submit)
            {
                Submit();
            }
        }

        /// <summary>
        /// Submits even an empty or blank query; SearchView calls OnQueryTextSubmit only when the
        /// trimmed query is not empty.
        /// </summary>
        private bool Submit() => _queryTextListener?.OnQueryTextSubmit(Query) ?? false;

        public interface IOnQueryTextListener
        {
            bool OnQueryTextChange(string newText);
            bool OnQueryTextSubmit(string query);
        }

        public interface IOnSuggestionListener
        {
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    using Android.Content;
    using Android.Util;
    using Android.Views;

    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    using Android.Content;
    using Android.Views;

    /// <summary>Imported by the app; nothing in it is used.</summary>
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context) { }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    using Android.Content;
    using Android.Views;

    /// <summary>Imported by the app; nothing in it is used.</summary>
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }
    }
}

namespace AndroidX.Core.Widget
{
    using Android.Content;
    using Android.Widget;

    /// <summary>Imported by the app; nothing in it is used.</summary>
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }
    }
}

namespace AndroidX.Core.Content
{
    using Android.Content;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.Graphics.Drawables;

    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id, null);

        /// <summary>A colour resource becomes a ColorDrawable; any other drawable is kept by id.</summary>
        public static Drawable GetDrawable(Context context, int id) =>
            ResourceTable.GetName(id) switch
            {
                null => throw new Resources.NotFoundException(id),
                { Type: "color" } => new ColorDrawable(new Color(GetColor(context, id))),
                _ => new ResourceDrawable(id),
            };

        /// <summary>A colour resource (the app has no res/color selectors).</summary>
        public static ColorStateList GetColorStateList(Context context, int id) => ColorStateList.ValueOf(new Color(GetColor(context, id)));

        /// <summary>The host has no permission system: every permission is granted.</summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}

namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    public static class ActivityCompat
    {
        /// <summary>Every permission is granted; the result reaches the activity on the main-thread queue.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Looper.MainLooper.Post(() => activity.OnRequestPermissionsResult(
                requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()));
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.ContentText = text;
                return this;
            }

            /// <summary>
            /// Ignored here; NotificationCompat.Builder sets the auto-cancel flag so a tap removes
            /// the notification.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel)
            {
                return this;
            }

            /// <summary>
            /// Every Build returns the same Notification object, so setters called after one Build
            /// change notifications already built; NotificationCompat.Builder makes a new one each
            /// time.
            /// </summary>
            public Notification Build() => _notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        private readonly NotificationManager _manager;

        private NotificationManagerCompat(NotificationManager manager)
        {
            _manager = manager;
        }

        public static NotificationManagerCompat From(Context context) =>
            new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public bool AreNotificationsEnabled() => _manager.AreNotificationsEnabled();

        public void Notify(int id, Notification notification) => _manager.Notify(id, notification);
    }
}

namespace AndroidX.Core.Graphics
{
    public class Insets : Java.Lang.Object
    {
        private Insets(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public static Insets None { get; } = new Insets(0, 0, 0, 0);

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }
}

namespace AndroidX.Core.View
{
    using Android.Content;
    using Android.Views;
    using AndroidX.Core.Graphics;
    using Java.Lang;
    using View = Android.Views.View;

    public class GestureDetectorCompat : Java.Lang.Object
    {
        private readonly GestureDetector _detector;

        public GestureDetectorCompat(Context context, GestureDetector.IOnGestureListener listener)
        {
            _detector = new GestureDetector(context, listener);
        }

        public bool OnTouchEvent(MotionEvent e) => _detector.OnTouchEvent(e);
    }

    public interface IOnApplyWindowInsetsListener
    {
        WindowInsetsCompat OnApplyWindowInsets(View v, WindowInsetsCompat insets);
    }

    /// <summary>The window's insets: the host window has no system bars, so all are 0.</summary>
    public class WindowInsetsCompat : Java.Lang.Object
    {
        public Insets GetInsets(int typeMask) => Insets.None;
        public int SystemWindowInsetLeft => 0;
        public int SystemWindowInsetTop => 0;
        public int SystemWindowInsetRight => 0;
        public int SystemWindowInsetBottom => 0;
    }

    public class OneShotPreDrawListener : Java.Lang.Object
    {
        private OneShotPreDrawListener()
        {
        }

        /// <summary>Runs the action once, before the next "draw": the next turn of the main-thread queue.</summary>
        public static OneShotPreDrawListener Add(View view, IRunnable runnable)
        {
            view.Post(runnable.Run);
            return new OneShotPreDrawListener();
        }
    }

    public class ViewCompat : Java.Lang.Object
    {
        /// <summary>The listener gets the window's insets once the view is attached (on the main-thread queue).</summary>
        public static void SetOnApplyWindowInsetsListener(View v, IOnApplyWindowInsetsListener listener)
        {
            if (listener == null)
            {
                return;
            }
            void Dispatch() => v.Post(() => listener.OnApplyWindowInsets(v, new WindowInsetsCompat()));
            if (v.IsAttachedToWindow)
            {
                Dispatch();
                return;
            }
            EventHandler<View.ViewAttachedToWindowEventArgs> onAttached = null;
            onAttached = (s, e) =>
            {
                v.ViewAttachedToWindow -= onAttached;
                Dispatch();
            };
            v.ViewAttachedToWindow += onAttached;
        }
    }
}

namespace AndroidX.CursorAdapter.Widget
{
    using Android.Content;
    using Android.Database;

    public abstract class CursorAdapter : Java.Lang.Object
    {
        public const int FlagRegisterContentObserver = 2;

        /// <summary>
        /// Context and flags are ignored, so FlagRegisterContentObserver registers nothing;
        /// CursorAdapter with that flag observes the cursor and calls OnContentChanged when it
        /// changes.
        /// </summary>
        protected CursorAdapter(Context context, ICursor c, int flags)
        {
            Cursor = c;
        }

        public ICursor Cursor { get; private set; }

        public virtual void ChangeCursor(ICursor cursor)
        {
            var old = Cursor;
            Cursor = cursor;
            // Nothing is told of the new cursor; CursorAdapter.ChangeCursor notifies its data-set
            // observers as well as closing the old cursor.
            if (old != null && old != cursor)
            {
                old.Close();
            }
        }

        /// <summary>The cursor, moved to the row.</summary>
        public virtual Java.Lang.Object GetItem(int position) =>
            Cursor != null && Cursor.MoveToPosition(position) ? Cursor as Java.Lang.Object : null;
    }

    public abstract class ResourceCursorAdapter : CursorAdapter
    {
        protected ResourceCursorAdapter(Context context, int layout, ICursor c, int flags)
            : base(context, c, flags)
        {
        }
    }

    public class SimpleCursorAdapter : ResourceCursorAdapter
    {
        /// <summary>
        /// The layout and the from and to column mapping are dropped; SimpleCursorAdapter binds
        /// each listed column to the view with the matching id.
        /// </summary>
        public SimpleCursorAdapter(Context context, int layout, ICursor c, string[] from, int[] to, int flags)
            : base(context, layout, c, flags)
        {
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    using Android.Content;
    using Android.Util;
    using Android.Views;

    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Nothing here raises Refresh or shows a spinner; SwipeRefreshLayout raises Refresh when
        /// the user pulls down.
        /// </summary>
        public virtual bool Refreshing { get; set; }

        public event EventHandler Refresh;
    }
}

namespace Google.Android.Material.AppBar
{
    using global::Android.Content;
    using global::Android.Util;
    using global::Android.Widget;

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Expanded { get; private set; } = true;

        public virtual void SetExpanded(bool expanded) => Expanded = expanded;
    }
}

namespace Google.Android.Material.Snackbar
{
    using global::Android.Views;

    /// <summary>Prints the message when shown.</summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthLong = 0;

        private Snackbar(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>
        /// The view and duration are ignored; Snackbar.Make throws IllegalArgumentException when
        /// the view has no suitable parent to show in.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);

        public void Show()
        {
            Console.WriteLine($"[Android] snackbar: {Text}");
        }
    }
}

namespace Google.Android.Material.Button
{
    using global::Android.Content;

    /// <summary>Imported by the app; nothing in it is used.</summary>
    public class MaterialButton : global::Android.Widget.Button
    {
        public MaterialButton(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.Tabs
{
    using global::Android.Content;

    /// <summary>Imported by the app; nothing in it is used.</summary>
    public class TabLayout : global::Android.Widget.FrameLayout
    {
        public TabLayout(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.TextField
{
    using global::Android.Content;

    /// <summary>Imported by the app; nothing in it is used.</summary>
    public class TextInputLayout : global::Android.Widget.LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
    }
}

namespace Xamarin.Android.Net
{
    using System.Net.Http;

    /// <summary>The platform HTTP handler: here the plain .NET one (AutomaticDecompression, SendAsync).</summary>
    public class AndroidMessageHandler : HttpClientHandler
    {
    }
}
