namespace ChartBuilder.Core.ViewModel.Validators
{
    public interface IHelpAndSupportViewModel
    {
        string IssueText { get; }
    }
}
