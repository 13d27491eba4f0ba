using System.Linq;

namespace FireFormInterfaces.Forms2023
{
    /// <summary>
    /// Writes the last address line: "City, ST 12345", followed by ", Country" when a country
    /// other than "US" is set. Empty parts and their separators are left out.
    /// </summary>
    public class CityStateZipCountryFormatter
    {
        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Country { get; set; }

        public string Format()
        {
            string stateZip = JoinFilled(" ", State, Zip);
            string country = Country == "US" ? null : Country;
            return JoinFilled(", ", City, stateZip, country);
        }

        private static string JoinFilled(string separator, params string[] parts)
        {
            return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }
    }
}
