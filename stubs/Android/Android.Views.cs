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
        Unknown = 0,
        Off = 1,
        On = 2,
    }

    public enum FeedbackConstants
    {
        LongPress = 0,
        VirtualKey = 1,
        KeyboardTap = 3,
        ContextClick = 6,
    }

    [Flags]
    public enum FeedbackFlags
    {
        IgnoreViewSetting = 1,
        IgnoreGlobalSetting = 2,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        Start = 8388611,
        End = 8388613,
    }

    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Enter = 66,
        Del = 67,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        AdjustResize = 16,
        AdjustPan = 32,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        LightStatusBar = 8192,
    }

    [Flags]
    public enum WindowInsetsControllerAppearance
    {
        LightStatusBars = 8,
        LightNavigationBars = 16,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 2,
        NotFocusable = 8,
        KeepScreenOn = 128,
        Fullscreen = 1024,
        DrawsSystemBarBackgrounds = int.MinValue,
    }

    public class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            RawX = X = x;
            RawY = Y = y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;
        public float X { get; private set; }
        public float Y { get; private set; }
        public float RawX { get; }
        public float RawY { get; }
        public float GetX() => X;
        public float GetY() => Y;

        /// <summary>No view has an offset, so the coordinates stay as they are.</summary>
        public void Transform(Matrix matrix)
        {
        }

        public void Recycle()
        {
        }
    }

    public class GestureDetector : Java.Lang.Object
    {
        private readonly IOnGestureListener _listener;
        private MotionEvent _down;
        private MotionEvent _last;
        private bool _scrolled;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            _listener = listener;
        }

        /// <summary>Down → OnDown; moves → OnScroll; up → OnFling after a scroll, else OnSingleTapUp.</summary>
        public virtual bool OnTouchEvent(MotionEvent ev)
        {
            switch (ev.Action)
            {
                case MotionEventActions.Down:
                    _down = _last = ev;
                    _scrolled = false;
                    return _listener.OnDown(ev);
                case MotionEventActions.Move when _down != null:
                    var handled = _listener.OnScroll(_down, ev, _last.GetX() - ev.GetX(), _last.GetY() - ev.GetY());
                    _scrolled = true;
                    _last = ev;
                    return handled;
                case MotionEventActions.Up when _down != null:
                    var down = _down;
                    _down = null;
                    return _scrolled ? _listener.OnFling(down, ev, 0, 0) : _listener.OnSingleTapUp(ev);
                default:
                    _down = null;
                    return false;
            }
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public SimpleOnGestureListener()
            {
            }

            protected SimpleOnGestureListener(nint javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e)
            {
            }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e)
            {
            }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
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
            public static int StatusBars() => 1;
            public static int NavigationBars() => 2;
            public static int SystemBars() => 7;
            public static int SystemGestures() => 16;
        }
    }

    /// <summary>An activity's or dialog's window: a decor view that holds the content, and the window state.</summary>
    public abstract class Window : Java.Lang.Object
    {
        public abstract View DecorView { get; }
        public abstract IWindowInsetsController InsetsController { get; }
        public abstract WindowManagerFlags Flags { get; }
        public abstract int BackgroundDrawableResource { get; }
        public abstract void SetBackgroundDrawableResource(int resId);
        public abstract void ClearFlags(WindowManagerFlags flags);
        public abstract void AddFlags(WindowManagerFlags flags);
        public abstract void SetSoftInputMode(SoftInput mode);
        public abstract int StatusBarColor { get; }
        public abstract void SetStatusBarColor(Android.Graphics.Color color);
    }

    internal sealed class PhoneWindow : Window, IWindowInsetsController
    {
        private readonly FrameLayout _decor;
        private WindowManagerFlags _flags = WindowManagerFlags.DimBehind;
        private int _background;
        private int _appearance;
        private int _statusBarColor;

        public PhoneWindow(Context context)
        {
            _decor = new FrameLayout(context);
            _decor.Window = this;
        }

        public IBinder Token { get; } = new Binder();
        public WindowId Id { get; } = new WindowId();
        public override View DecorView => _decor;
        public override IWindowInsetsController InsetsController => this;
        public override WindowManagerFlags Flags => _flags;
        public override int BackgroundDrawableResource => _background;
        public SoftInput SoftInputMode { get; private set; }
        public override void SetBackgroundDrawableResource(int resId) => _background = resId;
        public override void ClearFlags(WindowManagerFlags flags) => _flags &= ~flags;
        public override void AddFlags(WindowManagerFlags flags) => _flags |= flags;
        public override void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        public override int StatusBarColor => _statusBarColor;
        public override void SetStatusBarColor(Android.Graphics.Color color) => _statusBarColor = color;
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

        public ViewPropertyAnimator SetStartDelay(long delay)
        {
            _animator.StartDelay = delay;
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
        private IOnLongClickListener _onLongClickListener;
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
        public virtual bool LongClickable { get; set; }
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
        public int MeasuredHeight => 0;
        public int Left => 0;
        public int Top => 0;
        public virtual int PaddingLeft { get; private set; }
        public virtual int PaddingTop { get; private set; }
        public virtual int PaddingRight { get; private set; }
        public virtual int PaddingBottom { get; private set; }
        public virtual float TranslationX { get; set; }
        public virtual float TranslationY { get; set; }
        public virtual float Elevation { get; set; }
        public virtual Matrix Matrix { get; } = new Matrix();
        public virtual SystemUiFlags SystemUiFlags { get; set; }
        public virtual string ContentDescription { get; set; }

        /// <summary>The window the view is attached to; set on the decor view.</summary>
        internal Window Window { get; set; }

        private PhoneWindow AttachedWindow => IsAttachedToWindow ? (RootView.Window as PhoneWindow) : null;
        public virtual IBinder WindowToken => AttachedWindow?.Token;
        public virtual WindowId WindowId => AttachedWindow?.Id;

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

        public View FindViewWithTag(Java.Lang.Object tag) => FindViewWithTagTraversal(tag);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => Equals(Tag, tag) || Tag?.ToString() == tag?.ToString() ? this : null;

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

        public virtual void SetOnClickListener(IOnClickListener l)
        {
            Clickable = true;
            _onClickListener = l;
        }

        public virtual void SetOnLongClickListener(IOnLongClickListener l)
        {
            LongClickable = true;
            _onLongClickListener = l;
        }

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

        /// <summary>Raises LayoutChange, as after a layout pass (nothing is laid out; all bounds stay 0).</summary>
        public void Layout(int l, int t, int r, int b) => LayoutChange?.Invoke(this, new LayoutChangeEventArgs(this));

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

        public virtual bool PerformLongClick()
        {
            var handled = _onLongClickListener?.OnLongClick(this) ?? false;
            if (LongClick != null)
            {
                var args = new LongClickEventArgs(true);
                LongClick(this, args);
                handled |= args.Handled;
            }
            return handled;
        }

        public virtual bool PerformHapticFeedback(FeedbackConstants feedbackConstant, FeedbackFlags flags) => HapticFeedbackEnabled;

        public virtual bool PerformHapticFeedback(FeedbackConstants feedbackConstant) => HapticFeedbackEnabled;

        /// <summary>A touch as the window delivers it: touch listener and Touch handlers first, then OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && _onTouchListener != null && _onTouchListener.OnTouch(this, e))
            {
                return true;
            }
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

        /// <summary>A clickable view takes the touch and clicks on the up.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!(Clickable || LongClickable))
            {
                return false;
            }
            if (Enabled && e.Action == MotionEventActions.Up)
            {
                PerformClick();
            }
            return true;
        }

        public bool Post(Action action)
        {
            Looper.MainLooper.Post(action);
            return true;
        }

        public virtual bool Post(IRunnable action) => Post(action.Run);

        public bool PostDelayed(Action action, long delayMillis) => new Handler().PostDelayed(action, delayMillis);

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
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(this, x, y, oldX, oldY));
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
            ViewAttachedToWindow?.Invoke(this, new ViewAttachedToWindowEventArgs(this));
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
            ViewDetachedFromWindow?.Invoke(this, new ViewDetachedFromWindowEventArgs(this));
        }

        public override string ToString() =>
            $"{GetType().Name}{(Id != -1 ? " #" + (ResourceTable.GetName(Id)?.Name ?? Id.ToString()) : string.Empty)}";

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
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
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(View v)
            {
                V = v;
            }

            public View V { get; }
            public int Left => 0;
            public int Top => 0;
            public int Right => 0;
            public int Bottom => 0;
            public int OldLeft => 0;
            public int OldTop => 0;
            public int OldRight => 0;
            public int OldBottom => 0;
        }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
            {
                V = v;
                ScrollX = scrollX;
                ScrollY = scrollY;
                OldScrollX = oldScrollX;
                OldScrollY = oldScrollY;
            }

            public View V { get; }
            public int ScrollX { get; }
            public int ScrollY { get; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
        }

        public class ViewAttachedToWindowEventArgs : EventArgs
        {
            public ViewAttachedToWindowEventArgs(View attachedView)
            {
                AttachedView = attachedView;
            }

            public View AttachedView { get; }
        }

        public class ViewDetachedFromWindowEventArgs : EventArgs
        {
            public ViewDetachedFromWindowEventArgs(View detachedView)
            {
                DetachedView = detachedView;
            }

            public View DetachedView { get; }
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

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ViewGroup(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        IViewParent IViewParent.Parent => Parent;

        public int ChildCount => _children.Count;

        public bool DisallowInterceptTouchEvent { get; private set; }

        public virtual View FocusedChild => _children.FirstOrDefault(c => c.HasFocus);

        public override bool HasFocus => base.HasFocus || _children.Any(c => c.HasFocus);

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;
        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public virtual View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters);

        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException($"The specified child {child} already has a parent. You must call removeView() on the child's parent first.");
            }
            child.LayoutParameters = @params ?? child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.Parent = this;
            _children.Insert(index < 0 || index > _children.Count ? _children.Count : index, child);
            OnViewAdded(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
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
            ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, child));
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
            DisallowInterceptTouchEvent = disallowIntercept;
            (Parent as IViewParent)?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>The layout parameters a child element asks for (layout_width/_height, margins).</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            var lp = new MarginLayoutParams(LayoutSize(attrs, "layout_width"), LayoutSize(attrs, "layout_height"));
            ReadMargins(lp, attrs);
            return lp;
        }

        protected internal static string LayoutAttribute(IAttributeSet attrs, string name) =>
            attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, name) is { } value && value.StartsWith("@", StringComparison.Ordinal)
                ? ResourceTable.GetValue(ResourceTable.ResolveReference(value))
                : attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, name);

        protected internal static int LayoutSize(IAttributeSet attrs, string name) => LayoutAttribute(attrs, name) switch
        {
            "match_parent" or "fill_parent" => LayoutParams.MatchParent,
            null or "wrap_content" => LayoutParams.WrapContent,
            var value => (int)ResourceTable.ParseDimension(value),
        };

        protected internal static void ReadMargins(MarginLayoutParams lp, IAttributeSet attrs)
        {
            int Margin(string name, int fallback) => LayoutAttribute(attrs, name) is { } value ? (int)ResourceTable.ParseDimension(value) : fallback;
            var all = Margin("layout_margin", 0);
            lp.SetMargins(
                Margin("layout_marginLeft", Margin("layout_marginStart", Margin("layout_marginHorizontal", all))),
                Margin("layout_marginTop", Margin("layout_marginVertical", all)),
                Margin("layout_marginRight", Margin("layout_marginEnd", Margin("layout_marginHorizontal", all))),
                Margin("layout_marginBottom", Margin("layout_marginVertical", all)));
        }

        protected internal static GravityFlags ReadGravity(IAttributeSet attrs, string name) =>
            (LayoutAttribute(attrs, name) ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries).Aggregate(GravityFlags.NoGravity, (flags, part) => flags | part.Trim() switch
            {
                "top" => GravityFlags.Top,
                "bottom" => GravityFlags.Bottom,
                "left" => GravityFlags.Left,
                "right" => GravityFlags.Right,
                "start" => GravityFlags.Start,
                "end" => GravityFlags.End,
                "center" => GravityFlags.Center,
                "center_vertical" => GravityFlags.CenterVertical,
                "center_horizontal" => GravityFlags.CenterHorizontal,
                _ => GravityFlags.NoGravity,
            });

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

        internal override View FindViewWithTagTraversal(Java.Lang.Object tag) =>
            base.FindViewWithTagTraversal(tag) ?? _children.Select(c => c.FindViewWithTagTraversal(tag)).FirstOrDefault(v => v != null);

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
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
                : this(source.Width, source.Height)
            {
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

            public MarginLayoutParams(LayoutParams source)
                : base(source)
            {
                if (source is MarginLayoutParams margins)
                {
                    SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
                }
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }
            public View Child { get; }
        }

        public class ChildViewRemovedEventArgs : EventArgs
        {
            public ChildViewRemovedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }
            public View Child { get; }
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
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
        ImeMaskAction = 255,
    }

    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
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
