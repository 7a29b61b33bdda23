/*
 * Redraws annotations on the matching half of a section when asked to by a message. The
 * constructor registers with the app-wide messenger, and Dispose removes that registration. The
 * handler searches the children of both the left and right stack layouts for a child whose binding
 * context is a partial section with the same ID and top/bottom flag as the message. It then
 * invalidates only that view's annotations canvas.
 */
using ChartBuilder.Core;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Utility;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using System.Linq;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class PagedChartPageView : ContentView
    {
        public PagedChartPageView()
        {
            InitializeComponent();


            App.Messenger.Register<DrawOnCorrespondingPartialSectionMessage>(this, HandleDrawOnCorrespondingPartialSectionMessage);

        }

        public void Dispose()
        {
            App.Messenger.Unregister<DrawOnCorrespondingPartialSectionMessage>(this);
        }

        private void HandleDrawOnCorrespondingPartialSectionMessage(DrawOnCorrespondingPartialSectionMessage message)
        {
            // Union merges both columns into one sequence, so a match can sit in either column.
            // The first match is cast to SectionView, so a matching child of any other type would
            // throw.
            SectionView correspondingView = (SectionView)stackLeftLayout.Children.Union(stackRightLayout.Children)
                                        .FirstOrDefault(x =>
                                                        {
                                                            // The ID alone is not enough, because the top and
                                                            // bottom parts of one section share it. Checking
                                                            // IsTopOfSection picks out one of them.
                                                            if (x.BindingContext is FormsPartialMeasuredSection partialSection && partialSection.ID == message.SectionID
                                                            && partialSection.IsTopOfSection == message.IsTopOfSection)
                                                            {
                                                                return true;
                                                            }
                                                            return false;
                                                        });
            // When no child matches, correspondingView is null and nothing is redrawn.
            correspondingView?.InvalidateAnnotationsCanvas();
        }

    }
}
