namespace SolneTra.Hmrc.Api.Model
{
    /// <summary>
    /// The OAuth token as HMRC's /oauth/token returns it; ApiCore stores it as JSON, so the
    /// property names are the JSON keys.
    /// </summary>
    internal class AuthorisationToken
    {
        public string access_token { get; set; }

        public string refresh_token { get; set; }

        public string scope { get; set; }
    }
}
