/*
 * Shapes for the sign-in service's JSON. JsonProperty maps the snake_case token fields, such as
 * access_token, and the username field of the user info response.
 */
using Newtonsoft.Json;

namespace MelveLia.Models
{
    public class OAuthToken
    {
        [JsonProperty("id_token")]
        public string IdToken { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }

    public class UserInfoModel
    {
        [JsonProperty("username")]
        public string Username { get; set; }
    }
}
