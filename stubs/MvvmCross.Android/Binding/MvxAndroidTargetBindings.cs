// Stand-in for MvvmCross's Android layer: the Android target bindings (MvvmCross.Platforms.Android.Binding
// .Target) behind the Bind*() names, the Plugin.Color bindings, and the default binding names of the views.
using System.Reflection;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.Plugin.Color.Platforms.Android;
using Color = Android.Graphics.Color;

namespace MvvmCross.Platforms.Android.Binding
{
    /// <summary>The names used in fluent bindings: For(v => v.BindClick()).</summary>
    public static class MvxAndroidPropertyBindingExtensions
    {
        public static string BindClick(this View view) => MvxAndroidPropertyBinding.View_Click;
        public static string BindLongClick(this View view) => MvxAndroidPropertyBinding.View_LongClick;
        public static string BindVisible(this View view) => MvxAndroidPropertyBinding.View_Visible;
        public static string BindHidden(this View view) => MvxAndroidPropertyBinding.View_Hidden;
        public static string BindMarginBottom(this View view) => MvxAndroidPropertyBinding.View_MarginBottom;
        public static string BindText(this TextView textView) => MvxAndroidPropertyBinding.TextView_Text;
        public static string BindChecked(this CompoundButton compoundButton) => MvxAndroidPropertyBinding.CompoundButton_Checked;
        public static string BindDrawableId(this ImageView imageView) => MvxAndroidPropertyBinding.ImageView_DrawableId;
    }

    public static class MvxAndroidPropertyBinding
    {
        public const string View_Click = "Click";
        public const string View_LongClick = "LongClick";
        public const string View_Visible = "Visible";
        public const string View_Hidden = "Hidden";
        public const string View_MarginBottom = "MarginBottom";
        public const string TextView_Text = "Text";
        public const string CompoundButton_Checked = "Checked";
        public const string ImageView_DrawableId = "DrawableId";
        public const string AdapterView_SelectedItemPosition = "SelectedItemPosition";
        public const string View_BackgroundColor = "BackgroundColor";
        public const string TextView_TextColor = "TextColor";
    }

    /// <summary>Registers the Android target bindings and default binding names (called by MvxAndroidSetup).</summary>
    public static class MvxAndroidBindingBuilder
    {
        public static void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // Only these custom bindings are registered here; MvvmCross's Android builder
            // registers many more.
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_Click, view => new MvxViewClickBinding(view, longClick: false));
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_LongClick, view => new MvxViewClickBinding(view, longClick: true));
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_Visible, view => new MvxViewVisibleBinding(view, hidden: false));
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_Hidden, view => new MvxViewVisibleBinding(view, hidden: true));
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_MarginBottom, view => new MvxViewMarginBottomBinding(view));
            registry.RegisterCustomBindingFactory<TextView>(MvxAndroidPropertyBinding.TextView_Text, view => new MvxTextViewTextBinding(view));
            registry.RegisterCustomBindingFactory<CompoundButton>(MvxAndroidPropertyBinding.CompoundButton_Checked, view => new MvxCompoundButtonCheckedBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>(MvxAndroidPropertyBinding.ImageView_DrawableId, view => new MvxImageViewDrawableIdBinding(view));
            registry.RegisterCustomBindingFactory<AdapterView>(MvxAndroidPropertyBinding.AdapterView_SelectedItemPosition, view => new MvxAdapterViewSelectedItemPositionBinding(view));
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_BackgroundColor, view => new MvxColorTargetBinding<View>(view, (v, color) => v.SetBackgroundColor(color)));
            registry.RegisterCustomBindingFactory<TextView>(MvxAndroidPropertyBinding.TextView_TextColor, view => new MvxColorTargetBinding<TextView>(view, (v, color) => v.SetTextColor(color)));
        }

        /// <summary>The target of a binding that names none: a TextView's Text, a Button's Click.</summary>
        public static void FillBindingNames(IMvxBindingNameRegistry registry)
        {
            // Only TextView and Button get a default name here; MvvmCross registers defaults for
            // more view types.
            registry.AddOrOverwrite(typeof(TextView), MvxAndroidPropertyBinding.TextView_Text);
            registry.AddOrOverwrite(typeof(Button), MvxAndroidPropertyBinding.View_Click);
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Target
{
    /// <summary>A target binding to a property of a view (what custom bindings such as a text size binding derive from).</summary>
    public abstract class MvxAndroidPropertyInfoTargetBinding<TView> : MvxPropertyInfoTargetBinding where TView : class
    {
        protected MvxAndroidPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target, targetPropertyInfo)
        {
        }

        protected TView View => Target as TView;
    }

    /// <summary>Click/LongClick executes the bound command; the view is enabled while the command can execute.</summary>
    public class MvxViewClickBinding : MvxConvertingTargetBinding<View>
    {
        private readonly bool _longClick;
        private ICommand _command;

        public MvxViewClickBinding(View view, bool longClick) : base(view)
        {
            _longClick = longClick;
            if (longClick)
                view.LongClick += OnLongClick;
            else
                view.Click += OnClick;
        }

        public override Type TargetValueType => typeof(ICommand);

        protected override void SetValueImpl(View target, object value)
        {
            if (_command != null)
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            _command = value as ICommand;
            if (_command != null)
                _command.CanExecuteChanged += OnCanExecuteChanged;
            RefreshEnabled();
        }

        private void OnCanExecuteChanged(object sender, EventArgs e) => RefreshEnabled();

        private void RefreshEnabled()
        {
            var view = Target;
            if (view != null && !_longClick)
                view.Enabled = _command == null || _command.CanExecute(null);
        }

        private void OnClick(object sender, EventArgs e) => Execute();

        private void OnLongClick(object sender, View.LongClickEventArgs e)
        {
            e.Handled = _command != null;
            Execute();
        }

        private void Execute()
        {
            if (_command != null && _command.CanExecute(null))
                _command.Execute(null);
        }

        protected override void Dispose(bool isDisposing)
        {
            var view = Target;
            if (isDisposing && view != null)
            {
                view.Click -= OnClick;
                view.LongClick -= OnLongClick;
            }
            if (_command != null)
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            base.Dispose(isDisposing);
        }
    }

    /// <summary>Visible: true shows the view, false makes it Gone (Hidden the other way round).</summary>
    public class MvxViewVisibleBinding : MvxConvertingTargetBinding<View>
    {
        private readonly bool _hidden;

        public MvxViewVisibleBinding(View view, bool hidden) : base(view)
        {
            _hidden = hidden;
        }

        public override Type TargetValueType => typeof(bool);

        protected override void SetValueImpl(View target, object value)
            => target.Visibility = (bool)value != _hidden ? ViewStates.Visible : ViewStates.Gone;
    }

    public class MvxViewMarginBottomBinding : MvxConvertingTargetBinding<View>
    {
        public MvxViewMarginBottomBinding(View view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(int);

        protected override void SetValueImpl(View target, object value)
        {
            if (target.LayoutParameters is ViewGroup.MarginLayoutParams margins)
            {
                margins.BottomMargin = (int)value;
                target.LayoutParameters = margins;
            }
        }
    }

    public class MvxImageViewDrawableIdBinding : MvxConvertingTargetBinding<ImageView>
    {
        public MvxImageViewDrawableIdBinding(ImageView view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(int);

        protected override void SetValueImpl(ImageView target, object value) => target.SetImageResource((int)value);
    }

    /// <summary>Plugin.Color's BackgroundColor/TextColor: takes an Android or a System.Drawing colour.</summary>
    public class MvxColorTargetBinding<TView> : MvxConvertingTargetBinding<TView> where TView : class
    {
        private readonly Action<TView, Color> _setColor;

        public MvxColorTargetBinding(TView view, Action<TView, Color> setColor) : base(view)
        {
            _setColor = setColor;
        }

        public override Type TargetValueType => typeof(Color);

        protected override object ConvertValue(object value) => MvxColorConversion.ToAndroidColor(value);

        protected override void SetValueImpl(TView target, object value) => _setColor(target, (Color)value);
    }

    /// <summary>A view value the user changes too: two-way by default, the view's change event written back.</summary>
    public abstract class MvxTwoWayTargetBinding<TView> : MvxConvertingTargetBinding<TView> where TView : class
    {
        private bool _subscribed;

        protected MvxTwoWayTargetBinding(TView view) : base(view)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        /// <summary>Adds (or removes) the handler of the view's change event.</summary>
        protected abstract void Subscribe(TView view, bool subscribe);

        public override void SubscribeToEvents()
        {
            var view = Target;
            if (view == null)
                return;
            Subscribe(view, true);
            _subscribed = true;
        }

        protected override void Dispose(bool isDisposing)
        {
            var view = Target;
            if (isDisposing && view != null && _subscribed)
                Subscribe(view, false);
            base.Dispose(isDisposing);
        }
    }

    public class MvxTextViewTextBinding : MvxTwoWayTargetBinding<TextView>
    {
        public MvxTextViewTextBinding(TextView view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(string);

        protected override void SetValueImpl(TextView target, object value)
        {
            var text = (string)value;
            if (target.Text != text)
                target.Text = text;
        }

        protected override void Subscribe(TextView view, bool subscribe)
        {
            if (subscribe)
                view.AfterTextChanged += OnAfterTextChanged;
            else
                view.AfterTextChanged -= OnAfterTextChanged;
        }

        private void OnAfterTextChanged(object sender, EventArgs e) => FireValueChanged(Target?.Text);
    }

    public class MvxCompoundButtonCheckedBinding : MvxTwoWayTargetBinding<CompoundButton>
    {
        public MvxCompoundButtonCheckedBinding(CompoundButton view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(bool);

        protected override void SetValueImpl(CompoundButton target, object value) => target.Checked = (bool)value;

        protected override void Subscribe(CompoundButton view, bool subscribe)
        {
            if (subscribe)
                view.CheckedChange += OnCheckedChange;
            else
                view.CheckedChange -= OnCheckedChange;
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e) => FireValueChanged(e.IsChecked);
    }

    public class MvxAdapterViewSelectedItemPositionBinding : MvxTwoWayTargetBinding<AdapterView>
    {
        public MvxAdapterViewSelectedItemPositionBinding(AdapterView view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(int);

        protected override void SetValueImpl(AdapterView target, object value) => target.SetSelection((int)value);

        protected override void Subscribe(AdapterView view, bool subscribe)
        {
            if (subscribe)
                view.ItemSelected += OnItemSelected;
            else
                view.ItemSelected -= OnItemSelected;
        }

        private void OnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e) => FireValueChanged(e.Position);
    }
}
