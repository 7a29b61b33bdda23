/*
 * A contract with one call, Commit. Each implementer decides what committing does.
 */
namespace ChartBuilder.XForms.Services
{
    public interface IAutofillManager
    {
        /// <summary>
        /// Registers the autofill preferences with the password manager
        /// on iOS.
        /// </summary>
        void Commit();
    }
}
