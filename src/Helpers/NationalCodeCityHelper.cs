/*
 * Finds the birth city for a national code using its first three digits as the key.
 */
namespace Valmedex.Corelib.Helpers
{
    public static class NationalCodeCityHelper
    {
        public static string GetNationalCodeBornCity(long id)
        {
            // Pads to ten digits, so 12345678 becomes "0012345678". Its prefix "001" parses to 1,
            // and 1 is looked up in NationalCodes. The same index picks the city, and a miss
            // returns an empty string.
            string nationalId = id.ToString("0000000000");
            var foundedCityNationalCodeIndex = System.Array.IndexOf(IranNationalCodeCities.NationalCodes, int.Parse(nationalId.Substring(0, 3)));
            if (foundedCityNationalCodeIndex == -1)
            {
                return string.Empty;
            }
            return IranNationalCodeCities.Cities[foundedCityNationalCodeIndex];
        }
    }
}
