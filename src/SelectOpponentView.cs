/*
 * OnInit finds the ten row containers, Friend1 to Friend10, once and wires each row's battle
 * button to its index. UpdateGui then fills the rows from PlayerProfile.Instance.Friends in list
 * order, showing the first ten and hiding the rest. Each row's uid is the state the two share. A
 * press reads it and raises EvBattleButtonPressed with that user id, so a press does nothing until
 * UpdateGui has run. The back button raises EvBackButtonPressed.
 */
using System;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using UnityEngine;

/// <summary>
/// Full list of the player's friends to pick an opponent from (the battle tabs' "see more"). Each
/// row shows the friend's name and a battle button.
/// </summary>
public class SelectOpponentView : GuiBaseView
{
    public const int MaxFriends = 10;

    struct FriendRow
    {
        public UIContainer container;
        public UITextbox textboxName;
        public UIButton buttonBattle;
        public string uid;
    }

    FriendRow[] friendRows;
    UIContainer friendsContainer;
    UIButton buttonBack;

    public event Action<string> EvBattleButtonPressed;
    public event Action EvBackButtonPressed;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        buttonBack = container.GetElement<UIButton>("BackButton");
        buttonBack.AddListener(() => { if (EvBackButtonPressed != null) EvBackButtonPressed(); });

        friendsContainer = container.GetContainer("Friends");
        friendRows = new FriendRow[MaxFriends];
        for (int i = 0; i < MaxFriends; i++)
        {
            // FriendRow is a struct, so row is a copy. It is written back at the end of the loop;
            // without that step the array would keep empty rows.
            FriendRow row = friendRows[i];
            row.container = friendsContainer.GetContainer(string.Format("Friend{0}", i + 1));
            row.textboxName = row.container.GetElement<UITextbox>("FriendName");
            row.buttonBattle = row.container.GetElement<UIButton>("BattleButton");
            // The row index is copied so each listener reads its own row.
            int index = i;
            row.buttonBattle.AddListener(() => OnBattleButtonPressed(index));
            friendRows[i] = row;
        }
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        List<PlayerFriend> friends = PlayerProfile.Instance.Friends;
        // A null list counts as none and hides every row. For example, 13 friends fill 10 rows and
        // the last 3 are not shown.
        int count = friends == null ? 0 : Mathf.Min(friends.Count, MaxFriends);
        for (int i = 0; i < MaxFriends; i++)
        {
            if (i < count)
            {
                friendRows[i].uid = friends[i].UserId;
                friendRows[i].textboxName.SetText(friends[i].DisplayName);
                friendRows[i].container.Show();
            }
            else
            {
                // A hidden row's uid is cleared, so its button raises nothing if pressed.
                friendRows[i].uid = null;
                friendRows[i].container.Hide();
            }
        }
    }

    void OnBattleButtonPressed(int index)
    {
        if (EvBattleButtonPressed != null && friendRows[index].uid != null)
            EvBattleButtonPressed(friendRows[index].uid);
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (!container)
        {
            gameObject.SetActive(true);
            return;
        }
        container.Show();

        // The slide-in clears GUISystem.IsNavigating when it ends, as NavigateAnim expects.
        DefaultStartUpAnim();
    }

    public override void HideGui()
    {
        DefaultCloseDownAnim();
    }
}
