/*
 * A tappable ContentView: a tap runs the optional Command with CommandParameter and then raises
 * Clicked. It also exposes idle and highlight colors for touch feedback. While HighlightColor is
 * still at its default, it is derived from each new IdleColor: a dark idle color gets a lighter
 * highlight and a light one gets a darker highlight. IsFeedbackActive, settable from inside the
 * assembly, pauses that derivation.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrilaRo.CustomComponents
{
    public partial class ContentViewWithTouchFeedback : ContentView
    {
        /// <summary>
        /// An idle color whose luminosity is below this value counts as dark.
        /// </summary>
        private const double _thresholdLuminosity = 0.3;
        /// <summary>
        /// Luminosity step applied to the idle color. For example, an idle luminosity of 0.2 is
        /// below 0.3, so the highlight gets 0.35; an idle luminosity of 0.8 gives 0.65.
        /// </summary>
        private const double _defaultLuminosityFactor = 0.15;
        /// <summary>
        /// Default HighlightColor, also used as a marker. A highlight still equal to it counts as
        /// not chosen, so OnPropertyChanged may overwrite it, even when it was set explicitly to
        /// this same value.
        /// </summary>
        private static Color _defaultHighlightColor = Color.FromHex("00000000");

        /// <summary>
        /// While true, IdleColor changes leave HighlightColor untouched.
        /// </summary>
        internal bool IsFeedbackActive { get; set; }

        public event EventHandler Clicked;

        public static readonly BindableProperty IdleColorProperty =
            BindableProperty.Create(nameof(IdleColor), typeof(Color), typeof(ContentViewWithTouchFeedback), Color.White,
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty HighlightColorProperty =
            BindableProperty.Create(nameof(HighlightColor), typeof(Color), typeof(ContentViewWithTouchFeedback), _defaultHighlightColor,
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty FeedbackEnabledProperty =
            BindableProperty.Create(nameof(FeedbackEnabled), typeof(bool), typeof(ContentViewWithTouchFeedback), true,
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContentViewWithTouchFeedback),
                defaultBindingMode: BindingMode.OneWay);

        public readonly static BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ContentViewWithTouchFeedback),
                defaultBindingMode: BindingMode.OneWay);

        public Color IdleColor
        {
            get => (Color)GetValue(IdleColorProperty);
            set => SetValue(IdleColorProperty, value);
        }

        public Color HighlightColor
        {
            get => (Color)GetValue(HighlightColorProperty);
            set => SetValue(HighlightColorProperty, value);
        }

        public bool FeedbackEnabled
        {
            get => (bool)GetValue(FeedbackEnabledProperty);
            set => SetValue(FeedbackEnabledProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Builds a new Command on each read; the constructor reads it once for the tap recognizer.
        /// The bound Command runs before Clicked is raised, and a null Command only skips that
        /// step.
        /// </summary>
        private ICommand ClickedCommand
        {
            get
            {
                return new Command(() =>
                {
                    Command?.Execute(CommandParameter);
                    Clicked?.Invoke(this, EventArgs.Empty);
                });
            }
        }

        public ContentViewWithTouchFeedback()
        {
            InitializeComponent();

            GestureRecognizers.Add(new TapGestureRecognizer { Command = ClickedCommand });
        }

        /// <summary>
        /// Runs after the base handler, so the new IdleColor is already readable. Once a derived
        /// highlight has been assigned, it no longer equals the default, so later IdleColor changes
        /// keep the first derived highlight.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.Equals(nameof(IdleColor)) &&
                !IsFeedbackActive &&
                HighlightColor == _defaultHighlightColor)
            {
                if (IdleColor.Luminosity < _thresholdLuminosity)
                    HighlightColor = IdleColor.AddLuminosity(_defaultLuminosityFactor);
                else
                    HighlightColor = IdleColor.AddLuminosity(-_defaultLuminosityFactor);
            }
        }
    }
}
