// Stand-in for Mono.Android's Android.Widget: the widgets keep their text, state and listeners; a
// click on a compound button toggles it. Nothing is drawn or measured.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Widget
{
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Runtime;
    using Android.Text;
    using Android.Util;
    using Android.Views;
    using Android.Views.InputMethods;
    using Java.Lang;

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected FrameLayout(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            var lp = new LayoutParams(LayoutSize(attrs, "layout_width"), LayoutSize(attrs, "layout_height"), ReadGravity(attrs, "layout_gravity"));
            ReadMargins(lp, attrs);
            return lp;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) => Gravity = gravity;
            public GravityFlags Gravity { get; set; }
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected LinearLayout(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            var lp = new LayoutParams(LayoutSize(attrs, "layout_width"), LayoutSize(attrs, "layout_height"))
            {
                Gravity = ReadGravity(attrs, "layout_gravity"),
                Weight = float.TryParse(LayoutAttribute(attrs, "layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var weight) ? weight : 0,
            };
            ReadMargins(lp, attrs);
            return lp;
        }

        public virtual Orientation Orientation { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) => Weight = weight;
            public GravityFlags Gravity { get; set; }
            public float Weight { get; set; }
        }
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignParentTop = 10,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterVertical = 15,
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RelativeLayout(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            var lp = new LayoutParams(LayoutSize(attrs, "layout_width"), LayoutSize(attrs, "layout_height"));
            ReadMargins(lp, attrs);
            return lp;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly Dictionary<LayoutRules, int> _rules = new Dictionary<LayoutRules, int>();

            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public void AddRule(LayoutRules verb) => _rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => _rules[verb] = subject;
            public void RemoveRule(LayoutRules verb) => _rules.Remove(verb);
            public int[] GetRules() => _rules.Select(r => r.Value).ToArray();
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ScrollView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Space : View
    {
        public Space(Context context) : base(context) { }
        public Space(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Space(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected Space(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual ColorStateList ImageTintList { get; set; }

        /// <summary>The drawable resource id last set, or 0.</summary>
        public int ImageResourceId { get; private set; }

        public Bitmap ImageBitmap { get; private set; }

        public virtual Drawable Drawable { get; private set; }

        public virtual void SetImageResource(int resId)
        {
            ImageResourceId = resId;
            ImageBitmap = null;
            Drawable = resId == 0 ? null : new ResourceDrawable(resId);
        }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            ImageResourceId = 0;
            ImageBitmap = bm;
            Drawable = bm == null ? null : new BitmapDrawable(Resources.Shared, bm);
        }

        public virtual void SetImageDrawable(Drawable drawable)
        {
            ImageResourceId = 0;
            ImageBitmap = null;
            Drawable = drawable;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) => Init();
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) => Init();
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Init();
        protected ImageButton(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => Init();

        private void Init()
        {
            Clickable = true;
            Focusable = true;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ProgressBar(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual ColorStateList IndeterminateTintList { get; set; }
        public virtual bool Indeterminate { get; set; } = true;
        public virtual int Progress { get; set; }
        public virtual int Max { get; set; } = 100;
    }

    public class TextView : View
    {
        private string _text = string.Empty;
        private float _textSize = 14f;
        private ColorStateList _textColors = ColorStateList.ValueOf(Color.Black);

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected TextView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Text
        {
            get => _text;
            set
            {
                TextFormatted = null;
                ChangeText(value);
            }
        }

        /// <summary>The styled text last set through SetText(ICharSequence, …), if any.</summary>
        public ICharSequence TextFormatted { get; private set; }

        public string Hint { get; set; }
        public virtual Typeface Typeface { get; set; } = Typeface.Default;

        /// <summary>In pixels; set in scaled pixels (sp), which at density 1 is the same.</summary>
        public virtual float TextSize
        {
            get => _textSize;
            set => _textSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, value, Context?.Resources.DisplayMetrics ?? Resources.Shared.DisplayMetrics);
        }

        public ColorStateList TextColors => _textColors;
        public int CurrentTextColor => _textColors.DefaultColor;
        public virtual ImeAction ImeOptions { get; set; }
        public virtual InputTypes InputType { get; set; } = InputTypes.ClassText;
        public virtual TextUtils.TruncateAt Ellipsize { get; set; }
        public virtual GravityFlags Gravity { get; set; }
        public virtual int MaxLines { get; set; } = int.MaxValue;
        public int MaxWidth { get; private set; } = int.MaxValue;
        public new Android.Text.Layout Layout { get; } = new UnmeasuredLayout();
        public Paint Paint { get; } = new Paint();

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(ICharSequence text, BufferType type)
        {
            TextFormatted = text;
            ChangeText(text?.ToString());
        }


        private void ChangeText(string value)
        {
            value ??= string.Empty;
            var old = _text;
            if (old == value)
            {
                return;
            }
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, value.Length));
            _text = value;
            OnTextChanged(value, 0, old.Length, value.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(value));
        }

        protected virtual void OnTextChanged(string text, int start, int lengthBefore, int lengthAfter)
        {
        }

        public virtual void SetTextColor(Color color) => _textColors = ColorStateList.ValueOf(color);

        public virtual void SetTextColor(ColorStateList colors) => _textColors = colors;

        public virtual void SetTextSize(ComplexUnitType unit, float size) =>
            _textSize = TypedValue.ApplyDimension(unit, size, Context?.Resources.DisplayMetrics ?? Resources.Shared.DisplayMetrics);

        public virtual void SetMaxWidth(int maxPixels) => MaxWidth = maxPixels;

        /// <summary>The editor action of the keyboard (Done, Next …) on this field: raises EditorAction.</summary>
        public virtual void OnEditorAction(ImeAction actionCode) =>
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));

        public override string ToString() => $"{base.ToString()} \"{_text}\"";

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public string Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) => Init();
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) => Init();
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Init();
        protected EditText(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => Init();

        private void Init()
        {
            Focusable = true;
            FocusableInTouchMode = true;
            Clickable = true;
        }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length)
            {
                throw new IndexOutOfRangeException($"setSelection({index}) out of range for text of length {Text.Length}");
            }
            SelectionStart = SelectionEnd = index;
        }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AutoCompleteTextView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual int Threshold { get; set; } = 2;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) => Init();
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) => Init();
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Init();
        protected Button(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => Init();

        private void Init()
        {
            Clickable = true;
            Focusable = true;
        }
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CompoundButton(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                {
                    return;
                }
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A click toggles the button, then tells the click listeners.</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CheckBox(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public interface ISpinnerAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
    }

    public abstract class AdapterView : ViewGroup
    {
        private int _selected = -1;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AdapterView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual int SelectedItemPosition => _selected;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public virtual void SetSelection(int position)
        {
            if (_selected == position)
            {
                return;
            }
            _selected = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, position));
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, int position)
            {
                Parent = parent;
                Position = position;
            }

            public AdapterView Parent { get; }
            public int Position { get; }
            public long Id => Position;
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected Spinner(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual ISpinnerAdapter Adapter { get; set; }
    }
}
