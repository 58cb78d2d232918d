// Stand-in for MvvmCross's Android layer: the Android target bindings (MvvmCross.Platforms.Android.Binding
// .Target) behind the Bind*() names, the Plugin.Color bindings, and the default binding names of the views.
using System.Reflection;
using System.Windows.Input;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.Platforms.Android.Binding.Views;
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
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_Click, view => new MvxViewClickBinding(view, longClick: false));
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_LongClick, view => new MvxViewClickBinding(view, longClick: true));
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_Visible, view => new MvxViewVisibleBinding(view, hidden: false));
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_Hidden, view => new MvxViewVisibleBinding(view, hidden: true));
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_MarginBottom, view => new MvxViewMarginBottomBinding(view));
            registry.RegisterCustomBindingFactory<TextView>(MvxAndroidPropertyBinding.TextView_Text, view => new MvxTextViewTextBinding(view));
            registry.RegisterCustomBindingFactory<CompoundButton>(MvxAndroidPropertyBinding.CompoundButton_Checked, view => new MvxCompoundButtonCheckedBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>(MvxAndroidPropertyBinding.ImageView_DrawableId, view => new MvxImageViewDrawableIdBinding(view));
            registry.RegisterCustomBindingFactory<AdapterView>(MvxAndroidPropertyBinding.AdapterView_SelectedItemPosition, view => new MvxAdapterViewSelectedItemPositionBinding(view));
            registry.RegisterCustomBindingFactory<View>(MvxAndroidPropertyBinding.View_BackgroundColor, view => new MvxViewBackgroundColorBinding(view));
            registry.RegisterCustomBindingFactory<TextView>(MvxAndroidPropertyBinding.TextView_TextColor, view => new MvxTextViewTextColorBinding(view));
        }

        public static void FillBindingNames(IMvxBindingNameRegistry registry)
        {
            registry.AddOrOverwrite(typeof(TextView), MvxAndroidPropertyBinding.TextView_Text);
            registry.AddOrOverwrite(typeof(Button), MvxAndroidPropertyBinding.View_Click);
            registry.AddOrOverwrite(typeof(ImageButton), MvxAndroidPropertyBinding.View_Click);
            registry.AddOrOverwrite(typeof(CompoundButton), MvxAndroidPropertyBinding.CompoundButton_Checked);
            registry.AddOrOverwrite(typeof(MvxRecyclerView), nameof(MvxRecyclerView.ItemsSource));
            registry.AddOrOverwrite(typeof(MvxAppCompatSpinner), nameof(MvxAppCompatSpinner.ItemsSource));
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Target
{
    /// <summary>A target binding to a property of a view (what custom bindings such as a text size binding derive from).</summary>
    public abstract class MvxAndroidPropertyInfoTargetBinding<TView> : MvxPropertyInfoTargetBinding<TView> where TView : class
    {
        protected MvxAndroidPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target, targetPropertyInfo)
        {
        }
    }

    public abstract class MvxAndroidTargetBinding<TView> : MvxConvertingTargetBinding<TView> where TView : class
    {
        protected MvxAndroidTargetBinding(TView view) : base(view)
        {
        }

        protected TView View => Target;
    }

    /// <summary>Click/LongClick executes the bound command; the view is enabled while the command can execute.</summary>
    public class MvxViewClickBinding : MvxAndroidTargetBinding<View>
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
            var view = View;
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
            var view = View;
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
    public class MvxViewVisibleBinding : MvxAndroidTargetBinding<View>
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

    public class MvxViewMarginBottomBinding : MvxAndroidTargetBinding<View>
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

    /// <summary>TextView.Text, two-way by default: text the user changes is written back.</summary>
    public class MvxTextViewTextBinding : MvxAndroidTargetBinding<TextView>
    {
        private bool _subscribed;

        public MvxTextViewTextBinding(TextView view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(string);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void SetValueImpl(TextView target, object value)
        {
            var text = (string)value;
            if (target.Text != text)
                target.Text = text;
        }

        public override void SubscribeToEvents()
        {
            var view = View;
            if (view == null)
                return;
            view.AfterTextChanged += OnAfterTextChanged;
            _subscribed = true;
        }

        private void OnAfterTextChanged(object sender, EventArgs e) => FireValueChanged(View?.Text);

        protected override void Dispose(bool isDisposing)
        {
            var view = View;
            if (isDisposing && view != null && _subscribed)
                view.AfterTextChanged -= OnAfterTextChanged;
            base.Dispose(isDisposing);
        }
    }

    /// <summary>CompoundButton.Checked, two-way by default.</summary>
    public class MvxCompoundButtonCheckedBinding : MvxAndroidTargetBinding<CompoundButton>
    {
        private bool _subscribed;

        public MvxCompoundButtonCheckedBinding(CompoundButton view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(bool);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void SetValueImpl(CompoundButton target, object value) => target.Checked = (bool)value;

        public override void SubscribeToEvents()
        {
            var view = View;
            if (view == null)
                return;
            view.CheckedChange += OnCheckedChange;
            _subscribed = true;
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e) => FireValueChanged(e.IsChecked);

        protected override void Dispose(bool isDisposing)
        {
            var view = View;
            if (isDisposing && view != null && _subscribed)
                view.CheckedChange -= OnCheckedChange;
            base.Dispose(isDisposing);
        }
    }

    public class MvxImageViewDrawableIdBinding : MvxAndroidTargetBinding<ImageView>
    {
        public MvxImageViewDrawableIdBinding(ImageView view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(int);

        protected override void SetValueImpl(ImageView target, object value) => target.SetImageResource((int)value);
    }

    /// <summary>AdapterView.SelectedItemPosition, two-way by default.</summary>
    public class MvxAdapterViewSelectedItemPositionBinding : MvxAndroidTargetBinding<AdapterView>
    {
        private bool _subscribed;

        public MvxAdapterViewSelectedItemPositionBinding(AdapterView view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(int);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void SetValueImpl(AdapterView target, object value) => target.SetSelection((int)value);

        public override void SubscribeToEvents()
        {
            var view = View;
            if (view == null)
                return;
            view.ItemSelected += OnItemSelected;
            _subscribed = true;
        }

        private void OnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e) => FireValueChanged(e.Position);

        protected override void Dispose(bool isDisposing)
        {
            var view = View;
            if (isDisposing && view != null && _subscribed)
                view.ItemSelected -= OnItemSelected;
            base.Dispose(isDisposing);
        }
    }

    /// <summary>Plugin.Color's BackgroundColor: takes an Android or a System.Drawing colour.</summary>
    public class MvxViewBackgroundColorBinding : MvxAndroidTargetBinding<View>
    {
        public MvxViewBackgroundColorBinding(View view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(Color);

        public override void SetValue(object value)
        {
            var view = View;
            if (view != null)
                view.SetBackgroundColor(MvxColorConversion.ToAndroidColor(value));
        }

        protected override void SetValueImpl(View target, object value)
        {
        }
    }

    /// <summary>Plugin.Color's TextColor: takes an Android or a System.Drawing colour.</summary>
    public class MvxTextViewTextColorBinding : MvxAndroidTargetBinding<TextView>
    {
        public MvxTextViewTextColorBinding(TextView view) : base(view)
        {
        }

        public override Type TargetValueType => typeof(Color);

        public override void SetValue(object value)
        {
            var view = View;
            if (view != null)
                view.SetTextColor(MvxColorConversion.ToAndroidColor(value));
        }

        protected override void SetValueImpl(TextView target, object value)
        {
        }
    }
}
