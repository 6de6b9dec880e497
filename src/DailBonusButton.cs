/*
 * Holds the three daily bonus states and a component that stores one of them next to two text
 * fields.
 */
using UnityEngine;
using TMPro;

public enum DailBonusState { HaveBonus, BonusReceived, BonusLost }

public class DailBonusButton : MonoBehaviour
{
    public DailBonusState State;

    public TMP_Text CoinText;

    public TMP_Text XPText;

    public void SetData(DailBonusState state)
    {
        State = state;
    }
}
