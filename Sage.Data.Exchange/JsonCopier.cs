namespace Sage.Data.Exchange
{
    using Newtonsoft.Json;

    public static class JsonCopier
    {
        /// <summary>
        /// Copies each element of the array being read into the writer's open array: [1,2] then [3] give [1,2,3]
        /// </summary>
        public static void CopyArrayElements(JsonReader reader, JsonWriter writer)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return;
            }

            if (reader.TokenType != JsonToken.StartArray)
            {
                throw new JsonReaderException("A JSON array was expected.");
            }

            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            {
                writer.WriteToken(reader, true);
            }
        }
    }
}
