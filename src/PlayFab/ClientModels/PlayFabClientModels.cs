/*
 * Continent codes, plus cloud script revision choices: live, latest or specific.
 */
namespace PlayFab.ClientModels
{
    public enum ContinentCode
    {
        AF,
        AN,
        AS,
        EU,
        NA,
        OC,
        SA
    }

    public enum CloudScriptRevisionOption
    {
        Live,
        Latest,
        Specific
    }
}
