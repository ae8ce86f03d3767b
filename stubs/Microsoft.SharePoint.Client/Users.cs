// Stand-in for SharePoint's client library and server: the site's users and groups, kept in its site.json.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class User
    {
        public int Id { get; set; }
        public string LoginName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }

        internal void Fill(User user)
        {
            Id = user.Id;
            LoginName = user.LoginName;
            Title = user.Title;
            Email = user.Email;
        }
    }

    public class UserCreationInformation
    {
        public string Email { get; set; }
        public string LoginName { get; set; }
        public string Title { get; set; }
    }

    public class GroupCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class Group : ClientObject
    {
        internal Group(ClientContext context, int id) : base(context)
        {
            Id = id;
            Users = new UserCollection(this);
        }

        public int Id { get; internal set; }
        public string Title { get; internal set; }
        public UserCollection Users { get; }
        public User Owner { get; set; }

        /// <summary>
        /// Update in this stub writes only Owner to the site, and only when Owner is not null;
        /// SharePoint's own Group.Update also sends other changed group properties, such as Title
        /// or Description, which this stub's Group cannot set.
        /// </summary>
        public void Update() => Context.Defer(() => Site.Change(site =>
        {
            GroupData group = site.Group(Id);
            if (Owner != null)
                group.OwnerId = Owner.Id;
        }));
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        internal GroupCollection(ClientContext context) : base(context) { }

        public Group GetById(int id) => new Group(Context, id);

        public Group Add(GroupCreationInformation parameters)
        {
            Group group = new Group(Context, 0) { Title = parameters.Title };
            Context.Defer(() => Site.Change(site =>
            {
                if (site.Groups.Any(g => g.Title.Equals(parameters.Title, StringComparison.OrdinalIgnoreCase)))
                    throw new ServerException("The specified name is already in use.");
                group.Id = site.NextId();
                site.Groups.Add(new GroupData { Id = group.Id, Title = parameters.Title, Description = parameters.Description });
            }));
            return group;
        }

        internal override void Fetch() =>
            Items = Site.Read().Groups.Select(g => new Group(Context, g.Id) { Title = g.Title }).ToList();
    }

    public class UserCollection : ClientObjectCollection<User>
    {
        readonly Group group;

        internal UserCollection(Group group) : base(group.Context) { this.group = group; }

        public User Add(UserCreationInformation parameters) =>
            Join(new User(), site => site.Ensure(parameters.LoginName, parameters.Title, parameters.Email));

        public User AddUser(User user) => Join(user, site => site.Ensure(user.LoginName, user.Title, user.Email));

        // Adds the user that find gives to the group, and fills user with it.
        User Join(User user, Func<SiteData, User> find)
        {
            Context.Defer(() => Site.Change(site =>
            {
                GroupData data = site.Group(group.Id);
                User found = find(site);
                if (!data.UserIds.Contains(found.Id))
                    data.UserIds.Add(found.Id);
                user.Fill(found);
            }));
            return user;
        }

        internal override void Fetch()
        {
            SiteData site = Site.Read();
            Items = site.Group(group.Id).UserIds.Select(id => site.Users.First(u => u.Id == id)).ToList();
        }
    }
}
