using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Text;

namespace Valmedex.Corelib.Helpers
{
    public static class UniqueCodeGenerator
    {
        public static string Generate(int length)
        {
            // Shuffles a pool of 62 distinct characters (A–Z, a–z, 0–9) by random Guid keys and
            // takes the first length of them. No character repeats within a code, any length above
            // 62 yields 62 characters, and 0 or a negative length yields "".
            var numbers = Enumerable.Range(65, 26).Select(e => ((char)e).ToString()).Concat(Enumerable.Range(97, 26).Select(e => ((char)e).ToString())).Concat(Enumerable.Range(0, 10).Select(e => e.ToString()))
            .OrderBy(e => Guid.NewGuid()).Take(length);
            var strbuilder = new StringBuilder();
            numbers.ToList().ForEach(e =>
            {
                strbuilder.Append(e);
            });
            return strbuilder.ToString();
        }

        /// <summary>
        /// Builds yyMMddHHmmss from the local time in the Persian calendar. For example, 1403/05/09
        /// 14:07:03 gives "030509140703", parsed as 30509140703 because the leading zero is
        /// dropped. Each call first waits one second, so calls made one after another never share a
        /// value.
        /// </summary>
        public static long GenerateEmployeeId()
        {
            Task.Delay(1000).Wait();
            PersianCalendar persianCalendar = new PersianCalendar();
            var DateTimeNow = DateTime.Now;
            var year = (persianCalendar.GetYear(DateTimeNow) % 100).ToString("00");
            var month = persianCalendar.GetMonth(DateTimeNow).ToString("00");
            var day = persianCalendar.GetDayOfMonth(DateTimeNow).ToString("00");
            var hour = persianCalendar.GetHour(DateTimeNow).ToString("00");
            var minute = persianCalendar.GetMinute(DateTimeNow).ToString("00");
            var second = persianCalendar.GetSecond(DateTimeNow).ToString("00");
            var date = $"{year}{month}{day}{hour}{minute}{second}";

            return long.Parse(date);
        }
    }

}
