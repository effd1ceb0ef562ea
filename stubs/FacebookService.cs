// Stand-in for the social network's client library (Facebook.Components, Facebook.Entity) and the
// account on its server: it answers from an XML account file (see stubs/account.xml), with only the
// members that AsyncMobileRequest calls. Lists come in file order, in pages of 10.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

using Facebook.Entity;

namespace Facebook.Entity
{
    public class User
    {
        public string UserId { get; set; }
        public string Name { get; set; }
    }

    public class FriendsFriend
    {
        public string UserId { get; set; }
        public string Name { get; set; }
        public string PictureUrl { get; set; }
    }

    public class InboxMessage
    {
        public string From { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
    }

    public class WallPost
    {
        public string From { get; set; }
        public string Text { get; set; }
    }
}

namespace Facebook.Components
{
    public class FacebookService
    {
        private string accountFile;

        public FacebookService(string accountFile)
        {
            this.accountFile = accountFile;
        }

        public Collection<User> GetFriends(Collection<string> uids)
        {
            IEnumerable<XElement> friends = XElement.Load(accountFile).Elements("friend");
            return FacebookMobileService.Users(uids.SelectMany(uid => friends.Where(f => (string)f.Attribute("uid") == uid)));
        }
    }

    public class FacebookMobileService
    {
        private string accountFile;
        private XElement home;

        public FacebookMobileService(string accountFile)
        {
            this.accountFile = accountFile;
            RefreshHome();
        }

        public bool SetStatus(string text)
        {
            XElement account = XElement.Load(accountFile);
            account.SetAttributeValue("status", text);
            account.Save(accountFile);
            return true;
        }

        public Collection<User> GetFriendRequests()
        {
            return Users(Items("request"));
        }

        public Collection<string> GetUpdatedFriends(int page)
        {
            return new Collection<string>(Page(Items("friend").Where(f => (bool?)f.Attribute("updated") == true), page)
                .Select(f => (string)f.Attribute("uid")).ToList());
        }

        public Collection<FriendsFriend> GetFriendsFriends(string uid, int page)
        {
            return new Collection<FriendsFriend>(Page(Items("friendsfriend").Where(f => (string)f.Attribute("of") == uid), page)
                .Select(f => new FriendsFriend { UserId = (string)f.Attribute("uid"), Name = (string)f.Attribute("name"), PictureUrl = (string)f.Attribute("picture") }).ToList());
        }

        public Collection<InboxMessage> GetMessages(int page)
        {
            return new Collection<InboxMessage>(Page(Items("message"), page)
                .Select(m => new InboxMessage { From = (string)m.Attribute("from"), Subject = (string)m.Attribute("subject"), Text = (string)m.Attribute("text") }).ToList());
        }

        public Collection<WallPost> GetWall(string uid, int page)
        {
            return new Collection<WallPost>(Page(Items("post").Where(p => (string)p.Attribute("wall") == uid), page)
                .Select(p => new WallPost { From = (string)p.Attribute("from"), Text = (string)p.Attribute("text") }).ToList());
        }

        /// <summary>Loads the home page again: the pokes come from it.</summary>
        public void RefreshHome()
        {
            home = XElement.Load(accountFile);
        }

        public Collection<User> GetPokes()
        {
            return Users(home.Elements("poke"));
        }

        private IEnumerable<XElement> Items(string name)
        {
            return XElement.Load(accountFile).Elements(name);
        }

        private static IEnumerable<XElement> Page(IEnumerable<XElement> items, int page)
        {
            return items.Skip(10 * page).Take(10);
        }

        internal static Collection<User> Users(IEnumerable<XElement> items)
        {
            return new Collection<User>(items.Select(u => new User { UserId = (string)u.Attribute("uid"), Name = (string)u.Attribute("name") }).ToList());
        }
    }
}
