// Stand-in for Mono.Android's Android.Graphics(.Drawables), Android.Text(.Style), Android.Util,
// Android.Animation and Android.Views.Animations. Nothing is drawn or measured; animators finish at
// once (their end value is applied on the main-thread queue).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Android.Graphics
{
    using Android.Content.Res;

    public readonly struct Color : IEquatable<Color>
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color DarkGray => new Color(unchecked((int)0xFFA9A9A9));
        public static Color Transparent => new Color(0);

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;

        public bool Equals(Color other) => other._argb == _argb;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => _argb;
        public static bool operator ==(Color left, Color right) => left._argb == right._argb;
        public static bool operator !=(Color left, Color right) => left._argb != right._argb;
        public override string ToString() => $"#{_argb:X8}";
    }

    /// <summary>Image data; not decoded.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Keeps the bytes without decoding them, so any non-null input with a non-zero length
        /// gives a Bitmap here. Android decodes the data and returns null when it cannot decode it
        /// as an image.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) =>
            data == null || length == 0 ? null : new Bitmap(data.Skip(offset).Take(length).ToArray());
    }

    public class Matrix : Java.Lang.Object
    {
    }

    public class Paint : Java.Lang.Object
    {
        public FontMetrics GetFontMetrics() => new FontMetrics();

        /// <summary>
        /// Always 0 here, and GetFontMetrics gives all-zero metrics. Android returns the text's
        /// width in pixels for the paint's text size and typeface.
        /// </summary>
        public float MeasureText(string text) => 0;

        public class FontMetrics : Java.Lang.Object
        {
            public float Top;
            public float Bottom;
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }

    public enum TypefaceStyle
    {
        Bold = 1,
    }

    /// <summary>A font by name; the font file is not read.</summary>
    public class Typeface : Java.Lang.Object
    {
        private Typeface(string source)
        {
            Source = source;
        }

        public string Source { get; }

        public static Typeface Default { get; } = new Typeface("sans-serif");

        /// <summary>
        /// The asset is never opened, so a path that names no font still gives a Typeface here.
        /// Android throws a RuntimeException for a font asset it cannot find.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface(path);

        public static Typeface CreateFromFile(Java.IO.File file)
        {
            if (!file.Exists())
            {
                throw new Java.Lang.RuntimeException("Font not found " + file);
            }
            return new Typeface(file.AbsolutePath);
        }

        public override string ToString() => Source;
    }
}

namespace Java.Lang
{
    public class RuntimeException : System.Exception
    {
        public RuntimeException(string message)
            : base(message)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public virtual Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    /// <summary>A drawable resource (res/drawable) by id.</summary>
    internal sealed class ResourceDrawable : Drawable
    {
        public ResourceDrawable(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextVariationPassword = 128,
    }

    public abstract class Layout : Java.Lang.Object
    {
        public abstract int GetEllipsisCount(int line);
        public virtual int EllipsizedWidth => 0;
    }

    /// <summary>The layout of text that is never measured: nothing is ellipsized.</summary>
    internal sealed class UnmeasuredLayout : Layout
    {
        public override int GetEllipsisCount(int line) => 0;
    }

    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
    }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string _text;
        private readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> _spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();

        public SpannableString(string source)
        {
            _text = source;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => _spans.Add((what, start, end, flags));

        public override string ToString() => _text;
    }

    public class TextUtils : Java.Lang.Object
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            private readonly string _name;

            private TruncateAt(string name)
            {
                _name = name;
            }
            public static TruncateAt End { get; } = new TruncateAt("END");

            public override string ToString() => _name;
        }
    }
}

namespace Android.Text.Style
{
    using Android.Graphics;

    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(int color)
        {
            ForegroundColor = color;
        }

        public int ForegroundColor { get; }
    }

    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(TypefaceStyle style)
        {
            Style = style;
        }

        public TypefaceStyle Style { get; }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    /// <summary>A fixed phone-sized screen at density 1 (1 dp = 1 px).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels = 1080;
        public int HeightPixels = 1920;
        public float Density = 1f;
        public float ScaledDensity = 1f;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            _ => value,
        };

        public static float DeriveDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            value / ApplyDimension(unit, 1f, metrics);
    }

    /// <summary>The XML attributes of an inflated layout element.</summary>
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        /// <summary>Local name of the attribute, without prefix (e.g. "id", "MvxBind").</summary>
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceURI, string name);
    }

    /// <summary>A named property of a class, read and written through the .NET property of that name.</summary>
    public abstract class Property : Java.Lang.Object
    {
        public abstract void Set(Java.Lang.Object obj, Java.Lang.Object value);

        /// <summary>
        /// valueType is ignored here, and the name is matched case-insensitively against a .NET
        /// property of the host type, with ArgumentException when there is none. Android looks for
        /// getter and setter methods or a field and throws NoSuchPropertyException when none
        /// exists.
        /// </summary>
        public static Property Of(Java.Lang.Class hostType, Java.Lang.Class valueType, string name) =>
            new ReflectedProperty(hostType, name);

        private sealed class ReflectedProperty : Property
        {
            private readonly PropertyInfo _property;

            public ReflectedProperty(Java.Lang.Class hostType, string name)
            {
                _property = hostType.Type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException($"No property {name} on {hostType.Name}");
            }

            public override void Set(Java.Lang.Object obj, Java.Lang.Object value)
            {
                var raw = value is Java.Lang.Object.Boxed boxed ? boxed.Value : value;
                _property.SetValue(obj, raw is IConvertible && _property.PropertyType.IsPrimitive
                    ? Convert.ChangeType(raw, _property.PropertyType, CultureInfo.InvariantCulture)
                    : raw);
            }
        }
    }
}

namespace Android.Animation
{
    using Android.OS;
    using Android.Util;

    public interface ITimeInterpolator
    {
    }

    /// <summary>An animation that runs to its end at once, on the main-thread queue.</summary>
    public abstract class Animator : Java.Lang.Object
    {
        private readonly List<IAnimatorListener> _listeners = new List<IAnimatorListener>();
        private bool _pendingEnd;

        public virtual long StartDelay { get; set; }
        public virtual long Duration { get; protected set; } = 300;

        public event EventHandler AnimationStart;
        public event EventHandler AnimationEnd;

        public virtual void AddListener(IAnimatorListener listener) => _listeners.Add(listener);
        public virtual void RemoveAllListeners() => _listeners.Clear();

        public virtual void Start()
        {
            _listeners.ToList().ForEach(l => l.OnAnimationStart(this));
            AnimationStart?.Invoke(this, EventArgs.Empty);
            _pendingEnd = true;
            Looper.MainLooper.Post(() =>
            {
                if (_pendingEnd)
                {
                    End();
                }
            });
        }

        /// <summary>Applies the end state and tells the listeners.</summary>
        public virtual void End()
        {
            _pendingEnd = false;
            ApplyEnd();
            _listeners.ToList().ForEach(l => l.OnAnimationEnd(this));
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void ApplyEnd()
        {
        }

        public interface IAnimatorListener
        {
            void OnAnimationEnd(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }

    public class AnimatorSet : Animator
    {
        private readonly List<Animator> _children = new List<Animator>();

        /// <summary>
        /// Children are only stored here. When the set ends, each child is started and then ended
        /// in turn, so all their start and end listeners fire inside the set's End. Android starts
        /// the first child when the set starts and each later child after the one before it
        /// finishes.
        /// </summary>
        public void PlaySequentially(IList<Animator> items)
        {
            _children.Clear();
            _children.AddRange(items);
        }

        protected override void ApplyEnd()
        {
            foreach (var child in _children)
            {
                child.Start();
                child.End();
            }
        }
    }

    public class ValueAnimator : Animator
    {
        private readonly List<IAnimatorUpdateListener> _updateListeners = new List<IAnimatorUpdateListener>();
        private Func<Java.Lang.Object> _endValue = () => null;

        public ValueAnimator()
        {
        }

        public Java.Lang.Object AnimatedValue { get; private set; }

        public ITimeInterpolator Interpolator { get; private set; }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator().WithValues(values);

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator().WithValues(values);

        /// <summary>
        /// Only the last value is used, as the end value. Android interpolates the colour channel
        /// by channel in ARGB while the animation runs.
        /// </summary>
        public static ValueAnimator OfArgb(params int[] values) => new ValueAnimator().WithValues(values);

        private ValueAnimator WithValues(float[] values)
        {
            SetFloatValues(values);
            return this;
        }

        private ValueAnimator WithValues(int[] values)
        {
            SetIntValues(values);
            return this;
        }

        public virtual ValueAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public virtual void SetIntValues(params int[] values)
        {
            _endValue = () => values[^1];
            AnimatedValue = values[0];
        }

        public virtual void SetFloatValues(params float[] values)
        {
            _endValue = () => values[^1];
            AnimatedValue = values[0];
        }

        /// <summary>
        /// Stored only; no intermediate values are produced, so it shapes nothing here. Android
        /// uses it to shape the timing of the values between start and end.
        /// </summary>
        public virtual void SetInterpolator(ITimeInterpolator value) => Interpolator = value;

        public void AddUpdateListener(IAnimatorUpdateListener listener) => _updateListeners.Add(listener);

        protected override void ApplyEnd()
        {
            AnimatedValue = _endValue();
            _updateListeners.ToList().ForEach(l => l.OnAnimationUpdate(this));
            Update?.Invoke(this, new AnimatorUpdateEventArgs());
        }

        public interface IAnimatorUpdateListener
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
        }
    }

    public class ObjectAnimator : ValueAnimator
    {
        private Java.Lang.Object _target;
        private Property _property;

        public ObjectAnimator()
        {
        }

        public void SetTarget(Java.Lang.Object target) => _target = target;

        public void SetProperty(Property property) => _property = property;

        public override ValueAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        protected override void ApplyEnd()
        {
            base.ApplyEnd();
            if (_target != null && _property != null && AnimatedValue != null)
            {
                _property.Set(_target, AnimatedValue);
            }
        }
    }
}

namespace Android.Views.Animations
{
    using Android.Animation;

    public interface IInterpolator : ITimeInterpolator
    {
    }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public LinearInterpolator()
        {
        }
    }
}
