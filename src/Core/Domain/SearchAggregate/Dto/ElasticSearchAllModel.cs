/*
 * Holds one search hit of any entity kind with its display fields, and rewrites stored links on
 * read so callers get site-relative paths.
 */
namespace Core.Domain.SearchAggregate.Dto
{
    public class ElasticSearchAllModel
    {
        /// <summary>
        /// Backing fields for OwnerLink and Link; they keep the value exactly as set, and only the
        /// getters strip the prefix.
        /// </summary>
        string ownerLink;
        string link;
        /// <summary>
        /// Starts at 10, the floor that the Score setter enforces.
        /// </summary>
        private int score = 10;
        public ElasticSearchAllModel()
        {
        }

        public long EntityId { get; set; }
        public string Id { get; set; }
        public string TitleFa { get; set; }
        public string TitleEn { get; set; }
        public string Keywords { get; set; }
        public string Similarity { get; set; }
        public string Subtitle { get; set; }
        public string PictureUrl { get; set; }
        public DateTime? RegistrationDate { get; set; }
        public DateTime? Date { get; set; }
        public string CEO { get; set; }
        public string CEOLink { get; set; }
        public string Description { get; set; }
        public string Tagline { get; set; }
        public string PlaceOfIssue { get; set; }
        public string Owner { get; set; }
        public string OwnerLink
        {
            get
            {
                if (ownerLink == null) return "";
                // Removes every occurrence of the fixed site prefix, so a full link on that site
                // comes back as just its path; null reads as an empty string.
                return ownerLink.Replace("https://portal.example", "");
            }
            set { ownerLink = value; }
        }
        public int Views { get; set; }
        public int CompanyCount { get; set; }
        public string Link
        {
            get
            {
                if (link == null) return "";
                // Same rule as OwnerLink: null gives an empty string, and the site prefix is
                // stripped.
                return link.Replace("https://portal.example", "");
            }
            set { link = value; }
        }
        public int EntityCount { get; set; }
        public GeoLocation Location { get; set; }
        public Type EntityType { get; set; }
        /// <summary>
        /// The numbers are explicit and have gaps (no 5, none from 7 to 14), so any casting to or
        /// from int relies on these exact values.
        /// </summary>
        public enum Type
        {
            company = 1,
            person = 2,
            news = 3,
            intellectual_property = 4,
            product = 6,
            favoriteList = 15
        }

        public int? Score
        {
            get { return score; }
            set
            {
                // Null and values under 10 are ignored without error: setting 7 keeps the current
                // value and setting 25 stores 25, so Score never reads below 10.
                if (!value.HasValue || value < 10) return;
                score = value.Value;
            }
        }

        /// <summary>
        /// Immutable point: lat and lon are fixed at construction.
        /// </summary>
        public class GeoLocation
        {
            public double lat { get; }
            public double lon { get; }
            public GeoLocation(double latitude, double longitude)
            {
                lat = latitude;
                lon = longitude;
            }

        }
    }
}
