// Stand-in for the app's backend: accounts, organizations, sessions, setlists, arrangements, annotations and requests, kept in memory (optionally in a JSON file).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ChartBuilder.Server
{
    /// <summary>
    /// An account's licenses. A new account has none and the server never adds one; a test may fill them in
    /// through Store.Current (under Store.Current.Lock).
    /// </summary>
    public class Subscription
    {
        public int ChartBuilderLicenseID { get; set; }
        public DateTime ChartBuilderDateExpiration { get; set; }
        public int IndividualSubscriptionID { get; set; }
        public DateTime IndividualDateInactive { get; set; }
        public int DralalioSubscriptionID { get; set; }
        public DateTime DralalioDateInactive { get; set; }
        public int RehearsalMixLicenseID { get; set; }
        public DateTime RehearsalMixDateExpiration { get; set; }
        public bool HasCloud { get; set; }
        public int CloudType { get; set; }
        public DateTime CloudDateExpiration { get; set; }

        static bool Active(int id, DateTime until) => id != 0 && until > DateTime.UtcNow;
        public bool HasIndividual => Active(IndividualSubscriptionID, IndividualDateInactive);
        public bool HasContent => Active(DralalioSubscriptionID, DralalioDateInactive) || HasIndividual;
        public bool HasApp => Active(ChartBuilderLicenseID, ChartBuilderDateExpiration) || HasIndividual;
        public bool HasRehearsalMix => Active(RehearsalMixLicenseID, RehearsalMixDateExpiration) || HasIndividual;
        public bool HasActiveCloud => HasCloud && CloudDateExpiration > DateTime.UtcNow;
    }

    public class User
    {
        public int ID { get; set; }
        public string UserName { get; set; }
        public string PasswordHash { get; set; }
        public string Salt { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public int DefaultCustomerID { get; set; }
        public Subscription Subscription { get; set; } = new Subscription();
        public List<int> PurchasedSongIDs { get; set; } = new List<int>();
        public List<CloudChart> CloudCharts { get; set; } = new List<CloudChart>();
        // An internal (staff) account sees the developer tools; set in the state file by hand, never by the server.
        public bool Internal { get; set; }
        public string Name => $"{FirstName} {LastName}".Trim();
    }

    public class CloudChart
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Key { get; set; }
        public decimal Bpm { get; set; }
        public string TimeSignature { get; set; }
        public int Version { get; set; } = 1;
        public DateTime DateCreation { get; set; }
        public List<string[]> Sections { get; set; } = new List<string[]>(); // title, chordPro
    }

    public class Organization
    {
        public int CustomerID { get; set; }
        public string Title { get; set; }
        public int OwnerUserID { get; set; }
        public bool Individual { get; set; }
    }

    public class Membership
    {
        public int UserAccessID { get; set; }
        public int CustomerID { get; set; }
        public int UserID { get; set; }
        public int RoleID { get; set; }
    }

    public class Session
    {
        public string Token { get; set; }
        public int UserID { get; set; }
        public int CustomerID { get; set; }
        public string DeviceIdentifier { get; set; }
    }

    public class ServiceTime
    {
        public int ID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class SetlistSong
    {
        public int ID { get; set; }
        public int ContentID { get; set; }
        public int ContentType { get; set; } = 28;
        public int KeyID { get; set; }
        public int TimeID { get; set; }
        public decimal Bpm { get; set; }
        public int ChartLanguageID { get; set; }
        public int Order { get; set; }
        public int ArrangementID { get; set; }
        public int ArrangementVersion { get; set; }
        public List<SetlistSection> Sections { get; set; } = new List<SetlistSection>();
    }

    public class SetlistSection
    {
        public int SetlistSongSectionID { get; set; }
        public int SongSectionID { get; set; }
        public int SectionID { get; set; }
        public int Order { get; set; }
    }

    public class Setlist
    {
        public int ID { get; set; }
        public int CustomerID { get; set; }
        public int CreatedBy { get; set; }
        public string Title { get; set; }
        public DateTime Date { get; set; }
        public string Tag { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public int Version { get; set; } = 1;
        public bool Pinned { get; set; }
        public bool Projected { get; set; }
        public bool Streamed { get; set; }
        public int ServiceTypeID { get; set; }
        public bool IsDemo { get; set; }
        public List<ServiceTime> Times { get; set; } = new List<ServiceTime>();
        public List<SetlistSong> Songs { get; set; } = new List<SetlistSong>();
        public List<int> People { get; set; } = new List<int>(); // userAccessIDs
        public List<DateTime> Notified { get; set; } = new List<DateTime>();
    }

    public class Arrangement
    {
        public int ID { get; set; }
        public int CustomerID { get; set; }
        public int LibraryID { get; set; }
        public string Title { get; set; }
        public int Version { get; set; }
        public List<SetlistSection> Sections { get; set; } = new List<SetlistSection>(); // SetlistSongSectionID holds the arrangementSectionID
    }

    public class Annotation
    {
        public int ID { get; set; }
        public int UserID { get; set; }
        public int ContentID { get; set; }
        public int ChartLanguageID { get; set; }
        public int ContentType { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public int Version { get; set; }
    }

    public class Request
    {
        public string Kind { get; set; }
        public int UserID { get; set; }
        public int SongID { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }
    }

    public class StoreData
    {
        public int NextID { get; set; } = 100;
        public List<User> Users { get; set; } = new List<User>();
        public List<Organization> Organizations { get; set; } = new List<Organization>();
        public List<Membership> Memberships { get; set; } = new List<Membership>();
        public List<Session> Sessions { get; set; } = new List<Session>();
        public List<Setlist> Setlists { get; set; } = new List<Setlist>();
        public List<Arrangement> Arrangements { get; set; } = new List<Arrangement>();
        public List<Annotation> Annotations { get; set; } = new List<Annotation>();
        public List<Request> Requests { get; set; } = new List<Request>();
        public int DeviceSetlistID { get; set; }
    }

    public class Store
    {
        public static Store Current { get; private set; }

        public StoreData Data { get; private set; } = new StoreData();
        public readonly object Lock = new object();
        readonly string _file;

        public Store(string dataFolder)
        {
            if (!string.IsNullOrEmpty(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
                _file = Path.Combine(dataFolder, "state.json");
                if (File.Exists(_file))
                    Data = JsonSerializer.Deserialize<StoreData>(File.ReadAllText(_file));
            }
            Current = this;
        }

        public int NewID() => ++Data.NextID;

        public void Save()
        {
            if (_file != null)
                File.WriteAllText(_file, JsonSerializer.Serialize(Data));
        }

        public User FindUser(string name) =>
            Data.Users.FirstOrDefault(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase)
                                        || string.Equals(u.Email, name, StringComparison.OrdinalIgnoreCase));

        public static string Hash(string password, string salt) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password)));

        public User AddUser(string userName, string password, string firstName, string lastName, string email)
        {
            var salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            var user = new User
            {
                ID = NewID(), UserName = userName, Salt = salt, PasswordHash = Hash(password, salt),
                FirstName = firstName, LastName = lastName, Email = email
            };
            Data.Users.Add(user);
            return user;
        }

        public Organization AddOrganization(User owner, string title, bool individual)
        {
            var org = new Organization { CustomerID = NewID(), Title = title, OwnerUserID = owner.ID, Individual = individual };
            Data.Organizations.Add(org);
            Data.Memberships.Add(new Membership { UserAccessID = NewID(), CustomerID = org.CustomerID, UserID = owner.ID, RoleID = 1 });
            owner.DefaultCustomerID = org.CustomerID;
            return org;
        }

        public Session NewSession(User user, string device)
        {
            var customerID = Membership(user.ID, user.DefaultCustomerID) != null ? user.DefaultCustomerID
                : Data.Memberships.FirstOrDefault(m => m.UserID == user.ID)?.CustomerID ?? 0;
            var session = new Session
            {
                Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant(),
                UserID = user.ID, CustomerID = customerID, DeviceIdentifier = device
            };
            Data.Sessions.Add(session);
            return session;
        }

        public Session FindSession(string token) =>
            string.IsNullOrEmpty(token) ? null : Data.Sessions.FirstOrDefault(s => s.Token == token);

        public User UserByID(int id) => Data.Users.FirstOrDefault(u => u.ID == id);
        public Organization Org(int customerID) => Data.Organizations.FirstOrDefault(o => o.CustomerID == customerID);
        public Membership Membership(int userID, int customerID) =>
            Data.Memberships.FirstOrDefault(m => m.UserID == userID && m.CustomerID == customerID);

        public Setlist FindSetlist(int id, int customerID) =>
            Data.Setlists.FirstOrDefault(s => s.ID == id && (s.CustomerID == customerID || s.IsDemo));

        public Setlist DemoSetlist() => Data.Setlists.First(s => s.IsDemo);

        /// <summary>
        /// Gives new IDs to songs and sections that carry none (zero or the client's negative temporary IDs),
        /// and fills songs sent without sections with the song's own sections in order.
        /// </summary>
        public void AssignIDs(Setlist setlist, Catalog catalog)
        {
            foreach (var song in setlist.Songs)
            {
                if (song.ID <= 0)
                    song.ID = NewID();
                if (song.Sections.Count == 0)
                    song.Sections = catalog.DefaultSections(song.ContentID, song.ContentType);
                foreach (var section in song.Sections.Where(s => s.SetlistSongSectionID <= 0))
                    section.SetlistSongSectionID = NewID();
            }
        }

        /// <summary>
        /// The setlist the stand-in playback device plays: the one discovery last chose, else the demo setlist.
        /// </summary>
        public Setlist DeviceSetlist() =>
            Data.Setlists.FirstOrDefault(s => s.ID == Data.DeviceSetlistID) ?? DemoSetlist();
    }
}
