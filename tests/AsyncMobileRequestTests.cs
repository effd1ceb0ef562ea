/*
 * Checks each request kind of AsyncMobileRequest end to end against the XML-file services. xUnit
 * builds a new instance per test, so every test writes its own temporary account file, issues its
 * request, polls Wait and compares the text its callback captured. The assembly-wide setting runs
 * tests one at a time, so no two share the fixed listener port or the UI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Facebook.Components;
using Facebook.Entity;
using SkyBook;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AsyncMobileRequestTests
{
    /// <summary>
    /// A fresh random directory per test instance, so files written by one test do not reach
    /// another.
    /// </summary>
    private string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    private string account;
    private AsyncMobileRequest amr;

    public AsyncMobileRequestTests()
    {
        // 12 updated friends and one not; 11 messages; two walls and two friends' friends lists
        account = Path.Combine(dir, "account.xml");
        // Bool attributes are written as true or false, which the stub's (bool?) cast reads back;
        // friend 1013 is the one not updated.
        new XElement("account", new XAttribute("uid", "1000"), new XAttribute("status", ""),
            Enumerable.Range(1, 13).Select(i => new XElement("friend", new XAttribute("uid", (1000 + i).ToString()), new XAttribute("name", "F" + i), new XAttribute("updated", i <= 12))),
            new XElement("request", new XAttribute("uid", "2001"), new XAttribute("name", "Carl")),
            new XElement("poke", new XAttribute("uid", "1001"), new XAttribute("name", "F1")),
            Enumerable.Range(0, 11).Select(i => new XElement("message", new XAttribute("from", "F1"), new XAttribute("subject", "S" + i), new XAttribute("text", "T" + i))),
            new XElement("post", new XAttribute("wall", "1001"), new XAttribute("from", "F2"), new XAttribute("text", "Hi")),
            new XElement("post", new XAttribute("wall", "1002"), new XAttribute("from", "F1"), new XAttribute("text", "Yo")),
            new XElement("friendsfriend", new XAttribute("of", "1001"), new XAttribute("uid", "3001"), new XAttribute("name", "Dora"), new XAttribute("picture", "file:///dora.jpg")),
            new XElement("friendsfriend", new XAttribute("of", "1002"), new XAttribute("uid", "3002"), new XAttribute("name", "Eve"), new XAttribute("picture", "file:///eve.jpg"))
        ).Save(account);
        // Both services point at the same file; the mobile service also loads the home page, where
        // pokes come from, here in its constructor.
        amr = new AsyncMobileRequest(new FacebookMobileService(account), new FacebookService(account));
    }

    /// <summary>
    /// Gives up after 200 polls of 50 ms, about 10 s, and returns the status at that point, so a
    /// stuck request fails an assertion instead of hanging the run.
    /// </summary>
    private MobileReqStatus Wait()
    {
        for (int i = 0; i < 200 && amr.IsDone() == MobileReqStatus.Pending; i++)
            Thread.Sleep(50);
        return amr.IsDone();
    }

    private static string Names(Collection<User> users)
    {
        return string.Join(",", users.Select(u => u.UserId + ":" + u.Name));
    }

    [Fact]
    public void SetStatusStoresTheText()
    {
        string got = null;
        // The expected text is bool.ToString followed by the enum name; the file is then reloaded
        // to check that the status was really written.
        amr.NewRequest(MobileReqType.SetStatus, "At the beach", (ok, r) => got = ok + " " + r);
        Assert.Equal(MobileReqStatus.Done, Wait());
        Assert.Equal("True Success", got);
        Assert.Equal("At the beach", (string)XElement.Load(account).Attribute("status"));
    }

    [Fact]
    public void GetFriendRequestsGivesTheUsersWhoAsked()
    {
        string got = null;
        amr.NewRequest(MobileReqType.GetFriendRequests, new GetFriendRequestsDelegate((users, r) => got = Names(users) + " " + r));
        Wait();
        Assert.Equal("2001:Carl Success", got);
    }

    [Fact]
    public void GetUpdatedFriendsReadsPagesWhileTheyAreFull()
    {
        string got = null;
        // The stub pages by 10: page 0 holds 1001 to 1010 and page 1 only 1011 and 1012. The test
        // expects all 12 in order in one callback, with 1013 left out as not updated.
        amr.NewRequest(MobileReqType.GetUpdatedFriends, new GetUpdatedFriendsDelegate((users, r) => got = Names(users) + " " + r));
        Wait();
        Assert.Equal(string.Join(",", Enumerable.Range(1, 12).Select(i => (1000 + i) + ":F" + i)) + " Success", got);
    }

    [Fact]
    public void GetFriendsFriendsGivesThatFriendsPage()
    {
        string got = null;
        // Only the friends' friends whose 'of' is 1002 match, so Eve alone.
        amr.NewRequest(MobileReqType.GetFriendsFriends, "1002", 0, (uid, ffs, r) => got = uid + " " + string.Join(",", ffs.Select(f => f.UserId + ":" + f.Name + ":" + f.PictureUrl)) + " " + r);
        Wait();
        Assert.Equal("1002 3002:Eve:file:///eve.jpg Success", got);
    }

    private static string Photo(Bitmap photo, int i, AmrResult r)
    {
        // A photo is shown by its width, so "20 0 Success" means a 20-pixel-wide image at index 0.
        return (photo == null ? "null" : photo.Width.ToString()) + " " + i + " " + r;
    }

    private Uri Jpeg(string name, int width)
    {
        // Writes a width×10 JPEG and returns its file URI, since photo requests take URIs.
        string path = Path.Combine(dir, name);
        using (Bitmap b = new Bitmap(width, 10))
            b.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
        return new Uri(path);
    }

    [Fact]
    public void GetUserPhotosGivesABitmapPerIndexThenTheCount()
    {
        List<string> got = new List<string>();
        amr.NewRequest(MobileReqType.GetUserPhotos, new Collection<Uri> { Jpeg("a.jpg", 20), Jpeg("b.jpg", 30) },
            new GetUserPhotosDelegate((photo, i, r) => got.Add(Photo(photo, i, r))));
        // Expected: one call per file in order, then a null photo whose index equals the count, 2,
        // with the request Done.
        Assert.Equal(MobileReqStatus.Done, Wait());
        Assert.Equal(new[] { "20 0 Success", "30 1 Success", "null 2 Success" }, got);
    }

    [Fact]
    public void GetFriendsFriendsPhotosReportsOnItsOwnCallback()
    {
        List<string> got = new List<string>();
        amr.NewRequest(MobileReqType.GetFriendsFriendsPhotos, new Collection<Uri> { Jpeg("c.jpg", 40) },
            new GetFriendsFriendsPhotosDelegate((photo, i, r) => got.Add(Photo(photo, i, r))));
        Wait();
        Assert.Equal(new[] { "40 0 Success", "null 1 Success" }, got);
    }

    [Fact]
    public void ASecondRequestLeavesTheFirstItsCallback()
    {
        List<string> first = new List<string>(), second = new List<string>();
        ManualResetEvent issued = new ManualResetEvent(false);
        // The first callback blocks on issued for up to 5 s, so the second request starts while
        // the first is still running.
        amr.NewRequest(MobileReqType.GetUserPhotos, new Collection<Uri> { Jpeg("f.jpg", 20), Jpeg("g.jpg", 30) },
            new GetUserPhotosDelegate((photo, i, r) => { issued.WaitOne(5000); first.Add(Photo(photo, i, r)); }));
        amr.NewRequest(MobileReqType.GetUserPhotos, new Collection<Uri> { Jpeg("h.jpg", 40) },
            new GetUserPhotosDelegate((photo, i, r) => second.Add(Photo(photo, i, r))));
        issued.Set();
        // Waits for all five calls: three from the first request and two from the second.
        for (int n = 0; n < 200 && first.Count + second.Count < 5; n++)
            Thread.Sleep(50);
        Assert.Equal(new[] { "20 0 Success", "30 1 Success", "null 2 Success" }, first);
        Assert.Equal(new[] { "40 0 Success", "null 1 Success" }, second);
    }

    [Fact]
    public void PhotoFailuresReachTheCallbackAndTheRequestFails()
    {
        string notImage = Path.Combine(dir, "note.jpg");
        File.WriteAllText(notImage, new string('x', 200));
        Uri[] missing = { new Uri(Path.Combine(dir, "missing.jpg")) };
        Uri[] text = { new Uri(notImage) };
        // Two good files, so the abort made after the first photo leaves one unread.
        Uri[] aborted = { Jpeg("d.jpg", 20), Jpeg("e.jpg", 20) };

        // Each case pairs its inputs with the outcome the last callback should carry.
        foreach (var c in new[] { Tuple.Create(missing, AmrResult.ExceptionWeb), Tuple.Create(text, AmrResult.ExceptionUnknown), Tuple.Create(aborted, AmrResult.ExceptionAbort) })
        {
            List<string> got = new List<string>();
            amr.NewRequest(MobileReqType.GetUserPhotos, new Collection<Uri>(c.Item1), new GetUserPhotosDelegate((photo, i, r) =>
            {
                // Mono's Bitmap decodes on first use: a non-image fails at photo.Width in Photo, in the request thread
                got.Add(Photo(photo, i, r));
                if (photo != null)
                    amr.AbortReq(Thread.CurrentThread);
            }));
            // Every case is expected to end Failed, with a last call carrying a null photo at
            // index 0.
            Assert.Equal(MobileReqStatus.Failed, Wait());
            Assert.Equal("null 0 " + c.Item2, got.Last());
        }
    }

    [Fact]
    public void GetInboxGivesThatPage()
    {
        string got = null;
        // Page 1 of the 11 messages holds only the eleventh, S10.
        amr.NewRequest(MobileReqType.GetInbox, 1, (ims, r) => got = string.Join(",", ims.Select(m => m.From + ":" + m.Subject + ":" + m.Text)) + " " + r);
        Wait();
        Assert.Equal("F1:S10:T10 Success", got);
    }

    [Fact]
    public void GetWallGivesThatUsersPosts()
    {
        string got = null;
        // Only the post whose wall is 1001 is expected.
        amr.NewRequest(MobileReqType.GetWall, "1001", 0, (uid, wps, r) => got = uid + " " + string.Join(",", wps.Select(p => p.From + ":" + p.Text)) + " " + r);
        Wait();
        Assert.Equal("1001 F2:Hi Success", got);
    }

    [Fact]
    public void GetPokesRereadsTheHomePageOnlyWhenForced()
    {
        // The second poke is written after the services loaded the home page in their constructor.
        XElement data = XElement.Load(account);
        data.Add(new XElement("poke", new XAttribute("uid", "1002"), new XAttribute("name", "F2")));
        data.Save(account);

        List<string> got = new List<string>();
        GetPokesDelegate record = (users, r) => got.Add(Names(users) + " " + r);
        amr.NewRequest(MobileReqType.GetPokes, false, record);
        Wait();
        amr.NewRequest(MobileReqType.GetPokes, true, record);
        Wait();
        // false answers from the cached home page, giving one poke; true reloads it first, giving
        // both.
        Assert.Equal(new[] { "1001:F1 Success", "1001:F1,1002:F2 Success" }, got);
    }

    /// <summary>
    /// A 200 response with body 1.2.3 is expected to reach the callback as 1.2. A 404 gives a null
    /// version, which concatenates as empty before " ExceptionWeb".
    /// </summary>
    [Theory]
    [InlineData(200, "1.2.3", "1.2 Success")]
    [InlineData(404, "gone", " ExceptionWeb")]
    public void GetS2FverReadsTheConfiguredAddress(int status, string body, string expected)
    {
        using (HttpListener listener = new HttpListener())
        {
            listener.Prefixes.Add("http://localhost:8765/s2fver/");
            listener.Start();
            // Answers exactly one request on this fixed prefix with the given status and body.
            listener.BeginGetContext(ar =>
            {
                HttpListenerContext ctx = listener.EndGetContext(ar);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }, null);

            string got = null;
            amr.NewRequest(MobileReqType.GetS2Fver, new GetS2FverDelegate((v, r) => got = v + " " + r));
            Wait();
            Assert.Equal(expected, got);
        }
    }
}
