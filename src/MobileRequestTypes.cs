/*
 * Shared vocabulary for AsyncMobileRequest: the request kinds, the polled status of a request, and
 * the outcome code each callback receives. There is one callback delegate per kind, carrying that
 * kind's data together with the outcome.
 */
using System.Collections.ObjectModel;
using System.Drawing;

using Facebook.Entity;

namespace SkyBook
{
    public enum MobileReqType
    {
        SetStatus,
        GetFriendRequests,
        GetUpdatedFriends,
        GetFriendsFriends,
        GetUserPhotos,
        GetFriendsFriendsPhotos,
        GetInbox,
        GetWall,
        GetPokes,
        GetS2Fver
    }

    public enum MobileReqStatus
    {
        Pending,
        Done,
        Failed
    }

    /// <summary>
    /// The tests expect a missing file or an HTTP error to give ExceptionWeb, a non-image
    /// ExceptionUnknown, and an aborted request thread ExceptionAbort.
    /// </summary>
    public enum AmrResult
    {
        Success,
        ExceptionWeb,
        ExceptionAbort,
        ExceptionUnknown
    }

    public delegate void FMSSetStatusDelegate(bool result, AmrResult ar);
    public delegate void GetFriendRequestsDelegate(Collection<User> users, AmrResult ar);
    public delegate void GetUpdatedFriendsDelegate(Collection<User> users, AmrResult ar);
    public delegate void GetFriendsFriendsDelegate(string uid, Collection<FriendsFriend> friendfriends, AmrResult ar);
    /// <summary>
    /// The tests expect one call per photo with its index, then a last call with a null photo.
    /// </summary>
    public delegate void GetUserPhotosDelegate(Bitmap photo, int index, AmrResult ar);
    public delegate void GetFriendsFriendsPhotosDelegate(Bitmap photo, int index, AmrResult ar);
    public delegate void GetInboxDelegate(Collection<InboxMessage> messages, AmrResult ar);
    /// <summary>
    /// uid echoes the user asked for, as in GetFriendsFriendsDelegate.
    /// </summary>
    public delegate void GetWallDelegate(string uid, Collection<WallPost> posts, AmrResult ar);
    public delegate void GetPokesDelegate(Collection<User> users, AmrResult ar);
    public delegate void GetS2FverDelegate(string version, AmrResult ar);
}
