/*
 * Turns integers into display forms: a bucket for a view count, and Persian number words. ToText
 * walks the decimal digits from left to right and picks a word table by each digit's place. It
 * joins the parts with a connector and trims that connector when a zero ends a group. A flag
 * carries a tens digit of 1 over to the next digit so that teens use their own words.
 */
namespace Valmedex.Corelib.Extensions;

public static class IntExtensions
{
    /// <summary>
    /// Lower bounds are inclusive: 50 gives FiftyToOneHundred, 299 gives OneHundredToThreeHundreds
    /// and 1000 gives MoreThanOneThousand. Negative counts fall into LessThanFifty.
    /// </summary>
    public static EntityViewsCount GetEntityViewsSymbol(this int viewsCount)
    {
        if (viewsCount < 50)
            return EntityViewsCount.LessThanFifty;
        if (viewsCount >= 50 && viewsCount < 100)
            return EntityViewsCount.FiftyToOneHundred;
        if (viewsCount >= 100 && viewsCount < 300)
            return EntityViewsCount.OneHundredToThreeHundreds;
        if (viewsCount >= 300 && viewsCount < 1000)
            return EntityViewsCount.ThreeHundredsToOneThousand;
        if (viewsCount >= 1000)
            return EntityViewsCount.MoreThanOneThousand;
        throw new ArgumentOutOfRangeException("views count is out of range : " + viewsCount);
    }
    public static string ToText(this int digit)
    {
        var digitString = digit.ToString();
        var len = digitString.Length;

        string[] yekan = { "-", "یک", "دو", "سه", "چهار", "پنج", "شش", "هفت", "هشت", "نه" };
        string[] dahgan = { "ده", "یازده", "دوازده", "سیزده", "چهارده", "پانزده", "شانزده", "هفده", "هجده", "نوزده" };
        string[] dahgan2 = { "-", "ده", "بیست", "سی", "چهل", "پنجاه", "شصت", "هفتاد", "هشتاد", "نود" };
        string[] sadgan = { "-", "یک صد", "دویست", "سیصد", "چهارصد", "پانصد", "ششصد", "هفتصد", "هشتصد", "نهصد" };
        string strres = string.Empty;
        var isNumberBeteen10To19Hezar = false;

        for (var i = 0; i < len; i++)
        {
            var numStr = digitString[i].ToString();
            // len - i is the place of the current digit, from 1 for units up to 7 for millions.
            switch (len - i)
            {
                case 7:
                    if (numStr != "0")
                        strres += yekan[Convert.ToInt32(numStr)] + " میلیون و ";
                    else
                        strres = strres.TrimEnd('و', ' ');
                    break;

                case 6:
                    if (numStr != "0")
                        strres += sadgan[Convert.ToInt32(numStr)] + " و ";
                    break;

                case 5:
                    // A 1 in the ten-thousands place adds nothing yet. The flag makes case 4 take
                    // the teen word instead, so 15000 gives the word at dahgan[5] followed by the
                    // thousand word.
                    if (numStr == "1")
                        isNumberBeteen10To19Hezar = true;
                    else if (numStr != "0")
                        strres += dahgan2[Convert.ToInt32(numStr)] + " و ";
                    break;

                case 4:
                    if (isNumberBeteen10To19Hezar)
                    {
                        strres += dahgan[Convert.ToInt32(numStr)] + " هزار و ";
                        isNumberBeteen10To19Hezar = false;
                    }
                    else if (numStr != "0")
                        strres += yekan[Convert.ToInt32(numStr)] + " هزار و ";
                    else if (digit / 1000 % 1000 != 0)
                        strres = strres.TrimEnd('و', ' ') + " هزار و ";
                    break;

                case 3:
                    if (numStr != "0")
                        strres += sadgan[Convert.ToInt32(numStr)] + " و ";
                    break;

                case 2:
                    if (numStr == "1")
                        isNumberBeteen10To19Hezar = true;
                    else if (numStr != "0")
                        strres += dahgan2[Convert.ToInt32(numStr)] + " و ";
                    break;

                case 1:
                    if (isNumberBeteen10To19Hezar)
                    {
                        strres += dahgan[Convert.ToInt32(numStr)];
                        isNumberBeteen10To19Hezar = false;
                    }
                    else if (numStr != "0")
                        strres += yekan[Convert.ToInt32(numStr)];
                    else
                        strres = strres.TrimEnd('و', ' ');
                    break;
            }
        }

        return strres;
    }

}
