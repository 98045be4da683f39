/*
 * Delegate type for callbacks that receive a single PlayFabError.
 */
using PlayFab.ClientModels;

namespace PlayFab
{
    public delegate void ErrorCallback(PlayFabError error);
}
