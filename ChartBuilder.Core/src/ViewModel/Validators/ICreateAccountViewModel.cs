namespace ChartBuilder.Core.ViewModel.Validators
{
    public interface ICreateAccountViewModel
    {
        string FirstName { get; }
        string LastName { get; }
        string Email { get; }
        string Password { get; }
        string ConfirmPassword { get; }
        bool AcceptsTerms { get; }
    }
}
