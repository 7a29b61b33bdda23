/*
 * Holds one team member of a setlist as bindable properties and shows the member's role as
 * translated text. The role is stored as RoleID. UserRole has no backing field and is recomputed
 * from RoleID on each read, which is why the RoleID setter also raises a notification for
 * UserRole. Every setter uses SetProperty, which raises PropertyChanged only when the value
 * actually changes.
 */
using ChartBuilder.Core.Enum;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ChartBuilder.Core.Domain
{
    public class SetlistPerson
        : INotifyPropertyChanged
    {
        int _id;
        int _roleId;
        bool _isAdmin;
        string _name;
        string _firstName;
        string _avatarUrl;
        bool _isViewer;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        
        public int ID
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        
        /// <summary>
        /// When RoleID changes, views bound to UserRole are told as well, since its text depends on
        /// RoleID; setting the same ID again raises neither notification.
        /// </summary>
        public int RoleID
        {
            get => _roleId;
            set
            {
                if (SetProperty(ref _roleId, value))
                {
                    RaisePropertyChanged(nameof(UserRole));
                    return;
                }
            }
        }

        
        public bool IsAdmin
        {
            get => _isAdmin;
            set => SetProperty(ref _isAdmin, value);
        }

        
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        
        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        
        public string AvatarURL
        {
            get => _avatarUrl;
            set => SetProperty(ref _avatarUrl, value);
        }

        
        public bool IsViewer
        {
            get => _isViewer;
            set => SetProperty(ref _isViewer, value);
        }

        
        public string UserRole
        {
            get => ResolveUserRole();
        }

        /// <summary>
        /// Casts RoleID to the UserRole enum and returns its ToTranslatedText result. An int with
        /// no named UserRole member still casts, because C# does not check enum casts. Any
        /// exception from the cast is logged with the offending RoleID and rethrown, so reading
        /// UserRole can throw to the caller.
        /// </summary>
        string ResolveUserRole()
        {
            UserRole role;

            try
            {
                role = (UserRole)RoleID;
            }
            catch (Exception e)
            {
                App.Logger(nameof(SetlistPerson), nameof(ResolveUserRole)).Error(e, $"Unable to cast {RoleID} to user role");
                throw;
            }

            return role.ToTranslatedText();
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
