/*
 * Two platform effects tune the Android text input behind Forms entries once they are attached.
 * The keyboard effect reaches through a ValidationEntry to its inner entry's CustomEntryRenderer
 * and, when the shared effect asks for the default keyboard, sets that native control's input type
 * to match. The autofill effect, on API 26 and later, marks the attached EditText as important for
 * autofill with a hint chosen from the shared effect's type. On detach it restores automatic
 * importance and clears the hints.
 */
using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;
using static Android.Text.InputTypes;
using XCore = Xamarin.Forms.Platform.Android;
using CEffects = ChartBuilder.XForms.Effects;
using CDroidControls = ChartBuilder.XForms.Droid.Controls.CustomEntryRenderer;
using CControls = ChartBuilder.XForms.Controls;
using static ChartBuilder.Core.Enum;

namespace ChartBuilder.XForms.Droid.Effects
{
    internal class ValidationEntryKeyboardEffect : XCore.PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Element is CControls.ValidationEntry validationEntry)
            {
                // The native control belongs to the inner entry's renderer, not to this effect's
                // Control, so the input type is set there; if that renderer is not the custom
                // type, nothing changes.
                if (validationEntry.Entry.GetRenderer() is CDroidControls renderer)
                {
                    var validationEvent = (Element.Effects.FirstOrDefault(e => e is CEffects.ValidationEntryKeyboardEffect)) as CEffects.ValidationEntryKeyboardEffect;

                    // Only the Default keyboard type is applied; any other value, or no matching
                    // shared effect, leaves the input type as it was.
                    if (validationEvent?.Keyboard == CEffects.ValidationEntryKeyboardEffect.KeyboardType.Default)
                    {
                        renderer.Control.InputType = Xamarin.Forms.Keyboard.Default.ToInputType();
                    }
                }
            }
        }

        protected override void OnDetached()
        {
        }
    }

    public class AutofillEffect : XCore.PlatformEffect
    {
        protected override void OnAttached()
        {
            var effect = (Element.Effects.FirstOrDefault(e => e is CEffects.AutofillEffect)) as CEffects.AutofillEffect;
            // Autofill calls exist from API 26 on; below that, or with no matching shared effect,
            // the control is left untouched.
            if (effect == null || (int)Android.OS.Build.VERSION.SdkInt < 26)
            {
                return;
            }

            if (Control is Android.Widget.EditText editText)
            {
                editText.ImportantForAutofill = Android.Views.ImportantForAutofill.Yes;
                switch (effect.Type)
                {
                    case AutofillContentType.None:
                        // None clears the hints while the field stays marked important for
                        // autofill.
                        editText.SetAutofillHints(null);
                        break;
                    case AutofillContentType.Username:
                        editText.SetAutofillHints("username");
                        break;
                    case AutofillContentType.Password:
                        editText.SetAutofillHints("password");
                        break;
                }
            }
        }

        protected override void OnDetached()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt < 26)
            {
                return;
            }

            if (Control is Android.Widget.EditText editText)
            {
                editText.ImportantForAutofill = Android.Views.ImportantForAutofill.Auto;
                editText.SetAutofillHints(null);
            }
        }
    }
}
