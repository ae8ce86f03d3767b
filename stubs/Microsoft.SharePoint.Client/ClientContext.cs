// Stand-in for SharePoint's client library and server: the context, the site's store and the small
// types of the client object model. Calls build the request; ExecuteQuery runs it on the site kept
// in the folder that SHAREPOINT_SITE_DIR names (site.json, and a folder for each list).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Microsoft.SharePoint.Client
{
    public class ClientContext : IDisposable
    {
        readonly List<Action> pending = new List<Action>();

        public ClientContext(string webFullUrl)
        {
            Url = webFullUrl;
            Web = new Web(this);
        }

        public string Url { get; }
        public Web Web { get; }
        /// <summary>
        /// This stub never reads the credentials, unlike the real client, which sends them to the
        /// server to authenticate each request.
        /// </summary>
        public ICredentials Credentials { get; set; }

        internal void Defer(Action action) => pending.Add(action);

        /// <summary>
        /// The retrieval expressions are ignored in this stub, which fetches the whole object. The
        /// real client loads only the named properties.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals)
        {
            Defer(() => (clientObject as ClientObject)?.Fetch());
        }

        public void ExecuteQuery()
        {
            List<Action> request = pending.ToList();
            pending.Clear();
            Site.Check(Url);
            request.ForEach(action => action());
        }

        public void Dispose() => pending.Clear();
    }

    public class ServerException : Exception
    {
        public ServerException(string message) : base(message) { }
    }

    public abstract class ClientObject
    {
        internal Func<string> Locate;

        internal ClientObject(ClientContext context, Func<string> locate = null)
        {
            Context = context;
            Locate = locate;
        }

        public ClientContext Context { get; }
        internal string Location => Locate();
        internal string DiskPath => Site.PathOf(Locate());
        internal string Existing() => Found(DiskPath) ? DiskPath : throw new ServerException("File Not Found.");
        internal virtual bool Found(string path) => System.IO.File.Exists(path) || Directory.Exists(path);
        internal virtual void Fetch() => Existing();
    }

    public abstract class ClientObjectCollection<T> : ClientObject, IEnumerable<T>
    {
        internal List<T> Items = new List<T>();

        internal ClientObjectCollection(ClientContext context) : base(context) { }

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }

    public class FileInformation
    {
        public Stream Stream { get; internal set; }
    }

    public class FileCreationInformation
    {
        public byte[] Content { get; set; }
        public bool Overwrite { get; set; }
        public string Url { get; set; }
    }

    public enum FileSystemObjectType { File, Folder }

    public class ListItemCreationInformation
    {
        public FileSystemObjectType UnderlyingObjectType { get; set; }
        public string LeafName { get; set; }
        public string FolderUrl { get; set; }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }
        public string FolderServerRelativeUrl { get; set; }
    }

    internal class SiteData
    {
        public string Url { get; set; }
        public List<User> Users { get; set; } = new List<User>();
        public List<GroupData> Groups { get; set; } = new List<GroupData>();

        internal int NextId() => Users.Select(u => u.Id).Concat(Groups.Select(g => g.Id)).DefaultIfEmpty().Max() + 1;

        internal GroupData Group(int id) =>
            Groups.FirstOrDefault(g => g.Id == id) ?? throw new ServerException("Group cannot be found.");

        // The site's user with that login, added where there is none.
        internal User Ensure(string loginName, string title, string email)
        {
            if (string.IsNullOrWhiteSpace(loginName))
                throw new ServerException("The user does not exist or is not unique.");
            User user = Users.FirstOrDefault(u => u.LoginName.Equals(loginName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
                Users.Add(user = new User { Id = NextId(), LoginName = loginName, Title = title ?? loginName, Email = email ?? "" });
            return user;
        }
    }

    internal class GroupData
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int OwnerId { get; set; }
        public List<int> UserIds { get; set; } = new List<int>();
    }

    // The site: its folder, its site.json, and the mapping of server-relative URLs to paths there.
    // A site whose Url has a path (a subsite) has its server-relative URLs under that path.
    internal static class Site
    {
        static string Dir => Environment.GetEnvironmentVariable("SHAREPOINT_SITE_DIR") ?? "";
        static string WebPath => new Uri(Read().Url).AbsolutePath.TrimEnd('/');
        static string DataPath => Path.Combine(Dir, "site.json");

        internal static SiteData Read() => JsonSerializer.Deserialize<SiteData>(System.IO.File.ReadAllText(DataPath));

        internal static void Write(SiteData site) =>
            System.IO.File.WriteAllText(DataPath, JsonSerializer.Serialize(site, new JsonSerializerOptions { WriteIndented = true }));

        internal static void Change(Action<SiteData> change)
        {
            SiteData site = Read();
            change(site);
            Write(site);
        }

        // Fails as an unreachable server would for any URL but the site's.
        internal static void Check(string url)
        {
            if (!System.IO.File.Exists(DataPath) || !string.Equals(Read().Url.TrimEnd('/'), url?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                throw new WebException("The remote name could not be resolved: '" + url + "'");
        }

        internal static string PathOf(string url)
        {
            string siteUrl = Read().Url.TrimEnd('/'), webPath = WebPath;
            if (url.StartsWith(siteUrl, StringComparison.OrdinalIgnoreCase))
                url = url.Substring(siteUrl.Length);
            else if (url.StartsWith(webPath + "/", StringComparison.OrdinalIgnoreCase))
                url = url.Substring(webPath.Length);
            else if (url.StartsWith("/"))
                throw new ServerException("File Not Found.");
            string path = Dir;
            foreach (string part in Regex.Split(url, "/+").Where(p => p != ""))
                path = (Directory.Exists(path) ? Directory.EnumerateFileSystemEntries(path) : Enumerable.Empty<string>())
                    .FirstOrDefault(e => Path.GetFileName(e).Equals(part, StringComparison.OrdinalIgnoreCase)) ?? Path.Combine(path, part);
            return path;
        }

        internal static string UrlOf(string path) => WebPath + "/" + Path.GetRelativePath(Dir, path).Replace('\\', '/');

        // Each folder at the site's root is a document library, each folder under Lists/ a list.
        internal static IEnumerable<string> Lists()
        {
            string lists = PathOf(WebPath + "/Lists");
            return Directory.GetDirectories(Dir).Where(d => d != lists)
                .Concat(Directory.Exists(lists) ? Directory.GetDirectories(lists) : new string[0]);
        }

        internal static bool IsLibrary(string path) => !UrlOf(path).StartsWith(WebPath + "/Lists/", StringComparison.OrdinalIgnoreCase);
    }
}
