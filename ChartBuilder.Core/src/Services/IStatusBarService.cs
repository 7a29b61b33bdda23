using System;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Services
{
    public interface IStatusBarService
    {
        float StatusBarPadding { get; }
        void HideStatusBar();
        void ShowStatusBar();
        void UpdateTheme(ApplicationTheme theme = ApplicationTheme.System);
    }
}
