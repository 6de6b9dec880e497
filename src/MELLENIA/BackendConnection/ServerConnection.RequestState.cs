/*
 * Declares the fields that hold pending server work for the other ServerConnection parts: for each
 * kind of call, a slot for the callback to answer and, for some calls, the request object itself.
 * Each single slot holds one pending callback at a time. Promo-code callbacks are kept per
 * request, and leaderboard loads wait in two queues. Each queue has its own current entry and
 * loading flag.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Callbacks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace MELLENIA.BackendConnection
{
    /// <summary>
    /// The request state that the other pieces of ServerConnection use: the pending callbacks and
    /// requests of each server call.
    /// </summary>
    public partial class ServerConnection
    {
        // Accounts and friends
        private ActionCallback<AuthenticationResponse> _deviceAuthCallback;
        private ActionCallback _searchFriendCallback;
        private ActionCallback _sendInviteFriend;
        private SimpleCallback _getFriendRequestsCallback;
        private ActionCallback _updateLoginPasswordcallback;
        private SimpleCallback _commonAccountMergeCallback;
        private SimpleCallback twitterCallback;
        private string _gamesparkUserId;

        // Password reminder and e-mail confirmation
        private Action<bool, string> OnReminderCallback;
        private Action<bool, string> OnReminderCodeCallback;
        private Action<bool, string> OnConfirmationCallback;
        private string remindedEmail;
        private bool codeWasResended;
        private DateTime lastTimeCodeResended;
        private LogEventRequest _confirmEmailReq;

        // Features and content
        private IntCallback _featuresValueCallback;
        private LogEventRequest _activateAllContentReq;
        /// <summary>
        /// Reads as DateTime.MinValue until a value is assigned.
        /// </summary>
        private DateTime _expirationDate;
        private ActionCallback _getSongOfTheDayCallback;
        /// <summary>
        /// Keyed by the request object, so several promo-code requests can be pending at once, each
        /// with its own callback.
        /// </summary>
        private readonly Dictionary<LogEventRequest, OperationCallback<IOperationResult<PromoCodeData>>> _promoCodeCallbacks =
            new Dictionary<LogEventRequest, OperationCallback<IOperationResult<PromoCodeData>>>();

        // Leaderboards
        private ActionCallback _postLeaderBoardCallback;
        private LogEventRequest _onLeaderboardScoresPostedReq;
        private LogEventRequest _onOverallLederBoardScoresPostedReq;
        /// <summary>
        /// _loadMeLeaderBoardData and _loadLeaderBoardData are separate queues. Each is paired with
        /// a _currentlyLoaded entry and a _loading flag. Being readonly, the lists can be emptied
        /// but never replaced.
        /// </summary>
        private readonly List<QueuedLeaderboardRequest> _loadMeLeaderBoardData = new List<QueuedLeaderboardRequest>();
        private readonly List<QueuedLeaderboardRequest> _loadLeaderBoardData = new List<QueuedLeaderboardRequest>();
        private QueuedLeaderboardRequest _currentlyLoadedMEParams;
        private QueuedLeaderboardRequest _currentlyLoadedParams;
        private bool _loadingMe;
        private bool _loadingBoard;

        // Purchases
        private ActionCallback _iosValidationCallback;
        private ActionCallback _gpValidationCallback;
        private IOSBuyGoodsRequest _iOSBuyGoodsRequest;
        private GooglePlayBuyGoodsRequest _googlePlayBuyGoodsRequest;

        // Push notifications
        private ActionCallback _pushTokensentCallback;
        private PushRegistrationRequest _pushRegistrationRequest;
    }
}
