/*
 * While active, polls the server on fixed intervals for friend requests, friends and challenges,
 * and re-raises each response as an event for listeners. It also watches the profile's
 * subscription flag and reacts when it changes from subscribed to not subscribed. Start
 * deactivates it, so nothing is polled until Activate is called. Each Force method sends its
 * request and resets its own timer, so a manual call also postpones the next automatic poll.
 */
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Callbacks;
using MELLENIA.PlayerProfile;
using MELLENIA.Purchases;
using System;
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.Utils;

public class DataRequester : UnitySingleton<DataRequester>
{
    const float _AUTO_UPDATE_TIME = 5.0f;
    bool active = false;
    float updateFriendRequestsTimer = 0;
    float updateFriendsTimer = 0;
    float updateBattlesTimer = 0;
    float updateSubStatusTimer = 0;
    /// <summary>
    /// Subscribed value seen at the previous check. Activate seeds it, so only a change from
    /// subscribed to unsubscribed made after activation triggers the ended handling.
    /// </summary>
    bool prevSubscribedCheck = false;

    float timeToUpdateFriendRequests = _AUTO_UPDATE_TIME;
    float timeToUpdateFriends = _AUTO_UPDATE_TIME;
    /// <summary>
    /// Challenge states sent with every battles request.
    /// </summary>
    readonly List<string> DefaultStatesFilter = new List<string> { "ISSUED", "RECEIVED", "RUNNING", "COMPLETE" };
    float timeToUpdateBattles = 10; //Note: This should not be lower than 10 seconds because this information is not as critical as the others.
    float timeToUpdateSubStatus = 5;

    public event Action EvFriendRequestsUpdated;
    public event Action EvFriendsUpdated;
    public event ActionCallback EvBattlesUpdated;

    private void Start()
    {
        Deactivate();
    }

    public void Activate()
    {
        active = true;
        prevSubscribedCheck = PlayerProfile.Instance.Subscribed;
    }

    public void Deactivate()
    {
        active = false;
        // Only the friends timer is cleared. The other timers keep their accumulated time and
        // resume from it after the next Activate.
        updateFriendsTimer = 0;
    }

    private void Update()
    {
        if (active)
        {
            updateFriendRequestsTimer += Time.deltaTime;
            if(updateFriendRequestsTimer >= timeToUpdateFriendRequests)
            {
                ForceFriendRequestUpdate();
            }

            updateFriendsTimer += Time.deltaTime;
            if(updateFriendsTimer >= timeToUpdateFriends)
            {
                ForceFriendsUpdate();
            }

            updateBattlesTimer += Time.deltaTime;
            if (updateBattlesTimer >= timeToUpdateBattles)
            {
                ForceBattlesUpdate();
            }

            updateSubStatusTimer += Time.deltaTime;
            if (updateSubStatusTimer >= timeToUpdateSubStatus)
            {
                // Runs once per subscription interval, which is 5 seconds.
                if(PlayerProfile.Instance.ShouldCheckSubscription)
                {
                    PurchasesModule.Instance.CheckSubscriptions();
                }

                // Reacts only to a change from subscribed to unsubscribed. A profile that was
                // never subscribed fires nothing.
                if (!PlayerProfile.Instance.Subscribed && prevSubscribedCheck)
                {
                    Debug.Log("Subscription ended!");
                    PlayerProfile.Instance.FireEvSubscriptionStateChanged();
                    PlayerProfile.Instance.ShowSubscriptionPopup();
                }

                prevSubscribedCheck = PlayerProfile.Instance.Subscribed;

                // Set to zero rather than reduced by the interval, so time left over from the
                // frame is dropped.
                updateSubStatusTimer = 0;
            }
        }
    }

    public void ForceFriendRequestUpdate()
    {
        ServerConnection.Instance.GetFriendRequests(UpdateFriendRequestsCallback);
        // The timer restarts when the request is sent, not when it is answered. For example, a
        // poll sent at 5 s schedules the next one for 10 s, however slow the reply is.
        updateFriendRequestsTimer = 0;
    }

    private void UpdateFriendRequestsCallback()
    {
        EvFriendRequestsUpdated?.Invoke();
    }

    public void ForceFriendsUpdate()
    {
        ServerConnection.Instance.LoadPlayerFriendsRequest(UpdateFriendsCallback);
        updateFriendsTimer = 0;
    }

    private void UpdateFriendsCallback()
    {
        EvFriendsUpdated?.Invoke();
    }

    public void ForceBattlesUpdate()
    {
        ServerConnection.Instance.LoadPlayerChallenges(DefaultStatesFilter, UpdateBattlesCallback);
        updateBattlesTimer = 0;
    }

    /// <summary>
    /// Passes the success flag and the payload to listeners unchanged.
    /// </summary>
    private void UpdateBattlesCallback(bool success, object data)
    {
        List<MusicBundle> bundles = MELLENIAContentProvider.Instance.GetAllowedBundlesList();
        EvBattlesUpdated?.Invoke(success, data);
    }
}
