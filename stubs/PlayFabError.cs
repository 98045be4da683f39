// Stand-in for PlayFab's SDK type PlayFabError (the error a failed call hands its callback); the code only
// names the type.
namespace PlayFab
{
    public class PlayFabError { }
}
