using System.Collections.Generic;

namespace ChartBuilder.XForms.Pages
{
    public class SurveyPageNavigationArgs
    {
        public SurveyPageNavigationArgs(string firstName, string lastName, string email, string password)
        {
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            Password = password;
        }

        public string FirstName { get; }
        public string LastName { get; }
        public string Email { get; }
        public string Password { get; }

        public Dictionary<string, string> ToNavigationArgs()
        {
            return new Dictionary<string, string>()
            {
                { nameof(FirstName), FirstName },
                { nameof(LastName), LastName },
                { nameof(Email), Email },
                { nameof(Password), Password }
            };
        }
    }
}
