/*
 * Answers first-launch questions and sets named boolean launch flags.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IFirstLaunchService
    {
        bool IsFirstTimeLaunchingApp();
        bool ShouldShowFirstLaunchExperience();
        void SetLaunchFlag(string flagKey, bool value);
    }
}
