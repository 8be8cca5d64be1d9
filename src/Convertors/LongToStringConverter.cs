/*
 * System.Text.Json converters that write long and nullable long values as JSON strings and read
 * them back from either strings or numbers. The factory picks the plain or the nullable converter
 * by type and throws for any other type. The two differ on bad text: the plain converter throws,
 * while the nullable one returns null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valmedex.Corelib.Convertors;

public class LongToStringConverter : JsonConverter<long>
{
    public override long Read(ref Utf8JsonReader reader, Type typeToConvert,
        JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
            return long.Parse(reader.GetString()!);
        return reader.GetInt64();
    }

    public override void Write(Utf8JsonWriter writer, long value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToString());
}

public class LongToStringConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
        => typeToConvert == typeof(long) || typeToConvert == typeof(long?);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        if (typeToConvert == typeof(long))
            return new LongToStringConverter();
        if (typeToConvert == typeof(long?))
            return new NullableLongToStringConverter();
        throw new InvalidOperationException("Unexpected type");
    }
}

public class NullableLongToStringConverter : JsonConverter<long?>
{
    public override long? Read(ref Utf8JsonReader reader, Type typeToConvert,
        JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
            return long.TryParse(reader.GetString(), out long result) ? result : null;

        if (reader.TokenType == JsonTokenType.Null)
            return null;

        // Any other token type, such as a boolean, makes GetInt64 throw.
        return reader.GetInt64();
    }

    public override void Write(Utf8JsonWriter writer, long? value, JsonSerializerOptions options)
    {
        if (value.HasValue)
            writer.WriteStringValue(value.Value.ToString());
        else
            writer.WriteNullValue();
    }
}
