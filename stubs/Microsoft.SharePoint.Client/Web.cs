// Stand-in for SharePoint's client library and server: the site's lists, folders, files and items,
// each one a folder or file below the site's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class Web : ClientObject
    {
        internal Web(ClientContext context) : base(context)
        {
            Lists = new ListCollection(this);
            SiteGroups = new GroupCollection(context);
        }

        bool loaded;

        // Read only once loaded, as with the real client.
        public string ServerRelativeUrl => loaded ? "/" + new Uri(Context.Url).AbsolutePath.Trim('/')
            : throw new InvalidOperationException("The property or field 'ServerRelativeUrl' has not been initialized.");
        public string Url => Context.Url.TrimEnd('/');
        public ListCollection Lists { get; }
        public GroupCollection SiteGroups { get; }

        internal override void Fetch() => loaded = true;

        public File GetFileByServerRelativeUrl(string serverRelativeUrl) => new File(Context, () => serverRelativeUrl);

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl) => new Folder(Context, () => serverRelativeUrl);

        /// <summary>
        /// This stub adds any non-blank login as a new site user. The real server resolves the
        /// login and fails with "The user does not exist or is not unique" when it cannot.
        /// </summary>
        public User EnsureUser(string logonName)
        {
            User user = new User();
            Context.Defer(() => Site.Change(site => user.Fill(site.Ensure(logonName, null, null))));
            return user;
        }
    }

    public class List : ClientObject
    {
        internal List(Web web, string title) : base(web.Context)
        {
            ParentWeb = web;
            Title = title;
            Locate = () => Site.UrlOf(Site.Lists().FirstOrDefault(l => Path.GetFileName(l).Equals(title, StringComparison.OrdinalIgnoreCase))
                ?? throw new ServerException("List '" + title + "' does not exist at site with URL '" + Context.Url + "'."));
            RootFolder = new Folder(Context, Locate);
        }

        public string Title { get; private set; }
        public int BaseTemplate { get; private set; }
        public int ItemCount { get; private set; }
        public DateTime LastItemModifiedDate { get; private set; }
        public Folder RootFolder { get; }
        public Web ParentWeb { get; }

        internal override void Fetch()
        {
            string path = DiskPath;
            string[] entries = Directory.GetFileSystemEntries(path, "*", SearchOption.AllDirectories);
            Title = Path.GetFileName(path);
            BaseTemplate = Site.IsLibrary(path) ? 101 : 100;
            ItemCount = entries.Length;
            LastItemModifiedDate = entries.Append(path).Max(e => System.IO.File.GetLastWriteTimeUtc(e));
        }

        public ListItem AddItem(ListItemCreationInformation parameters) =>
            new ListItem(this, () => (parameters.FolderUrl ?? Location) + "/" + parameters.LeafName, parameters);

        public ListItemCollection GetItems(CamlQuery query) => new ListItemCollection(this, query);
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        readonly Web web;

        internal ListCollection(Web web) : base(web.Context) { this.web = web; }

        public List GetByTitle(string title) => new List(web, title);

        internal override void Fetch()
        {
            Items = Site.Lists().Select(l => new List(web, Path.GetFileName(l))).ToList();
            Items.ForEach(l => l.Fetch());
        }
    }

    public class Folder : ClientObject
    {
        internal Folder(ClientContext context, Func<string> locate) : base(context, locate)
        {
            Files = new FileCollection(this);
            Folders = new FolderCollection(this);
        }

        public string Name => Path.GetFileName(DiskPath);
        public string ServerRelativeUrl => Site.UrlOf(DiskPath);
        public FileCollection Files { get; }
        public FolderCollection Folders { get; }

        internal override bool Found(string path) => Directory.Exists(path);
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        readonly Folder parent;

        internal FolderCollection(Folder parent) : base(parent.Context) { this.parent = parent; }

        public Folder Add(string url)
        {
            Folder folder = new Folder(Context, () => parent.Location + "/" + url);
            Context.Defer(() => Directory.CreateDirectory(Path.Combine(parent.Existing(), url)));
            return folder;
        }

        internal override void Fetch() =>
            Items = Directory.GetDirectories(parent.Existing()).Select(d => new Folder(Context, () => Site.UrlOf(d))).ToList();
    }

    public class File : ClientObject
    {
        internal File(ClientContext context, Func<string> locate) : base(context, locate) { }

        public string Name => Path.GetFileName(DiskPath);

        internal override bool Found(string path) => System.IO.File.Exists(path);

        public ClientResult<Stream> OpenBinaryStream()
        {
            ClientResult<Stream> result = new ClientResult<Stream>();
            Context.Defer(() => result.Value = new MemoryStream(System.IO.File.ReadAllBytes(Existing())));
            return result;
        }

        // Reads at once, not in the context's request.
        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            Site.Check(context.Url);
            File file = new File(context, () => serverRelativeUrl);
            return new FileInformation { Stream = new MemoryStream(System.IO.File.ReadAllBytes(file.Existing())) };
        }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        readonly Folder parent;

        internal FileCollection(Folder parent) : base(parent.Context) { this.parent = parent; }

        public File Add(FileCreationInformation parameters)
        {
            Context.Defer(() =>
            {
                string path = Path.Combine(parent.Existing(), parameters.Url);
                if (System.IO.File.Exists(path) && !parameters.Overwrite)
                    throw new ServerException("A file with the name " + Site.UrlOf(path) + " already exists.");
                System.IO.File.WriteAllBytes(path, parameters.Content);
            });
            return new File(Context, () => parent.Location + "/" + parameters.Url);
        }

        internal override void Fetch() =>
            Items = Directory.GetFiles(parent.Existing()).Select(f => new File(Context, () => Site.UrlOf(f))).ToList();
    }

    public class ListItem : ClientObject
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly ListItemCreationInformation creation;

        internal ListItem(List list, Func<string> locate, ListItemCreationInformation creation = null) : base(list.Context, locate)
        {
            ParentList = list;
            this.creation = creation;
            Folder = new Folder(Context, () => Location);
        }

        public List ParentList { get; }
        public Folder Folder { get; }

        public object this[string fieldName]
        {
            get => values.TryGetValue(fieldName, out object value) ? value : fieldName switch
            {
                "FileRef" => Site.UrlOf(DiskPath),
                "FileDirRef" => Site.UrlOf(Path.GetDirectoryName(DiskPath)),
                "FileLeafRef" or "Title" => Path.GetFileName(DiskPath),
                "FSObjType" => Directory.Exists(DiskPath) ? 1 : 0,
                _ => null
            };
            set => values[fieldName] = value;
        }

        // Creates the new folder, or renames the item to its FileLeafRef.
        public void Update() => Context.Defer(() =>
        {
            // Only creation and a set FileLeafRef are acted on. Other values set through the
            // indexer are never saved in this stub, unlike SharePoint, which writes every set
            // field on Update.
            if (creation != null)
            {
                Directory.CreateDirectory(Path.Combine(new Folder(Context, () => creation.FolderUrl ?? ParentList.Location).Existing(), creation.LeafName));
            }
            else if (values.TryGetValue("FileLeafRef", out object name))
            {
                string path = Existing(), moved = Path.Combine(Path.GetDirectoryName(path), name.ToString());
                if (Directory.Exists(path))
                    Directory.Move(path, moved);
                else
                    System.IO.File.Move(path, moved);
                string url = Site.UrlOf(moved);
                Locate = () => url;
            }
        });

        public void DeleteObject() => Context.Defer(() =>
        {
            string path = Existing();
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            else
                System.IO.File.Delete(path);
        });
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        readonly List list;
        readonly CamlQuery query;

        internal ListItemCollection(List list, CamlQuery query) : base(list.Context)
        {
            this.list = list;
            this.query = query;
        }

        public int Count => Items.Count;
        public ListItem this[int index] => Items[index];

        // The items below the query's folder, every level for Scope="RecursiveAll", for which each <Eq> of its <Where> holds.
        internal override void Fetch()
        {
            XElement view = XElement.Parse(query.ViewXml);
            // This stub honours only the <Eq> elements, all of which must hold even under <Or>.
            // Other CAML operators and RowLimit are ignored, unlike SharePoint, which applies the
            // whole query.
            var conditions = view.Descendants("Where").Descendants("Eq")
                .Select(eq => (Field: (string)eq.Element("FieldRef").Attribute("Name"), Value: (string)eq.Element("Value"))).ToList();
            string folder = new Folder(Context, () => query.FolderServerRelativeUrl ?? list.Location).Existing();
            SearchOption scope = (string)view.Attribute("Scope") == "RecursiveAll" ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            Items = Directory.GetFileSystemEntries(folder, "*", scope)
                .Select(e => new ListItem(list, () => Site.UrlOf(e)))
                .Where(item => conditions.All(c => string.Equals(item[c.Field]?.ToString(), c.Value, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }
    }
}
