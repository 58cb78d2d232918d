// Stand-in for Mono.Android's Android.Views and Android.Views.InputMethods: a tree of views that keep
// what is set on them, with stored listeners and events that can be raised (PerformClick,
// DispatchTouchEvent, RequestFocus …). No drawing and no measuring: sizes stay 0.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Views
{
    using Android.Animation;
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using Android.Widget;
    using Java.Lang;

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum DisplayState
    {
        Off = 1,
        On = 2,
    }

    public enum FeedbackConstants
    {
        LongPress = 0,
    }

    [Flags]
    public enum FeedbackFlags
    {
        IgnoreGlobalSetting = 2,
    }

    [Flags]
    public enum GravityFlags
    {
        Top = 48,
        Bottom = 80,
    }

    public enum Keycode
    {
        Back = 4,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEventActions Action { get; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Cancel = 3,
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysHidden = 3,
        AdjustResize = 16,
    }

    [Flags]
    public enum SystemUiFlags
    {
        LightStatusBar = 8192,
    }

    [Flags]
    public enum WindowInsetsControllerAppearance
    {
        LightStatusBars = 8,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 2,
        Fullscreen = 1024,
        DrawsSystemBarBackgrounds = int.MinValue,
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float GetX() => X;
        public float GetY() => Y;

        /// <summary>No view has an offset, so the coordinates stay as they are.</summary>
        public void Transform(Matrix matrix)
        {
        }
    }

    public class GestureDetector : Java.Lang.Object
    {
        public GestureDetector(Context context, IOnGestureListener listener)
        {
        }

        /// <summary>No touch reaches the host's views (nothing makes a MotionEvent): there is no gesture to detect.</summary>
        public virtual bool OnTouchEvent(MotionEvent ev) => false;

        public interface IOnGestureListener
        {
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public SimpleOnGestureListener()
            {
            }

            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e)
            {
            }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
        }
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public interface IWindowInsetsController
    {
        int SystemBarsAppearance { get; }
        void SetSystemBarsAppearance(int appearance, int mask);
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
        WindowMetrics CurrentWindowMetrics { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public static readonly WindowManager Instance = new WindowManager();

        public Display DefaultDisplay { get; } = new Display();

        public WindowMetrics CurrentWindowMetrics => new WindowMetrics();
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Always On here, whereas a real display reports its actual state, including Off.
        /// </summary>
        public DisplayState State => DisplayState.On;

        public void GetRealMetrics(DisplayMetrics outMetrics)
        {
            var metrics = Resources.Shared.DisplayMetrics;
            outMetrics.WidthPixels = metrics.WidthPixels;
            outMetrics.HeightPixels = metrics.HeightPixels;
            outMetrics.Density = metrics.Density;
            outMetrics.ScaledDensity = metrics.ScaledDensity;
        }
    }

    public class WindowMetrics : Java.Lang.Object
    {
        public Rect Bounds => new Rect(0, 0, Resources.Shared.DisplayMetrics.WidthPixels, Resources.Shared.DisplayMetrics.HeightPixels);
    }

    public class WindowId : Java.Lang.Object
    {
    }

    public class WindowInsets : Java.Lang.Object
    {
        public static class Type
        {
            public static int SystemGestures() => 16;
        }
    }

    /// <summary>An activity's or dialog's window: a decor view that holds the content, and the window state.</summary>
    public abstract class Window : Java.Lang.Object
    {
        public abstract View DecorView { get; }
        public abstract IWindowInsetsController InsetsController { get; }
        public abstract void SetBackgroundDrawableResource(int resId);
        public abstract void ClearFlags(WindowManagerFlags flags);
        public abstract void AddFlags(WindowManagerFlags flags);
        public abstract void SetStatusBarColor(Android.Graphics.Color color);
    }

    internal sealed class PhoneWindow : Window, IWindowInsetsController
    {
        private readonly FrameLayout _decor;
        private int _appearance;

        public PhoneWindow(Context context)
        {
            _decor = new FrameLayout(context);
            _decor.Window = this;
        }

        public IBinder Token { get; } = new Binder();
        public WindowId Id { get; } = new WindowId();
        public override View DecorView => _decor;
        public override IWindowInsetsController InsetsController => this;
        // Nothing is drawn: the window's background, flags and status bar colour change nothing.
        public override void SetBackgroundDrawableResource(int resId)
        {
        }
        public override void ClearFlags(WindowManagerFlags flags)
        {
        }
        public override void AddFlags(WindowManagerFlags flags)
        {
        }
        public override void SetStatusBarColor(Android.Graphics.Color color)
        {
        }
        public int SystemBarsAppearance => _appearance;
        public void SetSystemBarsAppearance(int appearance, int mask) => _appearance = (_appearance & ~mask) | (appearance & mask);
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;
        private readonly ValueAnimator _animator = new ValueAnimator();
        private float? _alpha;
        private bool _scheduled;

        internal ViewPropertyAnimator(View view)
        {
            _view = view;
        }

        public ViewPropertyAnimator Alpha(float value)
        {
            _alpha = value;
            return Schedule();
        }

        public ViewPropertyAnimator SetDuration(long duration)
        {
            _animator.SetDuration(duration);
            return this;
        }

        public ViewPropertyAnimator SetListener(Animator.IAnimatorListener listener)
        {
            _animator.RemoveAllListeners();
            if (listener != null)
            {
                _animator.AddListener(listener);
            }
            return this;
        }

        /// <summary>Started on the next turn of the main-thread queue, as Android starts it on the next frame.</summary>
        private ViewPropertyAnimator Schedule()
        {
            if (!_scheduled)
            {
                _scheduled = true;
                Looper.MainLooper.Post(Start);
            }
            return this;
        }

        /// <summary>
        /// Does nothing unless a property call such as Alpha has scheduled a start. Android's Start
        /// begins the pending animation at once rather than on the next frame.
        /// </summary>
        public void Start()
        {
            if (!_scheduled)
            {
                return;
            }
            _scheduled = false;
            var alpha = _alpha;
            _animator.AnimationEnd += ApplyValues;
            _animator.Start();

            void ApplyValues(object sender, EventArgs e)
            {
                _animator.AnimationEnd -= ApplyValues;
                if (alpha.HasValue)
                {
                    _view.Alpha = alpha.Value;
                }
            }
        }
    }

    public class View : Java.Lang.Object
    {
        private readonly Context _context;
        private ViewStates _visibility = ViewStates.Visible;
        private bool _focused;
        private IOnClickListener _onClickListener;
        private IOnTouchListener _onTouchListener;
        private ViewPropertyAnimator _animator;
        private int _scrollX;
        private int _scrollY;

        public View(Context context)
        {
            _context = context;
        }

        public View(Context context, IAttributeSet attrs)
            : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr)
            : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : this(context)
        {
        }

        protected View(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Context Context => _context;

        public virtual ViewStates Visibility
        {
            get => _visibility;
            set => _visibility = value;
        }

        public virtual float Alpha { get; set; } = 1f;
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Clickable { get; set; }
        public virtual bool Focusable { get; set; }
        public virtual bool FocusableInTouchMode { get; set; }
        public virtual bool HapticFeedbackEnabled { get; set; } = true;
        public virtual bool Selected { get; set; }
        public virtual bool IsFocused => _focused;
        public virtual bool HasFocus => _focused;
        public virtual bool IsAttachedToWindow { get; private set; }
        public virtual int Id { get; set; } = -1;
        public virtual Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public virtual View RootView => Parent is View parent ? parent.RootView : this;
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual Drawable Background { get; set; }
        public int Width => 0;
        public int Height => 0;
        public int MeasuredWidth => 0;
        public virtual int PaddingLeft { get; private set; }
        public virtual int PaddingTop { get; private set; }
        public virtual int PaddingRight { get; private set; }
        public virtual int PaddingBottom { get; private set; }
        public virtual Matrix Matrix { get; } = new Matrix();
        public virtual SystemUiFlags SystemUiFlags { get; set; }

        /// <summary>The window the view is attached to; set on the decor view.</summary>
        internal Window Window { get; set; }

        private PhoneWindow AttachedWindow => IsAttachedToWindow ? (RootView.Window as PhoneWindow) : null;
        public virtual IBinder WindowToken => AttachedWindow?.Token;
        public virtual WindowId WindowId => AttachedWindow?.Id;

        /// <summary>Animated by name (Property.Of(…, "ScrollX")).</summary>
        public int ScrollX
        {
            get => _scrollX;
            set => ScrollTo(value, _scrollY);
        }

        public int ScrollY
        {
            get => _scrollY;
            set => ScrollTo(_scrollX, value);
        }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;
        public event EventHandler<ViewAttachedToWindowEventArgs> ViewAttachedToWindow;
        public event EventHandler<ViewDetachedFromWindowEventArgs> ViewDetachedFromWindow;

        public static View Inflate(Context context, int resource, ViewGroup root) =>
            LayoutInflater.From(context).Inflate(resource, root);

        public View FindViewById(int id) => id == -1 ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id)
            where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        internal virtual View FindFocusTraversal() => _focused ? this : null;

        public View FindFocus() => FindFocusTraversal();

        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public virtual void SetBackgroundResource(int resid) =>
            Background = ResourceTable.GetName(resid) is { Type: "color" } ? new ColorDrawable(new Color(ResourceTable.ParseColor(ResourceTable.GetValue(resid)))) : new ResourceDrawable(resid);

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// The Click handlers and this listener are kept apart, and PerformClick calls both. In
        /// Mono.Android the Click event is carried by the single click listener, so setting either
        /// one replaces the other.
        /// </summary>
        public virtual void SetOnClickListener(IOnClickListener l) => _onClickListener = l;

        public virtual void SetOnTouchListener(IOnTouchListener l) => _onTouchListener = l;

        public virtual void RequestLayout()
        {
        }

        public virtual void Invalidate()
        {
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public bool RequestFocus()
        {
            if (!(Focusable || FocusableInTouchMode) || Visibility != ViewStates.Visible || !Enabled)
            {
                return false;
            }
            if (!_focused)
            {
                var previous = RootView.FindFocus();
                previous?.SetFocused(false);
                SetFocused(true);
            }
            return true;
        }

        public bool RequestFocusFromTouch() => RequestFocus();

        public virtual void ClearFocus()
        {
            if (_focused)
            {
                SetFocused(false);
            }
        }

        private void SetFocused(bool focused)
        {
            _focused = focused;
            OnFocusChanged(focused);
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
        }

        protected virtual void OnFocusChanged(bool gainFocus)
        {
        }

        /// <summary>Calls the click listener and the Click handlers; true if there were any.</summary>
        public virtual bool PerformClick()
        {
            var handled = _onClickListener != null || Click != null;
            _onClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        public virtual bool PerformHapticFeedback(FeedbackConstants feedbackConstant, FeedbackFlags flags) => HapticFeedbackEnabled;

        /// <summary>A touch as the window delivers it: touch listener and Touch handlers first, then OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && _onTouchListener != null && _onTouchListener.OnTouch(this, e))
            {
                return true;
            }
            // Touch handlers are kept apart from the touch listener here. In Mono.Android the
            // Touch event is carried by the single touch listener, so setting either one replaces
            // the other.
            if (Enabled && Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        /// <summary>No touch reaches the host's views (nothing makes a MotionEvent), so none is taken.</summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// Queues the action on the main thread at once, even when the view is not attached.
        /// Android holds such actions until the view is attached to a window.
        /// </summary>
        public bool Post(Action action)
        {
            Looper.MainLooper.Post(action);
            return true;
        }

        public virtual bool Post(IRunnable action) => Post(action.Run);

        public bool GetGlobalVisibleRect(Rect r)
        {
            r.Set(0, 0, Width, Height);
            return IsShown && Width > 0 && Height > 0;
        }

        public virtual void GetDrawingRect(Rect outRect) => outRect.Set(_scrollX, _scrollY, _scrollX + Width, _scrollY + Height);

        /// <summary>Visible itself and all its ancestors, and attached.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && IsAttachedToWindow && (Parent is not View parent || parent.IsShown);

        public virtual void ScrollTo(int x, int y)
        {
            if (x == _scrollX && y == _scrollY)
            {
                return;
            }
            var oldX = _scrollX;
            var oldY = _scrollY;
            _scrollX = x;
            _scrollY = y;
            OnScrollChanged(x, y, oldX, oldY);
            // Only horizontal positions are passed, so a scroll along Y alone raises ScrollChange
            // with ScrollX equal to OldScrollX. Android reports both axes.
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(x, oldX));
        }

        public virtual void ScrollBy(int x, int y) => ScrollTo(_scrollX + x, _scrollY + y);

        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
        }

        public virtual ViewPropertyAnimator Animate() => _animator ??= new ViewPropertyAnimator(this);

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        internal virtual void DispatchAttachedToWindow()
        {
            if (IsAttachedToWindow)
            {
                return;
            }
            IsAttachedToWindow = true;
            OnAttachedToWindow();
            ViewAttachedToWindow?.Invoke(this, new ViewAttachedToWindowEventArgs());
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            if (!IsAttachedToWindow)
            {
                return;
            }
            if (_focused)
            {
                _focused = false;
            }
            OnDetachedFromWindow();
            IsAttachedToWindow = false;
            ViewDetachedFromWindow?.Invoke(this, new ViewDetachedFromWindowEventArgs());
        }

        public override string ToString() =>
            $"{GetType().Name}{(Id != -1 ? " #" + (ResourceTable.GetName(Id)?.Name ?? Id.ToString()) : string.Empty)}";

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
        }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(int scrollX, int oldScrollX)
            {
                ScrollX = scrollX;
                OldScrollX = oldScrollX;
            }

            public int ScrollX { get; }
            public int OldScrollX { get; }
        }

        public class ViewAttachedToWindowEventArgs : EventArgs
        {
        }

        public class ViewDetachedFromWindowEventArgs : EventArgs
        {
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context)
            : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public int ChildCount => _children.Count;

        public virtual View FocusedChild => _children.FirstOrDefault(c => c.HasFocus);

        public override bool HasFocus => base.HasFocus || _children.Any(c => c.HasFocus);

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;
        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public virtual View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters);

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                // Android throws IllegalStateException with this message. Here it is
                // InvalidOperationException, so code that catches Java.Lang.IllegalStateException
                // will not catch it.
                throw new InvalidOperationException($"The specified child {child} already has a parent. You must call removeView() on the child's parent first.");
            }
            child.LayoutParameters = @params ?? child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.Parent = this;
            _children.Insert(index < 0 || index > _children.Count ? _children.Count : index, child);
            OnViewAdded(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this));
            if (IsAttachedToWindow)
            {
                child.DispatchAttachedToWindow();
            }
        }

        public virtual void RemoveView(View view)
        {
            var index = _children.IndexOf(view);
            if (index >= 0)
            {
                RemoveViewAt(index);
            }
        }

        public virtual void RemoveViewAt(int index)
        {
            var child = _children[index];
            child.DispatchDetachedFromWindow();
            _children.RemoveAt(index);
            child.Parent = null;
            OnViewRemoved(child);
            ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs());
        }

        public virtual void RemoveAllViews()
        {
            while (_children.Count > 0)
            {
                RemoveViewAt(_children.Count - 1);
            }
        }

        public virtual void OnViewAdded(View child)
        {
        }

        public virtual void OnViewRemoved(View child)
        {
        }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            (Parent as IViewParent)?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>The layout parameters a child element asks for (layout_width/_height).</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) =>
            new MarginLayoutParams(LayoutSize(attrs, "layout_width"), LayoutSize(attrs, "layout_height"));

        protected internal static string LayoutAttribute(IAttributeSet attrs, string name) =>
            attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, name) is { } value && value.StartsWith("@", StringComparison.Ordinal)
                ? ResourceTable.GetValue(ResourceTable.ResolveReference(value))
                : attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, name);

        /// <summary>
        /// A missing layout_width or layout_height counts as wrap_content here, whereas Android
        /// throws during inflation when either is absent. Margin attributes are not read, so
        /// TopMargin and BottomMargin stay 0.
        /// </summary>
        protected internal static int LayoutSize(IAttributeSet attrs, string name) => LayoutAttribute(attrs, name) switch
        {
            "match_parent" or "fill_parent" => LayoutParams.MatchParent,
            null or "wrap_content" => LayoutParams.WrapContent,
            var value => (int)ResourceTable.ParseDimension(value),
        };

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (var child in _children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal override View FindFocusTraversal() =>
            base.FindFocusTraversal() ?? _children.Select(c => c.FindFocusTraversal()).FirstOrDefault(v => v != null);

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in _children.ToList())
            {
                child.DispatchAttachedToWindow();
            }
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in _children.ToList())
            {
                child.DispatchDetachedFromWindow();
            }
            base.DispatchDetachedFromWindow();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }
            public int TopMargin { get; set; }
            public int BottomMargin { get; set; }
        }

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View parent)
            {
                Parent = parent;
            }

            public View Parent { get; }
        }

        public class ChildViewRemovedEventArgs : EventArgs
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    using Android.Content;
    using Android.OS;

    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public enum ImeAction
    {
        Next = 5,
        Done = 6,
    }

    public enum ShowFlags
    {
        Implicit = 1,
    }

    /// <summary>The soft keyboard: remembers whether it is shown and for which view.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        private View _servedView;

        public static InputMethodManager FromContext(Context context) => Instance;

        public bool IsActive => _servedView != null;

        public bool IsAcceptingText => _servedView is Android.Widget.EditText;

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            if (view == null || !view.IsFocused)
            {
                return false;
            }
            _servedView = view;
            return true;
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            if (_servedView == null || _servedView.WindowToken != windowToken)
            {
                return false;
            }
            _servedView = null;
            return true;
        }
    }
}
