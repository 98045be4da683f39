namespace MELDENEX
{
    /// <summary>
    /// Indexes UserData.BoostersAmount (the first three) and PrizeReward.PowerupsImages (all).
    /// </summary>
    public enum EBoosterType
    {
        Swap2 = 0,
        DestroyRandomX = 1,
        DestroySelected = 2,
        None = 3,
        AdditionalLives = 4
    }
}
