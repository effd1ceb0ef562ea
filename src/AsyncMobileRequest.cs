/*
 * Runs one Facebook request at a time on a background thread and reports its result through a
 * delegate the caller supplies. Each NewRequest overload stores its request type, arguments and
 * callback in shared fields. StartNewRequestThread then clears the status flags and launches
 * NewRequestThread, which copies those fields to locals before letting the next caller proceed.
 * The worker picks a path by request type: it calls the mobile or standard service, or downloads
 * bytes directly. It then calls the matching callback with AmrResult.Success and sets
 * downloadDone, while each failure kind calls that callback with null or false, a distinct
 * AmrResult and a failure flag. IsDone reads those flags for polling.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;

using Facebook.Components;
using Facebook.Entity;


namespace SkyBook
{
    public class AsyncMobileRequest
    {
        /// <summary>
        /// Completion flags written by the worker and read by IsDone; StartNewRequestThread clears
        /// all three before each launch, and a worker that finishes sets one of them.
        /// </summary>
        private bool downloadDone = false;
        private bool downloadException = false;
        private bool downloadAborted = false;
        /// <summary>
        /// Handshake between NewRequest and the worker. It starts true so the first request doesn't
        /// wait, goes false when a request is queued, and returns to true once the worker has
        /// copied the shared fields.
        /// </summary>
        private bool threadStarted = true;

        /// <summary>
        /// Services given to the constructor; the worker uses the mobile service for most request
        /// types and the standard service only to turn updated-friend IDs into User objects.
        /// </summary>
        private FacebookMobileService fms;
        private FacebookService fs;

        /// <summary>
        /// Request inputs, overwritten by each NewRequest and read by the worker only at its start.
        /// </summary>
        private MobileReqType reqType;

        private Collection<Uri> uris;
        private int ffPageNum;
        private int inboxPageNum;
        private int wallPageNum;
        private string wallUid;
        private string newStatus;
        private string ffUid;
        private bool forceUpdate;

        /// <summary>
        /// Result callbacks, one per request type; only the one matching the queued type is
        /// invoked, and it runs on the worker thread, not on the caller's.
        /// </summary>
        private FMSSetStatusDelegate SetStatusCallback;
        private GetFriendRequestsDelegate GetFriendRequestsCallback;
        private GetUpdatedFriendsDelegate GetUpdatedFriendsCallback;
        private GetFriendsFriendsDelegate GetFriendsFriendsCallback;
        private GetUserPhotosDelegate GetUserPhotosCallback;
        private GetFriendsFriendsPhotosDelegate GetFriendsFriendsPhotosCallback;
        private GetInboxDelegate GetInboxCallback;
        private GetWallDelegate GetWallCallback;
        private GetPokesDelegate GetPokesCallback;
        private GetS2FverDelegate GetS2FverCallback;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inFms">FacebookMobileService</param>
        /// <param name="inFs">FacebookService</param>
        public AsyncMobileRequest(FacebookMobileService inFms, FacebookService inFs)
        {
            fms = inFms;
            fs = inFs;
        }

        /// <summary>
        /// Aborts the specified thread
        /// </summary>
        /// <param name="t">Thread, the thread to abort</param>
        public void AbortReq(Thread t)
        {
            // Raises ThreadAbortException inside t; if t is running NewRequestThread, its abort
            // handler reports AmrResult.ExceptionAbort to the pending callback and sets
            // downloadAborted.
            t.Abort();
        }

        /// <summary>
        /// Returns the current status of the request
        /// </summary>
        public MobileReqStatus IsDone()
        {
            // Done is checked first. The worker sets a flag only after its callback returns, so a
            // request whose callback is still running reads as Pending.
            if (downloadDone)
                return MobileReqStatus.Done;
            else if (downloadException || downloadAborted)
                return MobileReqStatus.Failed;
            else
                return MobileReqStatus.Pending;
        }

        /// <summary>
        /// Queues a status update. Like every overload below, it polls every 100 ms until the
        /// previous worker has copied its inputs, then stores its own and starts a worker. It
        /// doesn't wait for the previous request to finish, so several workers can run at once and
        /// share the status flags.
        /// </summary>
        public void NewRequest(
                MobileReqType mrt,
                string stat,
                FMSSetStatusDelegate ssd)
        {
            while (!threadStarted)
            {
                Thread.Sleep(100);
            }

            reqType = mrt;
            newStatus = stat;
            SetStatusCallback = ssd;

            // Cleared before the launch so that the next NewRequest blocks until this request's
            // worker has read the fields just set.
            threadStarted = false;
            StartNewRequestThread();
        }

        public void NewRequest(
                MobileReqType mrt,
                GetFriendRequestsDelegate gfrd)
        {
            while (!threadStarted)
            {
                Thread.Sleep(100);
            }

            reqType = mrt;
            GetFriendRequestsCallback = gfrd;

            threadStarted = false;
            StartNewRequestThread();
        }

        public void NewRequest(
                MobileReqType mrt,
                GetUpdatedFriendsDelegate gufd)
        {
            while (!threadStarted)
            {
                Thread.Sleep(100);
            }

            reqType = mrt;
            GetUpdatedFriendsCallback = gufd;

            threadStarted = false;
            StartNewRequestThread();
        }

        /// <summary>
        /// uid and pn go unchanged to GetFriendsFriends as user ID and page number, and uid is
        /// handed back in the callback so the receiver knows whose friends arrived.
        /// </summary>
        public void NewRequest(
                MobileReqType mrt,
                string uid,
                int pn,
                GetFriendsFriendsDelegate gffd)
        {
            while (!threadStarted)
            {
                Thread.Sleep(100);
            }

            reqType = mrt;
            ffPageNum = pn;
            ffUid = uid;
            GetFriendsFriendsCallback = gffd;

            threadStarted = false;
            StartNewRequestThread();
        }

        /// <summary>
        /// The worker later enumerates this same collection object, downloading each URI in order.
        /// </summary>
        public void NewRequest(
                MobileReqType mrt,
                Collection<Uri> us,
                GetUserPhotosDelegate gupd)
        {
            while (!threadStarted)
            {
                Thread.Sleep(100);
            }

            reqType = mrt;
            uris = us;
            GetUserPhotosCallback = gupd;

            threadStarted = false;
            StartNewRequestThread();
        }

        public void NewRequest(
                MobileReqType mrt,
                GetS2FverDelegate gsfvd)
        {
            while (!threadStarted)
            {
                Thread.Sleep(100);
            }

            reqType = mrt;
            GetS2FverCallback = gsfvd;

            threadStarted = false;
            StartNewRequestThread();
        }

        public void NewRequest(
                MobileReqType mrt,
                Collection<Uri> us,
                GetFriendsFriendsPhotosDelegate gffpd)
        {
            while (!threadStarted)
            {
                Thread.Sleep(100);
            }

            reqType = mrt;
            uris = us;
            GetFriendsFriendsPhotosCallback = gffpd;

            threadStarted = false;
            StartNewRequestThread();
        }

        /// <summary>
        /// pn is passed to GetMessages as the inbox page number.
        /// </summary>
        public void NewRequest(
                MobileReqType mrt,
                int pn,
                GetInboxDelegate gid)
        {
            while (!threadStarted)
            {
                Thread.Sleep(100);
            }

            reqType = mrt;
            inboxPageNum = pn;
            GetInboxCallback = gid;

            threadStarted = false;
            StartNewRequestThread();
        }

        /// <summary>
        /// uid and pn select whose wall and which page; uid is returned with the posts in the
        /// callback.
        /// </summary>
        public void NewRequest(
                MobileReqType mrt,
                string uid,
                int pn,
                GetWallDelegate gwd)
        {
            while (!threadStarted)
            {
                Thread.Sleep(100);
            }

            reqType = mrt;
            wallPageNum = pn;
            wallUid = uid;
            GetWallCallback = gwd;

            threadStarted = false;
            StartNewRequestThread();
        }

        /// <summary>
        /// When force is true, the worker calls RefreshHome before reading pokes.
        /// </summary>
        public void NewRequest(
                MobileReqType mrt,
                Boolean force,
                GetPokesDelegate gpd)
        {
            while (!threadStarted)
            {
                Thread.Sleep(100);
            }

            reqType = mrt;
            forceUpdate = force;
            GetPokesCallback = gpd;

            threadStarted = false;
            StartNewRequestThread();
        }

        /// <summary>
        /// Request threads run at BelowNormal priority unless another priority is given.
        /// </summary>
        private Thread StartNewRequestThread()
        {
            return StartNewRequestThread(ThreadPriority.BelowNormal);
        }

        private Thread StartNewRequestThread(ThreadPriority tp)
        {
            downloadDone = false;
            downloadException = false;
            downloadAborted = false;

            Thread newThread = new Thread(new ThreadStart(NewRequestThread));
            // A background thread doesn't keep the process alive, so a pending request won't block
            // exit.
            newThread.IsBackground = true;
            newThread.Priority = tp;
            newThread.Start();
            return newThread;
        }

        private void NewRequestThread()
        {
            // Any other NewRequest caller is still polling threadStarted at this point, so these
            // reads see this request's values.
            MobileReqType mrt = reqType;
            // this request's own parameters and callbacks, read before the next NewRequest may set them
            Collection<Uri> uris = this.uris;
            int ffPageNum = this.ffPageNum;
            int inboxPageNum = this.inboxPageNum;
            int wallPageNum = this.wallPageNum;
            string wallUid = this.wallUid;
            string newStatus = this.newStatus;
            string ffUid = this.ffUid;
            bool forceUpdate = this.forceUpdate;
            FMSSetStatusDelegate SetStatusCallback = this.SetStatusCallback;
            GetFriendRequestsDelegate GetFriendRequestsCallback = this.GetFriendRequestsCallback;
            GetUpdatedFriendsDelegate GetUpdatedFriendsCallback = this.GetUpdatedFriendsCallback;
            GetFriendsFriendsDelegate GetFriendsFriendsCallback = this.GetFriendsFriendsCallback;
            GetUserPhotosDelegate GetUserPhotosCallback = this.GetUserPhotosCallback;
            GetFriendsFriendsPhotosDelegate GetFriendsFriendsPhotosCallback = this.GetFriendsFriendsPhotosCallback;
            GetInboxDelegate GetInboxCallback = this.GetInboxCallback;
            GetWallDelegate GetWallCallback = this.GetWallCallback;
            GetPokesDelegate GetPokesCallback = this.GetPokesCallback;
            GetS2FverDelegate GetS2FverCallback = this.GetS2FverCallback;

            // Lets the next NewRequest caller proceed; after this line the instance fields may be
            // overwritten, so only the locals are used below.
            threadStarted = true;

            // Callbacks are invoked inside this try, so an exception thrown by a success callback
            // is caught below and the same callback is called again with a failure result.
            try
            {
                if (mrt == MobileReqType.SetStatus)
                {
                    // The boolean returned by SetStatus is passed through as the callback's first
                    // argument.
                    SetStatusCallback(fms.SetStatus(newStatus), AmrResult.Success);
                    downloadDone = true;
                }
                else if (mrt == MobileReqType.GetFriendRequests)
                {
                    GetFriendRequestsCallback(fms.GetFriendRequests(), AmrResult.Success);
                    downloadDone = true;
                }
                else if (mrt == MobileReqType.GetUpdatedFriends)
                {
                    Collection<User> users;

                    // Friend IDs arrive in pages of 10, starting at page 0, and a page of exactly
                    // 10 means another may follow. For example, pages of 10, 10 and 3 give 23 IDs
                    // after requesting pages 0 to 2, while a first page of 7 stops at once. Later
                    // pages are appended to the collection returned for page 0.
                    Collection<String> uids = fms.GetUpdatedFriends(0);

                    int page = 1;
                    Collection<String> lastPage = uids;
                    while (lastPage.Count == 10)
                    {
                        Collection<String> uids2 = fms.GetUpdatedFriends(page);
                        foreach (String uid in uids2)
                        {
                            uids.Add(uid);
                        }
                        lastPage = uids2;
                        page++;
                    }

                    // All collected IDs are resolved with one call to the standard service.
                    users = fs.GetFriends(uids);

                    GetUpdatedFriendsCallback(users, AmrResult.Success);
                    downloadDone = true;
                }
                else if (mrt == MobileReqType.GetFriendsFriends)
                {
                    Collection<FriendsFriend> friendfriends;

                    friendfriends = fms.GetFriendsFriends(ffUid, ffPageNum);

                    GetFriendsFriendsCallback(ffUid, friendfriends, AmrResult.Success);
                    downloadDone = true;
                }
                else if (mrt == MobileReqType.GetUserPhotos)
                {
                    // One WebClient serves every URI, and downloads run one after another; the
                    // callback gets each Bitmap with its zero-based position in uris.
                    using (WebClient client = new WebClient())
                    {
                        int i = 0;

                        foreach (Uri u in uris)
                        {
                            Byte[] imagebytes = client.DownloadData(u);
                            // the Bitmap reads from the stream's start, and from the stream for as long as it lives
                            MemoryStream memoryStream = new MemoryStream(imagebytes ,0 ,imagebytes.Length);
                            // The write leaves Position at the end of the stream, which is why it
                            // is reset before the Bitmap is built.
                            memoryStream.Write(imagebytes, 0, imagebytes.Length);
                            memoryStream.Position = 0;
                            GetUserPhotosCallback(new Bitmap(memoryStream), i, AmrResult.Success);
                            i++;
                        }
                        // End marker: a null Bitmap with the number of images delivered. Three
                        // URIs give indices 0, 1 and 2, then (null, 3); an empty collection yields
                        // only (null, 0).
                        GetUserPhotosCallback(null, i, AmrResult.Success);
                        downloadDone = true;
                    }
                }
                else if (mrt == MobileReqType.GetFriendsFriendsPhotos)
                {
                    // Same download loop as GetUserPhotos, reported through the friends-friends
                    // photo callback, with the same null end marker.
                    using (WebClient client = new WebClient())
                    {
                        int i = 0;

                        foreach (Uri u in uris)
                        {
                            Byte[] imagebytes = client.DownloadData(u);
                            // the Bitmap reads from the stream's start, and from the stream for as long as it lives
                            MemoryStream memoryStream = new MemoryStream(imagebytes, 0, imagebytes.Length);
                            memoryStream.Write(imagebytes, 0, imagebytes.Length);
                            memoryStream.Position = 0;
                            GetFriendsFriendsPhotosCallback(new Bitmap(memoryStream), i, AmrResult.Success);
                            i++;
                        }
                        GetFriendsFriendsPhotosCallback(null, i, AmrResult.Success);
                        downloadDone = true;
                    }
                }
                else if (mrt == MobileReqType.GetInbox)
                {
                    // inboxPageNum is passed to GetMessages, and the resulting messages go to the
                    // inbox callback.
                    Collection<InboxMessage> ims = fms.GetMessages(inboxPageNum);
                    GetInboxCallback(ims, AmrResult.Success);
                    downloadDone = true;
                }
                else if (mrt == MobileReqType.GetWall)
                {
                    Collection<WallPost> wps;

                    // The wall user ID is echoed back with the posts, as in the failure paths
                    // below.
                    wps = fms.GetWall(wallUid, wallPageNum);

                    GetWallCallback(wallUid, wps, AmrResult.Success);
                    downloadDone = true;
                }
                else if (mrt == MobileReqType.GetPokes)
                {
                    // Forcing a refresh runs RefreshHome before GetPokes, so pokes are read after
                    // the home data is reloaded.
                    if (forceUpdate)
                    {
                        fms.RefreshHome();
                    }
                    GetPokesCallback(fms.GetPokes(), AmrResult.Success);
                    downloadDone = true;
                }
                else if (mrt == MobileReqType.GetS2Fver)
                {
                    using (WebClient client = new WebClient())
                    {
                        // Both the URI and the encoding name come from calls into
                        // bak.ints.ftmsgtohtml. Only the first three bytes of the body are
                        // decoded, so a body shorter than three bytes throws and is reported as
                        // ExceptionUnknown.
                        Byte[] body = client.DownloadData(new Uri(bak.ints.ftmsgtohtml.do_gets()));
                        string result = Encoding.GetEncoding(bak.ints.ftmsgtohtml.do_ge()).GetString(body, 0, 3);
                        GetS2FverCallback(result, AmrResult.Success);
                        downloadDone = true;
                    }
                }
            }
            catch (System.Net.WebException)
            {
                // Network failures from any service call or download land here. A failed photo
                // download reports index 0 even if earlier images were already delivered, so
                // receivers must rely on the result code rather than the index.
                if (mrt == MobileReqType.SetStatus)
                {
                    SetStatusCallback(false, AmrResult.ExceptionWeb);
                }
                else if (mrt == MobileReqType.GetFriendRequests)
                {
                    GetFriendRequestsCallback(null, AmrResult.ExceptionWeb);
                }
                else if (mrt == MobileReqType.GetUpdatedFriends)
                {
                    GetUpdatedFriendsCallback(null, AmrResult.ExceptionWeb);
                }
                else if (mrt == MobileReqType.GetFriendsFriends)
                {
                    GetFriendsFriendsCallback(ffUid, null, AmrResult.ExceptionWeb);
                }
                else if (mrt == MobileReqType.GetUserPhotos)
                {
                    GetUserPhotosCallback(null, 0, AmrResult.ExceptionWeb);
                }
                else if (mrt == MobileReqType.GetFriendsFriendsPhotos)
                {
                    GetFriendsFriendsPhotosCallback(null, 0, AmrResult.ExceptionWeb);
                }
                else if (mrt == MobileReqType.GetInbox)
                {
                    GetInboxCallback(null, AmrResult.ExceptionWeb);
                }
                else if (mrt == MobileReqType.GetWall)
                {
                    GetWallCallback(wallUid, null, AmrResult.ExceptionWeb);
                }
                else if (mrt == MobileReqType.GetPokes)
                {
                    GetPokesCallback(null, AmrResult.ExceptionWeb);
                }
				else if (mrt == MobileReqType.GetS2Fver)
                {
                    GetS2FverCallback(null, AmrResult.ExceptionWeb);
                }
				// Set after the callback returns, so IsDone reports Pending while the failure
				// callback runs.
				downloadException = true;
            }
            catch (ThreadAbortException)
            {
                // Reached when this worker is aborted, for example through AbortReq. The runtime
                // raises ThreadAbortException again when this handler ends, so the thread still
                // terminates.
                if (mrt == MobileReqType.SetStatus)
                {
                    SetStatusCallback(false, AmrResult.ExceptionAbort);
                }
                else if (mrt == MobileReqType.GetFriendRequests)
                {
                    GetFriendRequestsCallback(null, AmrResult.ExceptionAbort);
                }
                else if (mrt == MobileReqType.GetUpdatedFriends)
                {
                    GetUpdatedFriendsCallback(null, AmrResult.ExceptionAbort);
                }
                else if (mrt == MobileReqType.GetFriendsFriends)
                {
                    GetFriendsFriendsCallback(ffUid, null, AmrResult.ExceptionAbort);
                }
                else if (mrt == MobileReqType.GetUserPhotos)
                {
                    GetUserPhotosCallback(null, 0, AmrResult.ExceptionAbort);
                }
                else if (mrt == MobileReqType.GetFriendsFriendsPhotos)
                {
                    GetFriendsFriendsPhotosCallback(null, 0, AmrResult.ExceptionAbort);
                }
                else if (mrt == MobileReqType.GetInbox)
                {
                    GetInboxCallback(null, AmrResult.ExceptionAbort);
                }
                else if (mrt == MobileReqType.GetWall)
                {
                    GetWallCallback(wallUid, null, AmrResult.ExceptionAbort);
                }
                else if (mrt == MobileReqType.GetPokes)
                {
                    GetPokesCallback(null, AmrResult.ExceptionAbort);
                }
                else if (mrt == MobileReqType.GetS2Fver)
                {
                    GetS2FverCallback(null, AmrResult.ExceptionAbort);
                }
                // Read by IsDone, which reports an aborted request as Failed, the same as an
                // exception.
                downloadAborted = true;
            }
            catch (Exception)
            {
                // Any other exception lands here, for example a Bitmap built from bytes that are
                // not a valid image.
                if (mrt == MobileReqType.SetStatus)
                {
                    SetStatusCallback(false, AmrResult.ExceptionUnknown);
                }
                else if (mrt == MobileReqType.GetFriendRequests)
                {
                    GetFriendRequestsCallback(null, AmrResult.ExceptionUnknown);
                }
                else if (mrt == MobileReqType.GetUpdatedFriends)
                {
                    GetUpdatedFriendsCallback(null, AmrResult.ExceptionUnknown);
                }
                else if (mrt == MobileReqType.GetFriendsFriends)
                {
                    GetFriendsFriendsCallback(ffUid, null, AmrResult.ExceptionUnknown);
                }
                else if (mrt == MobileReqType.GetUserPhotos)
                {
                    GetUserPhotosCallback(null, 0, AmrResult.ExceptionUnknown);
                }
                else if (mrt == MobileReqType.GetFriendsFriendsPhotos)
                {
                    GetFriendsFriendsPhotosCallback(null, 0, AmrResult.ExceptionUnknown);
                }
                else if (mrt == MobileReqType.GetInbox)
                {
                    GetInboxCallback(null, AmrResult.ExceptionUnknown);
                }
                else if (mrt == MobileReqType.GetWall)
                {
                    GetWallCallback(wallUid, null, AmrResult.ExceptionUnknown);
                }
                else if (mrt == MobileReqType.GetPokes)
                {
                    GetPokesCallback(null, AmrResult.ExceptionUnknown);
                }
                else if (mrt == MobileReqType.GetS2Fver)
                {
                    GetS2FverCallback(null, AmrResult.ExceptionUnknown);
                }
                // Shares downloadException with the web-error path, so IsDone cannot tell the two
                // failures apart; only the callback's AmrResult can.
                downloadException = true;
            }
        }
    }
}
