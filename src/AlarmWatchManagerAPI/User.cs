/*
 * User accounts and their access rights. Each User has an id, credentials, one
 * AlarmWatchPermission level and settings that lead to its station's client listener list.
 * Permission checks compare enum values, so the declared order of AlarmWatchPermission is the
 * rule.
 */
using System;
using System.Collections.Generic;
using SelvoVan.AEObjects;

namespace SelvoVan.AlarmWatchManagerAPI
{
    /// <summary>
    /// Access levels, lowest first; a level holds those below it.
    /// </summary>
    public enum AlarmWatchPermission
    {
        /// <summary>
        /// Station is 0 and Administrator is 1; HasAlarmWatchPermission compares these numbers, so
        /// inserting or reordering members changes who passes.
        /// </summary>
        Station,
        Administrator
    }

    public enum UserStatus
    {
        Unspecified,
        UserValidated,
        UserValidatedCreateInitialSuperUser,
        UserNotFound,
        PasswordInvalid,
        InvalidAccessPermissionLevel,
        RequiredUsernameNotGiven
    }

    public class UserCredentials
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public bool IgnoreCredentials { get; set; }
    }

    public interface IUser
    {
        string UserName { get; }

        string Password { get; }

        bool HasAlarmWatchPermission(AlarmWatchPermission requiredPermission);
    }

    public class User : IUser, IUniqueObject
    {
        public User()
        {
            // Each new User gets a fresh id. When XmlSerializer reads a User, it runs this
            // constructor first and then overwrites the id if the XML holds one.
            UniqueId = Guid.NewGuid();
            // Creating the settings chain here keeps ApplicationSettings and AlarmWatchStation
            // non-null for a newly built User, which GetListeners relies on.
            ApplicationSettings = new ApplicationSettings();
        }

        public User(string userName, string password, AlarmWatchPermission alarmWatchPermissions)
            : this()
        {
            UserName = userName;
            Password = password;
            AlarmWatchPermissions = alarmWatchPermissions;
        }

        public Guid UniqueId { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public AlarmWatchPermission AlarmWatchPermissions { get; set; }

        public ApplicationSettings ApplicationSettings { get; set; }

        public static bool HasAlarmWatchPermission(AlarmWatchPermission alarmWatchPermissions, AlarmWatchPermission requiredPermission)
        {
            // For example, an Administrator asking for Station gives 1 >= 0, which is true, while
            // a Station user asking for Administrator gives 0 >= 1, which is false.
            return alarmWatchPermissions >= requiredPermission;
        }

        public bool HasAlarmWatchPermission(AlarmWatchPermission requiredPermission)
        {
            return HasAlarmWatchPermission(AlarmWatchPermissions, requiredPermission);
        }

        /// <summary>
        /// The client listeners of the user's station.
        /// </summary>
        public List<ClientListener> GetListeners()
        {
            // This returns the stored list itself, so changes the caller makes to it change the
            // user's listeners.
            return ApplicationSettings.AlarmWatchStation.ClientListeners;
        }

        public void UpdateListenerConfiguration(List<ClientListener> clientListeners)
        {
            // This replaces the list reference, so the passed list becomes the user's own.
            ApplicationSettings.AlarmWatchStation.ClientListeners = clientListeners;
        }
    }

    public class ApplicationSettings
    {
        public ApplicationSettings()
        {
            AlarmWatchStation = new AlarmWatchStation();
        }

        public AlarmWatchStation AlarmWatchStation { get; set; }
    }

    public class AlarmWatchStation
    {
        public AlarmWatchStation()
        {
            ClientListeners = new List<ClientListener>();
        }

        public List<ClientListener> ClientListeners { get; set; }
    }

    /// <summary>
    /// Names by UniqueId the AWPI client that a station listens to.
    /// </summary>
    public class ClientListener
    {
        public Guid UniqueId { get; set; }
    }
}
