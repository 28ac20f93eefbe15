/*
 * Names of credential entries, such as API keys and the database password.
 */
namespace SolneTra.Domain
{
    public enum LocalSettingFileKey
    {
        AwsApiKey,
        AwsApiSecret,
        HmrcApiKey,
        HmrcApiSecret,
        HmrcServerToken,
        DatabasePassword,
        SendGridApiKey
    }
}
