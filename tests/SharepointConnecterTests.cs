using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.SharePoint.Client;
using SharepointConnecter;
using Xunit;

// Each test works on a fresh copy of stubs/sharepoint-site, kept by the SharePoint stand-in.
public class SharepointConnecterTests
{
    const string SiteUrl = "http://localhost/";
    readonly string site, prog;
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own connector, log and
    /// site copy.
    /// </summary>
    readonly SharepointConnecter.SharepointConnecter connector = new SharepointConnecter.SharepointConnecter();

    public SharepointConnecterTests()
    {
        string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        site = Path.Combine(root, "site");
        prog = Directory.CreateDirectory(Path.Combine(root, "prog")).FullName;
        // The sample site is copied into the build output, beside the test assembly.
        string sample = Path.Combine(AppContext.BaseDirectory, "sharepoint-site");
        foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(site, Path.GetRelativePath(sample, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            System.IO.File.Copy(file, copy);
        }
        // The variable is process-wide. Tests of one class run one after another under xUnit, so
        // each sees only its own copy.
        Environment.SetEnvironmentVariable("SHAREPOINT_SITE_DIR", site);
        Connect(true, SiteUrl);
    }

    /// <summary>
    /// Downloads report.txt from Shared Documents into prog and uploads into "/Shared Documents".
    /// after2010 picks which download path the connector takes.
    /// </summary>
    void Connect(bool after2010, string url) =>
        connector.InitConnData(url, "alice", "alice-password", "", after2010, SiteUrl + "Shared Documents/report.txt",
            "", "report.txt", "/Shared Documents", prog);

    string Log() => connector.GetMsgLogText("");

    [Fact]
    public void InitConnDataReadsTheIniBesideTheProgramAndConnects()
    {
        // A host that is not managed code, as a COM client, has no entry assembly.
        Assembly entry = Assembly.GetEntryAssembly();
        // With a null entry assembly, the connector has to find its ini some other way. The
        // asserts below show it reads the one in AppContext.BaseDirectory. The finally block
        // restores the entry assembly for later tests.
        Assembly.SetEntryAssembly(null);
        try { connector.InitConnData(); }
        finally { Assembly.SetEntryAssembly(entry); }
        Assert.Equal(SiteUrl, connector.shConn.SPO_URL);
        Assert.True(connector.shConn.ISOverShar2010);
        Assert.Equal("/Lists/Tasks/Archive", connector.shConn.Upload_File_FolderName);
        Assert.Equal(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), connector.shConn.ProgPath);
        Assert.True(connector.TestConnection());
    }

    [Fact]
    public void TestConnectionFailsForASiteThatIsNotThere()
    {
        Connect(true, SiteUrl + "missing");
        Assert.False(connector.TestConnection());
        Assert.StartsWith("Error Occured", Log());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DownloadFileWritesTheSiteFileAndRecordsItsName(bool after2010)
    {
        Connect(after2010, SiteUrl);
        Assert.True(connector.DownloadFile(out string fname));
        Assert.Equal(Path.Combine(prog, "report.txt"), fname);
        Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(site, "Shared Documents", "report.txt")), System.IO.File.ReadAllBytes(fname));
        // A download also records the file name under [outPut] filename in the ini in prog.
        Assert.Equal("report.txt", IniFileHelper.ReadValue("outPut", "filename", Path.Combine(prog, "SharepointAccess.ini"), ""));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DownloadFileOfAMissingFileFails(bool after2010)
    {
        Connect(after2010, SiteUrl);
        connector.shConn.Download_File_URL = SiteUrl + "Shared Documents/missing.txt";
        Assert.False(connector.DownloadFile(out string fname));
        Assert.StartsWith("Error OccuredFile Not Found.", Log());
    }

    [Fact]
    public void UploadFilePutsTheFileInAnExistingFolder()
    {
        string local = Path.Combine(prog, "notes.txt");
        System.IO.File.WriteAllText(local, "notes");
        Assert.True(connector.UploadFile("/Shared Documents", local));
        Assert.Equal("notes", System.IO.File.ReadAllText(Path.Combine(site, "Shared Documents", "notes.txt")));
        Assert.False(connector.UploadFile("/Shared Documents/Missing", local));
    }

    [Fact]
    public void GetAllUsersLogsGroupSevenAndGetAllUsersAndGroupEveryGroup()
    {
        Assert.True(connector.getallUsers());
        // Each user line has two spaces before "ID". These two users are the sample's members of
        // group 7.
        Assert.Equal("\nUser: Alice Martin  ID: 10 Email: alice@localhost Login Name: alice"
            + "\nUser: Bob Keller  ID: 11 Email: bob@localhost Login Name: bob", Log());
        Assert.True(connector.getallUsersandGroup());
        Assert.EndsWith("\nGroup: Members  ID: 7\nUser: Alice Martin  ID: 10 Email: alice@localhost Login Name: alice"
            + "\nUser: Bob Keller  ID: 11 Email: bob@localhost Login Name: bob", Log());
    }

    [Fact]
    public void AddUserPutsTheUserInItsGroupAndFailsForAnUnknownGroup()
    {
        connector.InitUserData(0, "carol", "Carol Night", "carol@localhost", 7);
        Assert.True(connector.AddUSer());
        connector.getallUsers();
        // NextId returns the highest user or group id plus one, so carol gets 12 after the
        // sample's 11.
        Assert.EndsWith("\nUser: Carol Night  ID: 12 Email: carol@localhost Login Name: carol", Log());
        connector.InitUserData(0, "dave", "Dave", "dave@localhost", 99);
        Assert.False(connector.AddUSer());
        Assert.StartsWith("Error OccuredGroup cannot be found.", Log());
    }

    [Fact]
    public void AddGroupMakesTheGroupWithItsOwnerAndMemberAndRefusesATitleInUse()
    {
        connector.InitGroupData(0, "Editors", "Edit the site", "Editors", "alice", "erin", 0);
        Assert.True(connector.AddGroup());
        // Groups[1] is the group just added, after the sample's group at index 0.
        JsonNode group = JsonNode.Parse(System.IO.File.ReadAllText(Path.Combine(site, "site.json")))["Groups"][1];
        Assert.Equal("Editors", (string)group["Title"]);
        // 10 is alice's id in the sample, so the owner is resolved by login name.
        Assert.Equal(10, (int)group["OwnerId"]);
        connector.getallUsersandGroup();
        // erin is new: EnsureUser gives her id 12, with her login as title and an empty email. The
        // group then gets the next id, 13.
        Assert.EndsWith("\nGroup: Editors  ID: 13\nUser: erin  ID: 12 Email:  Login Name: erin", Log());
        // Adding a second group with the title Editors fails.
        Assert.False(connector.AddGroup());
    }

    [Fact]
    public void GetFolderAndGetFolderTreeLogTheSitesFoldersAndFiles()
    {
        // Archive in the Tasks list holds only readme.txt.
        connector.InitFolderData("", "Tasks", "Archive");
        Assert.True(connector.GetFolder());
        Assert.Equal("\nreadme.txt", Log());
        Directory.CreateDirectory(Path.Combine(site, "Shared Documents", "Plans"));
        System.IO.File.WriteAllText(Path.Combine(site, "Shared Documents", "Plans", "plan.txt"), "plan");
        Assert.True(connector.GetFolderTree());
        // The list's BaseTemplate, 101 for a document library, is printed straight after its
        // title.
        Assert.StartsWith("\nreadme.txt\n\tLibrary: Shared Documents101\n - ", Log());
        Assert.EndsWith("\n\tCount:->3\n/Shared Documents/Plans\nFolder :Plans\nFolder :Plans|File:plan.txt\nplan.txt", Log());
    }

    [Fact]
    public void CreateFolderMethodsMakeTheirFolders()
    {
        using ClientContext ctx = connector.GetContextObject();
        Assert.True(connector.CreateFolder("Shared Documents", "One", ctx));
        Assert.True(connector.CreateFolder_ClientOM("Tasks", "Two"));
        Assert.False(connector.CreateFolder_ClientOM("Missing", "Two"));
        Assert.True(connector.CreateFolder_5(SiteUrl, "Tasks", "Archive", "Three"));
        Folder ab = connector.CreateFolder_4(ctx, "Shared Documents", "Shared Documents", "A/B");
        Assert.Equal("/Shared Documents/A/B", ab.ServerRelativeUrl);
        // Creating A/B again through a new context returns the existing folder rather than
        // failing.
        Assert.Equal(ab.ServerRelativeUrl, connector.CreateFolder_4(connector.GetContextObject(), "Shared Documents", "Shared Documents", "A/B").ServerRelativeUrl);
        Assert.True(connector.CreateFolderInternal(ctx.Web, ab, "C"));
        List tasks = ctx.Web.Lists.GetByTitle("Tasks");
        // "archive" matches the existing Archive folder without regard to case, and Four is then
        // created inside it.
        Folder four = connector.EnsureAndGetTargetFolder(ctx, tasks, new List<string> { "archive", "Four" });
        Assert.Equal("/Lists/Tasks/Archive/Four", four.ServerRelativeUrl);
        ListItem five = tasks.AddItem(new ListItemCreationInformation { UnderlyingObjectType = FileSystemObjectType.Folder, LeafName = "Five", FolderUrl = four.ServerRelativeUrl });
        five.Update();
        // GetListItemFolder of the item Five gives its parent folder, Four.
        Assert.Equal("Four", connector.GetListItemFolder(five).Name);
        foreach (string folder in new[] { "Shared Documents/One", "Lists/Tasks/Two", "Lists/Tasks/Archive/Three", "Shared Documents/A/B/C", "Lists/Tasks/Archive/Four/Five" })
            Assert.True(Directory.Exists(Path.Combine(site, folder)), folder);
    }

    [Fact]
    public void CreateFolder_4MakesNestedFoldersOnASubsite()
    {
        string json = Path.Combine(site, "site.json");
        // Moving site.json's Url to a subsite makes every server-relative URL begin with
        // /sites/team.
        System.IO.File.WriteAllText(json, System.IO.File.ReadAllText(json).Replace(SiteUrl, SiteUrl + "sites/team/"));
        Connect(true, SiteUrl + "sites/team/");
        Folder ab = connector.CreateFolder_4(connector.GetContextObject(), "Shared Documents", "Shared Documents", "A/B");
        Assert.Equal("/sites/team/Shared Documents/A/B", ab.ServerRelativeUrl);
        // On disk the folders still sit at the root of the site copy.
        Assert.True(Directory.Exists(Path.Combine(site, "Shared Documents", "A", "B")));
    }

    [Fact]
    public void SearchRenameAndDeleteFolderFindTheListsFolder()
    {
        // Both expected paths begin with the lower-case "/lists/", and an empty middle argument is
        // left out.
        Assert.Equal("/lists/Tasks/Archive", connector.GetFullPath("Tasks", "", "Archive"));
        Assert.Equal("/lists/Tasks/Archive/Old", connector.GetFullPath("Tasks", "Archive", "Old"));
        Assert.True(connector.SearchFolder(SiteUrl, "Tasks", "Archive"));
        // Renaming moves the folder together with its content, as the readme.txt check shows.
        Assert.True(connector.RenameFolder(SiteUrl, "Tasks", "", "Archive", "Old"));
        Assert.True(System.IO.File.Exists(Path.Combine(site, "Lists", "Tasks", "Old", "readme.txt")));
        Assert.False(connector.SearchFolder(SiteUrl, "Tasks", "Archive"));
        Assert.StartsWith("Error OccuredFile Not Found.", Log());
        Assert.True(connector.DeleteFolder(SiteUrl, "Tasks", "", "Old"));
        Assert.False(Directory.Exists(Path.Combine(site, "Lists", "Tasks", "Old")));
    }

    [Fact]
    public void ShowMsgTextPutsMessagesFirstAndShowMsgLogTextLast()
    {
        connector.ShowMsgLogText("second");
        connector.ShowMsgText("first");
        // ShowMsgText puts its text before the log with a blank line between, while ShowMsgLogText
        // appends.
        Assert.Equal("first\n\nsecond", connector.GetMsgLogText(""));
    }

    [Fact]
    public void IniFileHelperReplacesKeysWithoutRegardToCaseAndFallsBackToTheDefault()
    {
        string ini = Path.Combine(prog, "test.ini");
        Assert.Equal("none", IniFileHelper.ReadValue("A", "k", ini, "none"));
        IniFileHelper.WriteValue("A", "k", ini, "1");
        IniFileHelper.WriteValue("B", "k", ini, "2");
        // Section and key match without regard to case, so this replaces the "k=1" line in [A] and
        // rewrites the key as "K".
        IniFileHelper.WriteValue("a", "K", ini, "3");
        Assert.Equal("3", IniFileHelper.ReadValue("A", "k", ini, ""));
        Assert.Equal("none", IniFileHelper.ReadValue("B", "x", ini, "none"));
        // No new [a] section is added, and the new key line stays inside [A], before [B].
        Assert.Equal(new[] { "[A]", "K=3", "[B]", "k=2" }, System.IO.File.ReadAllLines(ini));
    }
}
