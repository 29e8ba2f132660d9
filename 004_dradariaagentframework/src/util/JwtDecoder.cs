/*
 * Reads a JWT's header and payload without checking its signature, exposing the jti claim as Id
 * and the exp claim as ValidTo. ReadToken splits the token on dots, base64url-decodes the first
 * two parts and deserializes each part's JSON; the signature part is never read.
 */
using System;
using Newtonsoft.Json;
namespace dradaria.agent.framework.util
{
    public class JwtDecoder
    {
        /// <summary>
        /// Unix epoch in UTC, so ValidTo is a UTC time.
        /// </summary>
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        protected class JwtHeader
        {
            [JsonProperty("alg")]
            public string Algorithm { get; set; }

            [JsonProperty("typ")]
            public string Type { get; set; }
        }

        protected class JwtPayload
        {
            [JsonProperty("jti")]
            public string Jti { get; set; }

            [JsonProperty("exp")]
            public double? Expiration { get; set; }
        }

        protected JwtHeader Header { get; set; }
        protected JwtPayload Payload { get; set; }

        public string Id
        {
            get
            {
                return Payload.Jti;
            }
        }

        public DateTime ValidTo
        {
            get
            {
                // Throws InvalidOperationException when the payload has no exp claim. Fractional
                // seconds are cut off by the long cast.
                return FromUnixTime((long)Payload.Expiration.Value);
            }
        }

        public static JwtDecoder ReadToken(string token)
        {
            string[] jwtParts = token.Split('.');
            // A string with no dot, including an empty one, gives null instead of throwing; a null
            // token throws NullReferenceException from Split.
            if (jwtParts.Length == 1)
                return null;
            else
                return new JwtDecoder
                {
                    Header = JsonConvert.DeserializeObject<JwtHeader>(Base64DecodeToString(jwtParts[0])),
                    Payload = JsonConvert.DeserializeObject<JwtPayload>(Base64DecodeToString(jwtParts[1]))
                };
        }

        private static string Base64DecodeToString(string ToDecode)
        {
            // Converts base64url to standard base64 and restores padding. Example: 6 characters
            // leave remainder 2, so "==" makes 8; remainder 1 can never be valid base64, so it
            // throws.
            var Incoming = ToDecode.Replace('-', '+').Replace('_', '/');
            switch (Incoming.Length % 4)
            {
                case 0: break;
                case 2: Incoming += "=="; break;
                case 3: Incoming += "="; break;
                default:
                    throw new System.Exception("Not a legal base64 string!");
            }
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Incoming));
        }

        private static DateTime FromUnixTime(long unixTime)
        {
            return epoch.AddSeconds(unixTime);
        }
    }
}
