/*
 * Converts a byte count to megabytes as text.
 */
namespace Valmedex.Corelib.Extensions;

public static class DoubleExtensions
{
    public static string GetSizeFileToMegaBayt(this double size)
    {
        // Uses decimal megabytes: 1234567 / 1000000 = 1.234567, shown as "1.23"; "0.##" drops
        // trailing zeros, so 2000000 gives "2".
        var answer = size / 1000000;
        return answer.ToString("0.##");
    }
}
