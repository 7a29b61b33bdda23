/*
 * An organization whose ID, title and image URL are set only through the constructor; OwnerUserID
 * and IsDefault stay settable afterward.
 */
namespace ChartBuilder.Core.Domain
{
    public class Organization
    {
        public Organization(int id, string title, string imageUrl, int ownerUserID)
        {
            ID = id;
            Title = title;
            ImageUrl = imageUrl;
            OwnerUserID = ownerUserID;
        }
        public int ID { get; }
        public string Title { get; }
        public string ImageUrl { get; }
        public int OwnerUserID { get; set; }
        public bool IsDefault { get; set; }
    }
}
