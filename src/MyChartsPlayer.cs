/*
 * One row of a leaderboard display. Init binds the row's child elements from a named container.
 * SetData then fills in rank, name, score and profile picture from a LeaderboardEntry, and
 * highlights the row when it belongs to the current player.
 */
using UnityEngine;
using DG.Tweening;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using MELLENIA.Cache;

public class MyChartsPlayer : MonoBehaviour
{
    #region Member Variables

    private UIContainer container;

    private UITextbox textboxPosition;

    private UITextbox textboxName;

    private UITextbox textboxScore;

    private UIImage Highlight;

    private UIImage ProfilePicture, imageOnline;

    #endregion

    #region Public Properties

    /// <summary>
    /// Holds the rank from the last SetData call, and 0 before any call.
    /// </summary>
    public long LeaderboardPosition { get; private set; }

    #endregion

    #region Overridden Methods

    public void Init(UIContainer parent, string name)
    {
        container = parent.GetContainer(name);

        textboxPosition = container.GetElement<UITextbox>("NUMBER");
        ProfilePicture = container.GetElement<UIImage>("FriendProfilePic");
        imageOnline = container.GetElement<UIImage>("ONLINE");
        Highlight = container.GetElement<UIImage>("Highlight");
        textboxName = container.GetElement<UITextbox>("FriendName");
        textboxScore = container.GetElement<UITextbox>("score");
    }

    public void SetData(LeaderboardEntry data)
    {
        LeaderboardPosition = data.Rank;
        textboxPosition.SetText(data.Rank.ToString());
        textboxName.SetText(data.UserName);
        textboxScore.SetText(data.Score.ToString());

        // profile pic
        if (data.ProfilePicture != null && data.ProfilePicture != string.Empty && data.ProfilePicture != UnitySingleton<GUILinks>.Instance.DefaultProfilePicture.name)
        {
            MELLENIAContentProvider.Instance.LoadPlayerIcon(data.GetPlayerData(), ProfilePicture.SetImageCallback);
        }
        else
        {
            ProfilePicture.SetImage(UnitySingleton<GUILinks>.Instance.DefaultProfilePicture);
        }

        // Highlight is switched both ways so a reused row never keeps an earlier entry's
        // highlight.
        if (data.UserId == PlayerProfile.Instance.UserId)
        {
            Highlight.Show();
        }
        else
        {
            Highlight.Hide();
        }
    }

    public void Show()
    {
        container.Show();
    }

    public void Hide()
    {
        container.Hide();
    }

    #endregion
}
