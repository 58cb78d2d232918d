// Stand-in for Mono.Android's Android.Widget: the widgets keep their text, state and listeners; a
// click on a compound button toggles it. Nothing is drawn or measured.
using System;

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
        protected FrameLayout(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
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

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) =>
            new LayoutParams(LayoutSize(attrs, "layout_width"), LayoutSize(attrs, "layout_height"));

        public virtual Orientation Orientation { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Space : View
    {
        public Space(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual ColorStateList ImageTintList { get; set; }

        public virtual Drawable Drawable { get; private set; }

        public virtual void SetImageResource(int resId)
        {
            Drawable = resId == 0 ? null : new ResourceDrawable(resId);
        }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            Drawable = bm == null ? null : new BitmapDrawable(Resources.Shared, bm);
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) => Init();

        private void Init() => Focusable = true;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ProgressBar(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual ColorStateList IndeterminateTintList { get; set; }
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
            set => ChangeText(value);
        }

        public string Hint { get; set; }
        public virtual Typeface Typeface { get; set; } = Typeface.Default;

        /// <summary>In pixels; set in scaled pixels (sp), which at density 1 is the same.</summary>
        public virtual float TextSize
        {
            get => _textSize;
            set => _textSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, value, Context?.Resources.DisplayMetrics ?? Resources.Shared.DisplayMetrics);
        }

        public ColorStateList TextColors => _textColors;
        public virtual ImeAction ImeOptions { get; set; }
        public virtual InputTypes InputType { get; set; } = InputTypes.ClassText;
        public virtual TextUtils.TruncateAt Ellipsize { get; set; }
        public int MaxWidth { get; private set; } = int.MaxValue;
        public new Android.Text.Layout Layout { get; } = new UnmeasuredLayout();
        public Paint Paint { get; } = new Paint();

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(ICharSequence text, BufferType type) => ChangeText(text?.ToString());


        private void ChangeText(string value)
        {
            value ??= string.Empty;
            var old = _text;
            // Setting the same text again returns here without raising any text-change event or
            // calling OnTextChanged. Android's TextView makes no such check and notifies its
            // listeners on every setText, even when the text is unchanged.
            if (old == value)
            {
                return;
            }
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old));
            _text = value;
            OnTextChanged(value, 0, old.Length, value.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(value));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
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
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode));

        public override string ToString() => $"{base.ToString()} \"{_text}\"";

        public enum BufferType
        {
            Spannable = 1,
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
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
        }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length)
            {
                // Android throws java.lang.IndexOutOfBoundsException with this message, which
                // reaches C# as Java.Lang.IndexOutOfBoundsException. This stub throws
                // System.IndexOutOfRangeException instead, so a catch written for one type does
                // not catch the other.
                throw new IndexOutOfRangeException($"setSelection({index}) out of range for text of length {Text.Length}");
            }
            SelectionStart = SelectionEnd = index;
        }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual int Threshold { get; set; } = 2;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) => Init();
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) => Init();

        private void Init() => Focusable = true;
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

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
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public interface ISpinnerAdapter
    {
    }

    public abstract class AdapterView : ViewGroup
    {
        private int _selected = -1;
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual int SelectedItemPosition => _selected;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public virtual void SetSelection(int position)
        {
            if (_selected == position)
            {
                return;
            }
            _selected = position;
            // ItemSelected is raised at once, inside this call. On a real Spinner the selection
            // listener runs later, after the next layout pass.
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual ISpinnerAdapter Adapter { get; set; }
    }
}
