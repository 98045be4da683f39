/*
 * Turns the moves left at the end of a level into stars and coins, and converts a points total
 * into coins. When the player's current level is 6 or below, the level always gets three stars;
 * later levels get stars by the number of moves left. CalculatePlayerAllScore credits the leftover
 * moves to the player's coins and sets WinStar, while SetCountStarsLevel applies the same star
 * rules without touching coins.
 */
using UnityEngine;
using UnityEngine.UI;

public class RallazoScoreController : MonoBehaviour
{
    int score;

    public int WinStar { get; private set; }

    /// <summary>
    /// The coins added always equal the moves left, so 8 moves left adds 8 coins and gives 3 stars
    /// on a later level; 5 or 6 moves give 2 stars, and 4 or fewer give 1.
    /// </summary>
    public int CalculatePlayerAllScore(int leftMoves)
    {
        if (GetLevelInfo() == false)
        {
            if (leftMoves >= 7)
            {
                score = leftMoves;
                Singleton<GameManager>.Instance.Player.PlayerCoins += score;
                WinStar = 3;
            }

            else if (leftMoves >= 5)
            {
                score = leftMoves;
                Singleton<GameManager>.Instance.Player.PlayerCoins += score;
                WinStar = 2;
            }

            else if (leftMoves <= 4)
            {
                score = leftMoves;
                Singleton<GameManager>.Instance.Player.PlayerCoins += score;
                WinStar = 1;
            }
            else
            {
                Debug.Log("Left moves is a less than 3");
            }
            return score;
        }
        else
        {
            score = leftMoves;
            Singleton<GameManager>.Instance.Player.PlayerCoins += score;
            WinStar = 3;
            return score;
        }
    }

    public void SetCountStarsLevel(int leftMoves)
    {
        if (GetLevelInfo() == false)
        {
            if (leftMoves >= 7)
            {
                WinStar = 3;
            }

            else if (leftMoves >= 5)
            {
                WinStar = 2;
            }

            else if (leftMoves <= 4)
            {
                WinStar = 1;
            }
            else
            {
                Debug.Log("Left moves is a less than 3");
            }
        }
        else
        {
            WinStar = 3;
        }
    }

    /// <summary>
    /// True for any current level of 6 or lower, including zero and negative values.
    /// </summary>
    public bool GetLevelInfo()
    {
        if (Singleton<GameManager>.Instance.Player.CurrentLevel <= 6)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Below 50 points the result is 0 and only a log line is written; 50 to 100 points give 25
    /// coins.
    /// </summary>
    public int GetEndlessCoins(int points)
    {
        var coins = 0;
        if (points >= 50 && points <= 100)
        {
            coins = 25;
            Debug.Log("Added " + coins + " coins");
        }

        else if (points > 100 && points <= 250)
        {
            coins = 50;
            Debug.Log("Added " + coins + " coins");
        }

        else if (points > 250 && points <= 350)
        {
            coins = 75;
            Debug.Log("Added " + coins + " coins");
        }

        else if (points > 350)
        {
            // Above 350 the reward grows by one coin per point, so 400 points gives 50 + 100 = 150
            // coins.
            coins = (points - 350) + 100;
            Debug.Log("Added " + coins + " coins");
        }

        else Debug.Log("Not correct data of points(converting to coins): points: " + points);
        return coins;
    }
}
