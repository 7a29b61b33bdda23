/*
 * Wraps a single-line entry and a multi-line editor in one labelled field with an optional
 * validation message. Bindable properties defined here forward their values to the inner controls
 * from the markup through static property-changed callbacks. Text moves both ways: EntryText is
 * pushed into both inner controls, and typing in either control writes back into EntryText, where
 * an equality guard stops the echo. A non-blank ValidationText shows the message and recolours
 * both frame borders, and that colour wins over BorderColor until the message is cleared.
 * Multiline chooses which of the two frames is visible.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.Effects;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Utility;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidationEntry : ContentView
    {
        #region Constructors

        /// <summary>
        /// Builds the markup-defined children first, because the handlers and the background colour
        /// below all touch _entry and _editor.
        /// </summary>
        public ValidationEntry()
        {
            InitializeComponent();
            // Both inner controls feed the same EntryText, so whichever one the user types into
            // becomes the source of the shared text.
            _entry.TextChanged += EntryTextChanged;
            _editor.TextChanged += EditorTextChanged;
            // A bindable property's changed callback does not run for its default value, so the
            // default background (white) is applied here by hand. Without this call, a control
            // that never sets EntryBackgroundColor would keep the inner controls' own background.
            SetEntryBackgroundColor(EntryBackgroundColor);
        }

        #endregion

        #region Events

        /// <summary>
        /// Re-raised from the inner control's focus handlers below; the sender passed on is the
        /// inner control, not this view.
        /// </summary>
        public event EventHandler FocusedEvent;
        public event EventHandler UnfocusedEvent;

        #endregion

        #region Properties

        /// <summary>
        /// Its callback also shows or hides the label container, so an empty label takes no space
        /// in the layout.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText),
            typeof(string), typeof(ValidationEntry), string.Empty, propertyChanged: LabelTextPropertyChanged);

        public static readonly BindableProperty LabelFontFamilyProperty = BindableProperty.Create(nameof(LabelFontFamily),
            typeof(string), typeof(ValidationEntry), string.Empty, propertyChanged: LabelFontFamilyChanged);

        public static readonly BindableProperty LabelHorizontalOptionsProperty = BindableProperty.Create(nameof(LabelHorizontalOptions),
            typeof(LayoutOptions), typeof(ValidationEntry), LayoutOptions.Start, propertyChanged: LabelHorizontalOptionsChanged);

        /// <summary>
        /// Drives both the message label and the frame border colours; see
        /// ValidationTextPropertyChanged.
        /// </summary>
        public static readonly BindableProperty ValidationTextProperty = BindableProperty.Create(nameof(ValidationText),
            typeof(string), typeof(ValidationEntry), string.Empty, propertyChanged: ValidationTextPropertyChanged);

        /// <summary>
        /// Two-way by default, so text typed into either inner control flows back to whatever
        /// EntryText is bound to without the binding asking for it.
        /// </summary>
        public static readonly BindableProperty EntryTextProperty = BindableProperty.Create(nameof(EntryText),
            typeof(string), typeof(ValidationEntry), string.Empty, propertyChanged: EntryTextPropertyChanged, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// OneTime by default: a bound source value is read once and later changes in the source
        /// are not pushed here.
        /// </summary>
        public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperty.Create(nameof(IsTextPredictionEnabled),
            typeof(bool), typeof(ValidationEntry), true, propertyChanged: IsTextPredictionEnabledChanged, defaultBindingMode: BindingMode.OneTime);

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword),
            typeof(bool), typeof(ValidationEntry), false, propertyChanged: IsPasswordPropertyChanged);

        /// <summary>
        /// Only stored; nothing in this class reads it or reacts when it changes.
        /// </summary>
        public static readonly BindableProperty IsOptionalProperty = BindableProperty.Create(nameof(IsOptional),
            typeof(bool), typeof(ValidationEntry), false);

        /// <summary>
        /// Applied to the frames only while no validation message is showing; see
        /// BorderColorPropertyChanged.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor),
            typeof(Color), typeof(ValidationEntry), Color.White, propertyChanged: BorderColorPropertyChanged);

        public static readonly BindableProperty LabelColorProperty = BindableProperty.Create(nameof(LabelColor),
            typeof(Color), typeof(ValidationEntry), Color.White, propertyChanged: LabelColorPropertyChanged);

        public static readonly BindableProperty EntryColorProperty = BindableProperty.Create(nameof(EntryColor),
            typeof(Color), typeof(ValidationEntry), Color.Black, propertyChanged: EntryColorPropertyChanged);

        public static readonly BindableProperty EntryBackgroundColorProperty =
            BindableProperty.Create(nameof(EntryBackgroundColor), typeof(Color), typeof(ValidationEntry), Color.White, propertyChanged: EntryBackgroundColorPropertyChanged);

        /// <summary>
        /// Defaults to true, but as with every default the callback does not run for it, so the
        /// clear button's initial state is whatever the inner entry starts with.
        /// </summary>
        public static readonly BindableProperty EnableClearEntryEffectProperty =
            BindableProperty.Create(nameof(EnableClearEntryEffect), typeof(bool), typeof(ValidationEntry), true, propertyChanged: EnableClearEntryEffectPropertyChanged);

        /// <summary>
        /// False keeps the single-line entry frame; true swaps to the editor frame. The default
        /// does not run the callback, so the starting visibility of the two frames comes from the
        /// markup.
        /// </summary>
        public static readonly BindableProperty MultilineProperty = BindableProperty.Create(nameof(Multiline),
            typeof(bool), typeof(ValidationEntry), false, propertyChanged: MultilinePropertyChanged);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder),
            typeof(string), typeof(ValidationEntry), string.Empty, propertyChanged: PlaceholderPropertyChanged);

        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor),
            typeof(Color), typeof(ValidationEntry), null, propertyChanged: PlaceholderColorPropertyChanged);

        public static BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(ValidationEntry), Keyboard.Default, propertyChanged: KeyboardPropertyChanged);

        public static BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(ValidationEntry), ReturnType.Default, propertyChanged: ReturnTypePropertyChanged);

        public static BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(ValidationEntry), null, propertyChanged: ReturnCommandPropertyChanged);

        /// <summary>
        /// No changed callback, so nothing in this class forwards it anywhere. The same holds for
        /// RightIconCommand.
        /// </summary>
        public static BindableProperty RightIconSourceProperty = BindableProperty.Create(nameof(RightIconSource), typeof(ImageSource), typeof(ValidationEntry), null);

        public static BindableProperty RightIconCommandProperty = BindableProperty.Create(nameof(RightIconCommand), typeof(ICommand), typeof(ValidationEntry), null);

        /// <summary>
        /// Forwarded only to the single-line entry, so it has no effect while Multiline shows the
        /// editor.
        /// </summary>
        public static BindableProperty AcceptedCharactersProperty =
            BindableProperty.Create(nameof(AcceptedCharacters), typeof(string), typeof(ValidationEntry), null, propertyChanged: AcceptedCharactersPropertyChanged);

        public static BindableProperty AutofillContentTypeProperty = BindableProperty.Create(nameof(AutofillContentType), typeof(AutofillContentType), typeof(ValidationEntry), default(AutofillContentType), propertyChanged: AutofillContentTypePropertyChanged);

        /// <summary>
        /// Every property setter follows this pattern: when the new value equals the current one it
        /// returns early, so SetValue and the changed callback are skipped. For strings the
        /// comparison is ordinal, so "Name" and "name" count as different values.
        /// </summary>
        public string LabelText
        {
            get => GetValue(LabelTextProperty)?.ToString();
            set
            {
                if (string.Equals(LabelText, value, StringComparison.Ordinal))
                    return;

                SetValue(LabelTextProperty, value);
                OnPropertyChanged();
            }
        }

        public string LabelFontFamily
        {
            get => GetValue(LabelFontFamilyProperty)?.ToString();
            set
            {
                if (string.Equals(LabelFontFamily, value, StringComparison.Ordinal))
                    return;

                SetValue(LabelFontFamilyProperty, value);
                OnPropertyChanged();
            }
        }

        public LayoutOptions LabelHorizontalOptions
        {
            get => (LayoutOptions)GetValue(LabelHorizontalOptionsProperty);
            set
            {
                if (LabelHorizontalOptions.Equals(value))
                    return;

                SetValue(LabelHorizontalOptionsProperty, value);
                OnPropertyChanged();
            }
        }

        public string ValidationText
        {
            get => GetValue(ValidationTextProperty)?.ToString();
            set
            {
                if (string.Equals(ValidationText, value, StringComparison.Ordinal))
                    return;

                SetValue(ValidationTextProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The ordinal check here ends the text round trip: when an inner control reports the text
        /// EntryText already holds, the setter returns and no further update runs.
        /// </summary>
        public string EntryText
        {
            get => GetValue(EntryTextProperty)?.ToString();
            set
            {
                if (string.Equals(EntryText, value, StringComparison.Ordinal))
                    return;

                SetValue(EntryTextProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsTextPredictionEnabled
        {
            get => (bool)GetValue(IsTextPredictionEnabledProperty);
            set
            {
                if (IsTextPredictionEnabled == value)
                    return;

                SetValue(IsTextPredictionEnabledProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set
            {
                if (IsPassword == value)
                    return;

                SetValue(IsPasswordProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsOptional
        {
            get => (bool)GetValue(IsOptionalProperty);
            set
            {
                if (IsOptional == value)
                    return;

                SetValue(IsOptionalProperty, value);
                OnPropertyChanged();
            }
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set
            {
                if (BorderColor == value)
                    return;

                SetValue(BorderColorProperty, value);
                OnPropertyChanged();
            }
        }

        public Color LabelColor
        {
            get => (Color)GetValue(LabelColorProperty);
            set
            {
                if (LabelColor == value)
                    return;

                SetValue(LabelColorProperty, value);
                OnPropertyChanged();
            }
        }

        public Color EntryColor
        {
            get => (Color)GetValue(EntryColorProperty);
            set
            {
                if (EntryColor == value)
                    return;

                SetValue(EntryColorProperty, value);
                OnPropertyChanged();
            }
        }

        public Color EntryBackgroundColor
        {
            get => (Color)GetValue(EntryBackgroundColorProperty);
            set
            {
                if (EntryBackgroundColor == value)
                    return;

                SetValue(EntryBackgroundColorProperty, value);
                OnPropertyChanged();
            }
        }

        public bool EnableClearEntryEffect
        {
            get => (bool)GetValue(EnableClearEntryEffectProperty);
            set
            {
                if (EnableClearEntryEffect == value)
                    return;

                SetValue(EnableClearEntryEffectProperty, value);
                OnPropertyChanged();
            }
        }

        public bool Multiline
        {
            get => (bool)GetValue(MultilineProperty);
            set
            {
                if (Multiline == value)
                    return;

                SetValue(MultilineProperty, value);
                OnPropertyChanged();
            }
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set
            {
                if (string.Equals(Placeholder, value, StringComparison.Ordinal))
                    return;

                SetValue(PlaceholderProperty, value);
                OnPropertyChanged();
            }
        }

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set
            {
                if (PlaceholderColor == value)
                    return;

                SetValue(PlaceholderColorProperty, value);
                OnPropertyChanged();
            }
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set
            {
                if (Equals(Keyboard, value))
                    return;

                SetValue(KeyboardProperty, value);
                OnPropertyChanged();
            }
        }

        public ReturnType ReturnType
        {
            get => (ReturnType)GetValue(ReturnTypeProperty);
            set
            {
                if (ReturnType == value)
                    return;

                SetValue(ReturnTypeProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand ReturnCommand
        {
            get => (ICommand)GetValue(ReturnCommandProperty);
            set
            {
                if (Equals(ReturnCommand, value))
                    return;

                SetValue(ReturnCommandProperty, value);
                OnPropertyChanged();
            }
        }
        public ImageSource RightIconSource
        {
            get => (ImageSource)GetValue(RightIconSourceProperty);
            set
            {
                if (Equals(RightIconSource, value))
                    return;

                SetValue(RightIconSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand RightIconCommand
        {
            get => (ICommand)GetValue(RightIconCommandProperty);
            set
            {
                if (Equals(RightIconCommand, value))
                    return;

                SetValue(RightIconCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public AutofillContentType AutofillContentType
        {
            get => (AutofillContentType)GetValue(AutofillContentTypeProperty);
            set
            {
                if (AutofillContentType == value)
                    return;

                SetValue(AutofillContentTypeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exposes the inner single-line control so callers can reach members this wrapper does not
        /// forward; Editor below does the same for the multi-line control.
        /// </summary>
        public CustomEntry Entry => _entry;

        public CustomEditor Editor => _editor;

        public string AcceptedCharacters
        {
            get => (string)GetValue(AcceptedCharactersProperty);
            set
            {
                if (string.Equals(AcceptedCharacters, value, StringComparison.Ordinal))
                    return;

                SetValue(AcceptedCharactersProperty, value);
                OnPropertyChanged();
            }
        }

        #endregion

        #region PropertyChanged Callbacks

        /// <summary>
        /// Copies the text into the label and hides the label container when the text is null or
        /// empty. A label of a single space still counts as text, so the container stays visible.
        /// </summary>
        private static void LabelTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;

            labelEntry.Label.Text = newValue?.ToString();

            labelEntry._labelContainer.IsVisible = !string.IsNullOrEmpty(labelEntry.Label.Text);
        }

        private static void LabelFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var validationEntry = (ValidationEntry)bindable;
            validationEntry.Label.FontFamily = newValue?.ToString();
        }

        private static void LabelHorizontalOptionsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var validationEntry = (ValidationEntry)bindable;
            validationEntry.Label.HorizontalOptions = (LayoutOptions)newValue;
        }

        /// <summary>
        /// A null value becomes "", so the message label never receives null.
        /// </summary>
        private static void ValidationTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;

            var validationText = newValue?.ToString() ?? "";

            labelEntry.ValidationLabel.Text = validationText;

            // Whitespace-only text counts as no message: "  " hides the label and restores the
            // normal borders, unlike the label text check above, which only tests for null or
            // empty.
            var showValidationItems = !string.IsNullOrWhiteSpace(validationText);
            labelEntry.ValidationLabel.IsVisible = showValidationItems;

            // Looked up each time a message is set, so a change to the resource shows up on the
            // next validation update.
            var validationColor = ColorUtility.GetFromResource("ValidationColor");
            // Both frames are recoloured even though only one is visible, so switching Multiline
            // while a message shows keeps the validation colour. When the message clears, the
            // current BorderColor is written back, which makes this the place that undoes the
            // validation colour.
            labelEntry._editorFrame.BorderColor = showValidationItems ? validationColor : labelEntry.BorderColor;
            labelEntry._entryFrame.BorderColor = showValidationItems ? validationColor : labelEntry.BorderColor;
        }

        /// <summary>
        /// Writes the same text into both inner controls, so the hidden one is already up to date
        /// when Multiline switches. Null becomes "", which means a null EntryText shows as an empty
        /// field.
        /// </summary>
        private static void EntryTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;
            var text = newValue?.ToString() ?? "";

            // Example: the user types "ab" into the entry, so EntryText becomes "ab" and this
            // runs. The entry already holds "ab". The editor is set to "ab", raises its own
            // TextChanged, and EditorTextChanged assigns "ab" to EntryText, where the equality
            // guard stops the loop.
            labelEntry._entry.Text = text;
            labelEntry._editor.Text = text;
        }

        /// <summary>
        /// Applied to the single-line entry only; the editor keeps its own setting.
        /// </summary>
        private static void IsTextPredictionEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;
            labelEntry._entry.IsTextPredictionEnabled = (bool)newValue;
        }

        /// <summary>
        /// Handles typing in the single-line entry. Assigning through the property setter, not
        /// SetValue, keeps the equality guard in the loop described above.
        /// </summary>
        private void EntryTextChanged(object sender, TextChangedEventArgs e)
        {
            EntryText = e.NewTextValue;
        }

        /// <summary>
        /// Same as the entry handler. Together they mean the last control to change its text
        /// decides EntryText.
        /// </summary>
        private void EditorTextChanged(object sender, TextChangedEventArgs e)
        {
            EntryText = e.NewTextValue;
        }

        /// <summary>
        /// Masks input only in the single-line entry; the editor has no matching setting here.
        /// </summary>
        private static void IsPasswordPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;
            labelEntry._entry.IsPassword = (bool)newValue;
        }

        /// <summary>
        /// Skips the change while the validation label is visible, so a new BorderColor never
        /// covers the validation colour. The value is not lost: ValidationTextPropertyChanged reads
        /// BorderColor again when the message clears.
        /// </summary>
        private static void BorderColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;

            // The null checks on the frames keep this from failing if it runs before the markup
            // children exist.
            if (labelEntry._entryFrame != null && labelEntry._editorFrame != null && !labelEntry.ValidationLabel.IsVisible)
            {
                labelEntry._editorFrame.BorderColor = (Color)newValue;
                labelEntry._entryFrame.BorderColor = (Color)newValue;
            }
        }

        private static void LabelColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;
            labelEntry.Label.TextColor = (Color)newValue;
        }

        /// <summary>
        /// Both controls get the colour, so the text looks the same after Multiline swaps frames.
        /// </summary>
        private static void EntryColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;
            labelEntry._entry.TextColor = (Color)newValue;
            labelEntry._editor.TextColor = (Color)newValue;
        }

        private static void EntryBackgroundColorPropertyChanged(BindableObject bindable, object oldValue,
            object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;

            // Shares the helper used by the constructor, so the initial default and later changes
            // follow the same path.
            labelEntry.SetEntryBackgroundColor((Color) newValue);
        }

        /// <summary>
        /// Applies one colour to both inner controls and skips any that are null, so a call made
        /// before the children exist does nothing instead of failing.
        /// </summary>
        private void SetEntryBackgroundColor(Color color)
        {
            if (_entry != null)
            {
                _entry.BackgroundColor = color;
            }

            if (_editor != null)
            {
                _editor.BackgroundColor = color;
            }
        }

        /// <summary>
        /// Only the single-line entry gets a clear button; the editor is not touched.
        /// </summary>
        private static void EnableClearEntryEffectPropertyChanged(BindableObject bindable, object oldValue,
            object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;

            // A value that is not a bool leaves the current clear-button setting unchanged.
            if (newValue is bool enable)
            {
                // True shows the clear button only while the user is editing; false hides it at
                // all times.
                labelEntry._entry.ClearButtonVisibility = enable ? ClearButtonVisibility.WhileEditing : ClearButtonVisibility.Never;
            }
        }

        /// <summary>
        /// Exactly one frame is visible after each change: for true the editor frame shows and the
        /// entry frame hides, and for false the reverse.
        /// </summary>
        private static void MultilinePropertyChanged(BindableObject bindable, object oldValue,
            object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;
            var newMultiline = (bool) newValue;
            
            labelEntry._entryFrame.IsVisible = !newMultiline;
            labelEntry._editorFrame.IsVisible = newMultiline;
        }

        /// <summary>
        /// Sent to both controls, so the hint stays the same in either mode.
        /// </summary>
        private static void PlaceholderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;

            labelEntry._entry.Placeholder = (string)newValue;
            labelEntry._editor.Placeholder = (string)newValue;
        }

        /// <summary>
        /// Sent to both controls, like the placeholder text above.
        /// </summary>
        private static void PlaceholderColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;

            labelEntry._entry.PlaceholderColor = (Color)newValue;
            labelEntry._editor.PlaceholderColor = (Color)newValue;

        }

        /// <summary>
        /// Sent to both controls, so the keyboard type follows the field whichever frame is
        /// visible.
        /// </summary>
        private static void KeyboardPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var labelEntry = (ValidationEntry)bindable;

            labelEntry._entry.Keyboard = (Keyboard)newValue;
            labelEntry._editor.Keyboard = (Keyboard)newValue;

        }

        /// <summary>
        /// Applied only to the single-line entry; the editor is not given a return key type here.
        /// </summary>
        private static void ReturnTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var validationEntry = (ValidationEntry)bindable;
            validationEntry._entry.ReturnType = (ReturnType)newValue;
        }
        
        /// <summary>
        /// Also given only to the entry, so the command is never reached from the multi-line
        /// editor.
        /// </summary>
        private static void ReturnCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var validationEntry = (ValidationEntry)bindable;
            validationEntry._entry.ReturnCommand = (ICommand)newValue;
        }

        /// <summary>
        /// Passed to the entry alone; the editor receives no character filter.
        /// </summary>
        private static void AcceptedCharactersPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var validationEntry = (ValidationEntry)bindable;
            validationEntry._entry.AcceptedCharacters = (string)newValue;
        }

        /// <summary>
        /// Set on the effect attached to the entry rather than on a control, and the editor has no
        /// such effect here.
        /// </summary>
        private static void AutofillContentTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var validationEntry = (ValidationEntry)bindable;
            validationEntry._entryEffect.Type = (AutofillContentType)newValue;
        }

        #endregion
        
        /// <summary>
        /// Forwards the focus change from the inner control to subscribers of FocusedEvent without
        /// changing the sender or the arguments.
        /// </summary>
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            FocusedEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Forwards the loss of focus from the inner control to subscribers of UnfocusedEvent in
        /// the same way.
        /// </summary>
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            UnfocusedEvent?.Invoke(sender, e);
        }
    }
}
