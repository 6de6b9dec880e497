/*
 * Scores each quiz answer with streak bonuses: one streak counts consecutive right answers, and a
 * stricter one counts answers that are both right and within ComboFastAnswerTime. Each answer adds
 * a bonus share to that streak's pending pool, but the pool is only paid into the returned points
 * once the streak reaches its minimum length from AppConstants. After that, each further answer in
 * the streak is paid at once. CheckPoints is called once per answer; it counts a combo in the
 * totals when it breaks. GameOver then counts any combo still open.
 */
using UnityEngine;
using MELLENIA.Constants;
using MELLENIA.Utils;
using System.Collections.Generic;
using MELLENIA.Analytics;

public class ComboController
{
    /// <summary>
    /// Right answers within the fast time limit; a slow right answer or a wrong answer resets it to
    /// zero.
    /// </summary>
    private int _rightAndFastInARow;
    private int _rightInARow;
    private int _comboPoints;
    /// <summary>
    /// Bonus built up during the current right streak and not yet paid; it is paid and cleared on
    /// any answer where IsRightCombo holds.
    /// </summary>
    private int _pendingRightComboPoints;
    private int _pendingFastComboPoints;
    private int _bundleLevel;
    /// <summary>
    /// Highest RightLevel seen when a right combo ended, not the raw row length.
    /// </summary>
    private int _longestCombo;
    private int _rightComboCount;
    private int _fastComboCount;

    public ComboController(int bundleLevel)
    {
        // Rejects zero or negative levels, so every instance holds a positive bundle level.
        if (bundleLevel <= 0)
        {
            throw new System.ArgumentException("bundleLevel must be greater than zero.");
        }

        _bundleLevel = bundleLevel;
    }

    public int BundleLevel
    {
        get { return _bundleLevel; }
    }

    public int LongestCombo
    {
        get { return _longestCombo;  }
    }

    public int RightComboCount
    {
        get { return _rightComboCount; }
    }

    public int FastComboCount
    {
        get { return _fastComboCount; }
    }

    public int RowLength
    {
        get { return _rightInARow; }
    }

    public int ComboPoints
    {
        get { return _comboPoints; }
    }

    public int RightLevel
    {
        // Levels start at 1 when the streak reaches the minimum, e.g. with a minimum of 3, three
        // in a row gives level 1 and five gives 3.
        get { return Mathf.Max(_rightInARow + 1 - Singleton<AppConstants>.Instance.ComboRightMinCount, 0); }
    }

    public int FastLevel
    {
        get 
        {
            return Mathf.Max(_rightAndFastInARow + 1 - Singleton<AppConstants>.Instance.ComboFastMinCount, 0);
        }
    }

    public bool IsRightCombo
    {
        get { return _rightInARow >= Singleton<AppConstants>.Instance.ComboRightMinCount; }
    }

    public bool IsFastCombo
    {
        get { return _rightAndFastInARow >= Singleton<AppConstants>.Instance.ComboFastMinCount; }
    }
    
    public int CheckPoints(bool isRight, float answerTime, int pointsCount)
    {
        // A negative time is clamped to 0, so it always counts as fast; negative points are scored
        // as 0.
        answerTime = Mathf.Max(answerTime, 0f);
        pointsCount = Mathf.Max(pointsCount, 0);

        if (isRight)
        {
            _rightInARow++;
            // FloorToInt drops the fraction, e.g. 75 points at factor 0.5 add 37.
            _pendingRightComboPoints += Mathf.FloorToInt(pointsCount * Singleton<AppConstants>.Instance.ComboRightFactor);

            if (answerTime <= Singleton<AppConstants>.Instance.ComboFastAnswerTime)
            {
                _rightAndFastInARow++;
                _pendingFastComboPoints += Mathf.FloorToInt(pointsCount * Singleton<AppConstants>.Instance.ComboFastFactor);
            }
            else
            {
                // The ended fast combo is counted here, before its counter is cleared.
                if (this.IsFastCombo)
                {
                    _fastComboCount++;
                }

                _rightAndFastInARow = 0;
                _pendingFastComboPoints = 0;
            }
        }
        else
        {
            // Ended combos are counted before the reset; after the reset, with positive minimums,
            // nothing is paid below.
            if (this.IsRightCombo)
            {
                _rightComboCount++;
                _longestCombo = Mathf.Max(_longestCombo, this.RightLevel);
            }

            if (this.IsFastCombo)
            {
                _fastComboCount++;
            }
            
            _rightInARow = 0;
            _rightAndFastInARow = 0;
            _pendingRightComboPoints = 0;
            _pendingFastComboPoints = 0;
        }
        
        // With minimum 3, factor 0.5 and 100 points per answer, answers one and two bank 50 each
        // and return 100, answer three returns 100 + 150 = 250, and answer four returns 150.
        if (this.IsRightCombo)
        {
            pointsCount += _pendingRightComboPoints;
            _comboPoints += _pendingRightComboPoints;
            _pendingRightComboPoints = 0;
        }

        if (this.IsFastCombo)
        {
            pointsCount += _pendingFastComboPoints;
            _comboPoints += _pendingFastComboPoints;
            _pendingFastComboPoints = 0;
        }

        Debug.LogFormat("answerTime {0}", answerTime);
        Debug.LogFormat("ComboFastAnswerTime {0}", Singleton<AppConstants>.Instance.ComboFastAnswerTime);
        Debug.LogFormat("maybeRightComboPoints {0} | IsFastCombo {1}", _rightInARow, IsRightCombo);
        Debug.LogFormat("maybeFastComboPoints {0} | IsFastCombo {1}", _rightAndFastInARow, IsFastCombo);
        Debug.LogFormat("res {0}", pointsCount);
        Debug.LogFormat("ComboRightFactor {0}", Singleton<AppConstants>.Instance.ComboRightFactor);
        Debug.LogFormat("ComboFastFactor {0}", Singleton<AppConstants>.Instance.ComboFastFactor);

        // The event is sent for every answer, including wrong ones, which report level 0.
        Dictionary<string, object> eventParameters = new Dictionary<string, object>()
        {
            { EventParametersList.comboLevel, this.RightLevel },
            { EventParametersList.isFastCombo, this.IsFastCombo }
        };
        AnalyticsManager.Instance.TrackEvent(EventsList.gameplay_combo, eventParameters);

        return pointsCount;
    }

    /// <summary>
    /// Streaks are only counted when broken inside CheckPoints, so this picks up the streak still
    /// open at the end.
    /// </summary>
    public void GameOver()
    {
        if (this.IsRightCombo)
        {
            _rightComboCount++;
            _longestCombo = Mathf.Max(_longestCombo, this.RightLevel);
        }

        if (this.IsFastCombo)
        {
            _fastComboCount++;
        }
    }
}
