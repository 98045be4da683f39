/*
 * Four exception codes, each naming a missing developer key, entity token, login or title.
 */
namespace PlayFab
{
    public enum PlayFabExceptionCode
    {
        DeveloperKeyNotSet = 0,
        EntityTokenNotSet = 1,
        NotLoggedIn = 2,
        TitleNotSet = 3,
    }
}
