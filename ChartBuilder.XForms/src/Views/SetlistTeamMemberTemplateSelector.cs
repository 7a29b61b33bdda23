/*
 * Chooses the Xamarin.Forms template for each setlist team member item, using a separate template
 * for entries flagged IsMoreTeamMember.
 */
using ChartBuilder.Core.Domain;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public class SetlistTeamMemberTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TeamMemberTemplate { get; set; }
        public DataTemplate MoreTeamMembersTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any other item, including null or a non-SetlistTeamMember, gets TeamMemberTemplate.
            var result = TeamMemberTemplate;
            if (item is SetlistTeamMember setlistTeamMember && setlistTeamMember.IsMoreTeamMember)
            {
                result = MoreTeamMembersTemplate;
            }
            return result;
        }
    }
}
