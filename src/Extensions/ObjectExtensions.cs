/*
 * Conversions on arbitrary objects: price formatting with thousands separators, mapping properties
 * to a dictionary through TypeDescriptor, UTF-8 JSON serialization in both directions, and a check
 * for numeric types. Phone masking and picture URL building follow as separate static classes, and
 * each of them branches on the shape of the input string.
 */
using System.ComponentModel;
using System.Reflection;
using System.Text.Json;
using System.Text;

namespace Valmedex.Corelib.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    ///  Must be EN input
    /// </summary>
    public static string ToPrice(this object dec)
    {
        if (dec == "" || dec == null) dec = 0;

        string num = dec.ToString();

        bool negative = false;
        // The sign is removed before grouping and appended at the end, so -12.5 comes out as
        // 12.5-.
        if (num.Contains("-"))
        {
            num = num.Replace("-", "");
            negative = true;
        }

        // Only a whole ".0000" fraction is dropped; "1.00005" keeps its point.
        if (num.EndsWith(".0000"))
            num = num[..^".0000".Length];
        if (!num.Contains("."))
            num += ".00";

        string[] splitted = num.Split('.');
        // The fraction is cut to two digits, not rounded. An exact 00 becomes empty, so the point
        // is dropped: 5.00 gives 5 and 3.456 gives 3.45. A one-digit fraction such as .5 is kept.
        if (splitted[1].Length >= 2)
        {
            splitted[1] = splitted[1].Substring(0, 2);
            splitted[1] = splitted[1].Replace("00", "");
        }

        string result = null;
        int i = 0;

        // The leading group takes Length % 3 digits, and each further three digits follow a comma:
        // 1234567 gives 1, then ,234 and ,567. When the length is a multiple of three, every group
        // gets a trailing comma, and the last one is cut off afterwards.
        if (splitted[0].Length % 3 >= 1)
        {
            result = splitted[0].Substring(0, splitted[0].Length % 3);
            for (i = 0; i <= splitted[0].Length / 3 - 1; i++)
            {
                result = result + "," + splitted[0].Substring(splitted[0].Length % 3 + (i) * 3, 3);
            }
        }
        else
        {
            for (i = 0; i <= splitted[0].Length / 3 - 1; i++)
            {
                result = result + splitted[0].Substring(splitted[0].Length % 3 + (i) * 3, 3) + ",";
            }
            result = result.Substring(0, result.Length - 1);
        }

        if (splitted[1].Length > 0)
        {
            return negative ? result + "." + splitted[1] + "-" : result + "." + splitted[1];
        }
        else
        {
            return negative ? result + "-" : result;
        }
    }
    public static IDictionary<string, object> ToDictionary(this object source)
            => source.ToDictionary<object>();

    /// <summary>
    /// Only properties whose current value is a T are added, so null values and values of other
    /// types are skipped. A null source throws NullReferenceException.
    /// </summary>
    public static IDictionary<string, T> ToDictionary<T>(this object source)
    {
        if (source == null)
            ThrowExceptionWhenSourceArgumentIsNull();

        var dictionary = new Dictionary<string, T>();
        foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(source))
        {
            var propertyValue = property.GetValue(source);
            if (IsOfType<T>(propertyValue))
                dictionary.Add(property.Name, (T)propertyValue);
        }
        return dictionary;
    }

    /// <summary>
    /// Unlike Serialize, a null source throws here instead of returning null.
    /// </summary>
    public static byte[] ToByteArray(this object source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        return JsonSerializer.SerializeToUtf8Bytes(source);
    }

    private static bool IsOfType<T>(object value)
    {
        return value is T;
    }

    private static void ThrowExceptionWhenSourceArgumentIsNull()
    {
        throw new NullReferenceException("Unable to convert anonymous object to a dictionary. The source anonymous object is null.");
    }

    public static byte[] Serialize<T>(this T obj)
    {
        if (obj == null)
        {
            return null;
        }
        var json = JsonSerializer.Serialize(obj);
        return Encoding.UTF8.GetBytes(json);
    }

    /// <summary>
    /// Expects UTF-8 JSON bytes, such as Serialize produces.
    /// </summary>
    public static T DeSerialize<T>(this byte[] arrBytes)
    {
        var encodedString = Encoding.UTF8.GetString(arrBytes);
        return JsonSerializer.Deserialize<T>(encodedString);

    }

    /// <summary>
    /// True only for boxed built-in integral and floating-point types and decimal. Char, bool and
    /// numeric strings give false.
    /// </summary>
    public static bool IsNumber(this object value)
    {
        return value is sbyte
                || value is byte
                || value is short
                || value is ushort
                || value is int
                || value is uint
                || value is long
                || value is ulong
                || value is float
                || value is double
                || value is decimal;
    }
}

public static class PhoneExtensions
{
    /// <summary>
    /// Keeps the first four characters and everything from index 8, and puts four asterisks in
    /// place of characters 4 to 7, so the length is unchanged: 0912345678 gives 0912****78. Inputs
    /// shorter than 8 come back unchanged.
    /// </summary>
    public static string MaskPhoneNumber(string phoneNumber)
    {
        if (!string.IsNullOrEmpty(phoneNumber) && phoneNumber.Length >= 8)
        {
            return phoneNumber.Substring(0, 4) + "****" + phoneNumber.Substring(8);
        }
        return phoneNumber;
    }
}
public static class Picture
{
    /// <summary>
    /// Null or empty gives a fixed default image URL, and strings starting with http are returned
    /// as they are. A leading slash gets the CDN prefix, and anything else is treated as a file
    /// name under the person image storage.
    /// </summary>
    public static string PersonPicture(this string picture)
    {
        if (picture == null || picture == "")
            return "https://person-images.storage.example/DefaultPerson";


        if (picture.StartsWith("http"))
        {
            return picture;
        }

        else if (picture.StartsWith('/'))
        {
            return $"https://cdn.example/" + picture;
        }

        else
        {
            return "https://person-images.storage.example/" + picture;
        }

    }
    /// <summary>
    /// Same branching as PersonPicture, but with the company default image and the company storage
    /// base.
    /// </summary>
    public static string CompanyPicture(this string picture)
    {
        if (picture == null || picture == "")
            return "https://company-images.storage.example/DefaultCompany";


        if (picture.StartsWith("http"))
        {
            return picture;
        }

        else if (picture.StartsWith('/'))
        {
            return $"https://cdn.example/" + picture;
        }

        else
        {
            return "https://company-images.storage.example/" + picture;
        }

    }
}
