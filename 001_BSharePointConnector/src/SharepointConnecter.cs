/*
 * Connects a COM-visible client to a SharePoint site through the client object model, to download
 * and upload files, list users and groups, and create, find, rename and delete folders. Connection
 * settings come either from InitConnData arguments or from SharepointAccess.ini beside the
 * assembly, and are held in shConn. Every remote method builds a credentialed ClientContext
 * through GetContextObject, so InitConnData must run first. Request methods queue loads, send them
 * with ExecuteQuery, and report failures as a false result. Progress and error text build up in
 * txtErrorMsg, which callers read back through GetMsgLogText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using SP = Microsoft.SharePoint.Client;
using System.Reflection;


namespace SharepointConnecter
{
    /// <summary>
    /// With ClassInterfaceType.None no automatic class interface is generated, so COM clients reach
    /// this object only through ISharePointConnecterInterface; MarshalByRefObject makes calls from
    /// another AppDomain go through a proxy.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SharepointConnecter : System.MarshalByRefObject, ISharePointConnecterInterface
    {
        /// <summary>
        /// Connection and file settings filled by either InitConnData overload and read by
        /// GetContextObject, the download methods and DownloadFile.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public struct TSharepoinConnection
        {
            /// <summary>
            /// Site URL used to build each ClientContext; GetFileAfetr2010 and GetFile2010 also
            /// match it as a case-insensitive regex pattern and cut it out of Download_File_URL.
            /// </summary>
            public string SPO_URL;
            public string SPO_USERNAME;
            public string SPO_PASSWORD;
            /// <summary>
            /// Applied to the credential only when non-empty after trimming, so it must not be null
            /// when GetContextObject runs.
            /// </summary>
            public string Spo_DOMAIN;
            /// <summary>
            /// True sends DownloadFile to GetFileAfetr2010 (OpenBinaryStream); false sends it to
            /// GetFile2010 (OpenBinaryDirect).
            /// </summary>
            public bool ISOverShar2010;
            /// <summary>
            /// Absolute URL of the file to download; its last path segment becomes the local file
            /// name.
            /// </summary>
            public string Download_File_URL;
            public string Upload_File_Full_Name;
            public string Upload_File_ShornName;
            public string Upload_File_FolderName;
            /// <summary>
            /// Folder that receives downloaded files and whose SharepointAccess.ini gets the output
            /// file name.
            /// </summary>
            public string ProgPath;
        }

        /// <summary>
        /// Input for AddUSer, which adds a user with these email, login and title values to the
        /// site group U_Group_ID.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public struct TUserData
        {
            public int User_ID;
            public string Log_Name;
            public string Title_Name;
            public string U_Email;
            public int U_Group_ID;
        }
        /// <summary>
        /// Input for AddGroup: Group_Title and Group_Desc describe the new group, Group_Owener
        /// becomes its owner and Group_Member its one initial member.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public struct TGroupData
        {
            public int Group_ID;
            public string Group_Name;
            public string Group_Desc;
            public string Group_Title;
            public string Group_Owener;

            public string Group_Member;
            public int U_Group_ID;
        }
        /// <summary>
        /// Input for GetFolder: Root_Folder is looked up as a list title, and FolderName is matched
        /// exactly against that list's top-level folder names.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public struct TFolderData
        {
            public string Parent_Folder;
            public string Root_Folder;
            public string FolderName;
        }
        /// <summary>
        /// These are fields holding structs, not properties, so assignments such as shConn.SPO_URL
        /// = ... change the stored value in place; as properties, those member assignments would
        /// not compile.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public TSharepoinConnection shConn = new TSharepoinConnection();
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public TUserData shUser = new TUserData();
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public TGroupData shGroup = new TGroupData();
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public TFolderData shFolder= new TFolderData();
        /// <summary>
        /// Shared message buffer: ShowMsgText puts error and status text in front, and
        /// ShowMsgLogText appends listing lines at the end.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public string txtErrorMsg;
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public string txtLog;
        /// <summary>
        /// Copies every argument into shConn without checking; a null Spo_DOMAIN makes
        /// GetContextObject throw on Trim.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void InitConnData(string SPO_URL, string SPO_USERNAME, string SPO_PASSWORD,
                string Spo_DOMAIN, bool ISOverShar2010, string Download_File_URL,
                string Upload_File_Full_Name, string Upload_File_ShornName,
                string Upload_File_FolderName,string ProgPath)
        {
            shConn.SPO_URL = SPO_URL;
            shConn.SPO_USERNAME = SPO_USERNAME;
            shConn.SPO_PASSWORD = SPO_PASSWORD;
            shConn.Spo_DOMAIN = Spo_DOMAIN;
            shConn.ISOverShar2010 = ISOverShar2010;
            shConn.Download_File_URL = Download_File_URL;
            shConn.Upload_File_Full_Name = Upload_File_Full_Name;
            shConn.Upload_File_ShornName = Upload_File_ShornName;
            shConn.Upload_File_FolderName = Upload_File_FolderName;
            shConn.ProgPath=ProgPath;

        }
        /// <summary>
        /// Rebuilds shConn from SharepointAccess.ini in the assembly's folder; a missing key gives
        /// an empty string, so Spo_DOMAIN is never null on this path.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void InitConnData()
        {
            // Starting from a fresh struct clears any values left by an earlier call.
            shConn = new TSharepoinConnection();
            string workpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string path = Path.Combine(workpath, "SharepointAccess.ini");
            shConn.SPO_URL = IniFileHelper.ReadValue("Connection", "SPO_URL", path, "");
            shConn.SPO_USERNAME = IniFileHelper.ReadValue("Connection", "SPO_USERNAME", path, "");
            shConn.SPO_PASSWORD = IniFileHelper.ReadValue("Connection", "SPO_PASSWORD", path, "");
            shConn.Spo_DOMAIN = IniFileHelper.ReadValue("Connection", "MY_DOMAIN", path, "");
           string isAfter2010=IniFileHelper.ReadValue("Input", "ISOverShar2010", path, "false");
            

           
            // Trims and upper-cases before comparing, so " true " or "True" turns the flag on,
            // while any other value, including the default "false", turns it off.
            if (isAfter2010.ToUpper().Trim() == bool.TrueString.ToUpper())
                shConn.ISOverShar2010 = true;
            else
                shConn.ISOverShar2010 = false;

            shConn.Download_File_URL = IniFileHelper.ReadValue("Input", "FILE_DOWNLOAD_URL", path, "");
            shConn.Upload_File_Full_Name = IniFileHelper.ReadValue("Input", "FILE_UpLOAD_URL", path, "");
            shConn.Upload_File_ShornName = IniFileHelper.ReadValue("Input", "FILE_UpLOAD_ShortName", path, "");
            shConn.Upload_File_FolderName = IniFileHelper.ReadValue("Input", "FILE_UpLOAD_FolderName", path, "");
            // Downloads go to the folder holding the assembly, the same place the ini was read
            // from.
            shConn.ProgPath = workpath;

            
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void InitFolderData(string Parent_Folder, string Root_Folder, string FolderName)
        {
            shFolder.Parent_Folder = Parent_Folder;
            shFolder.Root_Folder = Root_Folder;
            shFolder.FolderName = FolderName;
        }
         [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void InitGroupData(int Group_ID, string Group_Name, string Group_Desc,
                string Group_Title, string Group_Owener, string Group_Member, int U_Group_ID)
        {
            shGroup.Group_ID = Group_ID;
            shGroup.Group_Name = Group_Name;
            shGroup.Group_Desc = Group_Desc;
            shGroup.Group_Title = Group_Title;
            shGroup.Group_Owener = Group_Owener;
            shGroup.Group_Member = Group_Member;
            shGroup.U_Group_ID = U_Group_ID;

        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void InitUserData(int User_ID, string Log_Name, string Title_Name, string U_Email,
                                      int U_Group_ID)
        {
            shUser.User_ID = User_ID;
            shUser.Log_Name = Log_Name;
            shUser.Title_Name = Title_Name;
            shUser.U_Email = U_Email;
            shUser.U_Group_ID = U_Group_ID;


        }
        /// <summary>
        /// Copies the input in 16 KB chunks until Read returns 0, then returns a new MemoryStream
        /// over the bytes. The result is seekable, has a known Length for DownloadFile, and does
        /// not depend on the ClientContext, which the callers dispose as they return.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public Stream ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return new MemoryStream(ms.ToArray());
            }
        }

        /// <summary>
        /// The returned context is not yet connected; the credentials are used on its first
        /// ExecuteQuery. Callers own the context and dispose it.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public SP.ClientContext GetContextObject()
        {

            SP.ClientContext ctx = new SP.ClientContext(shConn.SPO_URL);
            NetworkCredential cred = new NetworkCredential();

            // The domain is set only when it has content after trimming, so a blank setting sends
            // just the user name and password.
            if (shConn.Spo_DOMAIN.Trim() != string.Empty)
                cred.Domain = shConn.Spo_DOMAIN;
          
                cred.UserName = shConn.SPO_USERNAME;
                cred.Password = shConn.SPO_PASSWORD;
               ctx.Credentials = cred;
               return ctx;
        }
        /// <summary>
        /// Joins two URL parts with exactly one slash; for example "/sites/a/" and "/Docs/x.docx"
        /// give "/sites/a/Docs/x.docx".
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public string CombineUrl(string path1, string path2)
        {

            return path1.TrimEnd('/') + '/' + path2.TrimStart('/');
        }
        /// <summary>
        /// Downloads shConn.Download_File_URL through File.OpenBinaryStream, which runs in the same
        /// batched request as the file load, and returns an in-memory copy.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public Stream GetFileAfetr2010()
        {
            //Read file Sharepoint 2013 and 365
            using (SP.ClientContext ctx = GetContextObject())
            {

                SP.Web web = ctx.Web;
                ctx.Load(web, website => website.ServerRelativeUrl);
                // The first round trip fetches only ServerRelativeUrl, which the path join below
                // needs.
                ctx.ExecuteQuery();
                // Strips the site URL from the download URL, ignoring case. If Download_File_URL
                // is SPO_URL followed by /Docs/x.docx, the remainder /Docs/x.docx joined with
                // ServerRelativeUrl /sites/a gives /sites/a/Docs/x.docx.
                Regex regex = new Regex(shConn.SPO_URL, RegexOptions.IgnoreCase);
                string relativeFileUrl = regex.Replace(shConn.Download_File_URL, string.Empty);
                //Get-File using file handle
                string fileServerRelativeUrl = CombineUrl(web.ServerRelativeUrl, relativeFileUrl);
                SP.File file = web.GetFileByServerRelativeUrl(fileServerRelativeUrl);
                ctx.Load(file);
                SP.ClientResult<Stream> data = file.OpenBinaryStream();
                // The ClientResult stream has a value only after this query completes.
                ctx.ExecuteQuery();
                txtErrorMsg = "Qury Done " + "\n" + txtErrorMsg;

                // The copy is taken before the using block disposes the context.
                Stream copied = ReadFully(data.Value);


                return copied;

            }
        }

        /// <summary>
        /// Downloads the same file as GetFileAfetr2010, but reads the content through
        /// File.OpenBinaryDirect, which sends its own request straight away.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public Stream GetFile2010()
        {
            //Read file Sharepoint 2007 and 2010
            using (SP.ClientContext ctx = GetContextObject())
            {

                SP.Web web = ctx.Web;
                ctx.Load(web, website => website.ServerRelativeUrl);
                ctx.ExecuteQuery();
                Regex regex = new Regex(shConn.SPO_URL, RegexOptions.IgnoreCase);
                string relativeFileUrl = regex.Replace(shConn.Download_File_URL, string.Empty);
                //Get-File using file handle
                string fileServerRelativeUrl = CombineUrl(web.ServerRelativeUrl, relativeFileUrl);
                // This call fetches the content at once, outside the ExecuteQuery batch, and
                // returns it as FileInformation.Stream.
                SP.FileInformation data = SP.File.OpenBinaryDirect(ctx, fileServerRelativeUrl);
                SP.File file = web.GetFileByServerRelativeUrl(fileServerRelativeUrl);
                ctx.Load(file);
                
               
                ctx.ExecuteQuery();

                Stream copied = ReadFully(data.Stream);


                return copied;

            }
        }
        /// <summary>
        /// Puts the new message in front, so the latest error appears first.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ShowMsgText(string str)
        {
            txtErrorMsg = str + "\n" + txtErrorMsg;

        }
        /// <summary>
        /// Appends at the end, so listing lines keep their order.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ShowMsgLogText(string str)
        {
            txtErrorMsg = txtErrorMsg  + "\n" + str;

        }
        /// <summary>
        /// Returns the whole accumulated buffer; the argument is not read.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public string GetMsgLogText(string str)
        {
            return txtErrorMsg;

        }
         
        /// <summary>
        /// Fetches the configured file, writes it to ProgPath under the last segment of
        /// Download_File_URL, and returns the full local path in fname. Any exception, from the
        /// network or the disk, is caught, logged in txtErrorMsg, and gives false with fname left
        /// empty.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool DownloadFile(out string fname)
        {
            fname = "";
            try
            {
                Stream data;
                if (shConn.ISOverShar2010)
                    data = GetFileAfetr2010();
                else
                    data = GetFile2010();

                // Path.GetFileName takes the text after the last slash, so a URL ending in
                // /Docs/x.docx gives x.docx.
                string fname_t = Path.GetFileName(shConn.Download_File_URL);

              

                // File.Create overwrites an existing file of that name; the buffer size is set to
                // the download length.
                using (FileStream file = System.IO.File.Create(Path.Combine(shConn.ProgPath, fname_t), (int)data.Length))
                {
                    byte[] bytes = new byte[data.Length];
                    // The stream is a MemoryStream positioned at 0, and the byte array is sized
                    // from its Length.
                    data.Read(bytes, 0, (int)data.Length);
                    file.Write(bytes, 0, bytes.Length);
                    ShowMsgText("file downloaded successfully at" + System.Environment.NewLine + shConn.ProgPath);
                    // Records the saved name in the outPut section of the ini inside ProgPath,
                    // which may not be the ini InitConnData() read if InitConnData was called with
                    // arguments.
                    IniFileHelper.WriteValue("outPut", "filename", Path.Combine(shConn.ProgPath, "SharepointAccess.ini"), fname_t);
                    data.Dispose();
                    fname = Path.Combine(shConn.ProgPath, fname_t);
                }
                return true;
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;


            }
        }
        
        /// <summary>
        /// Reads the whole local file into memory and adds it to the folder at uploadFolderUrl
        /// under its own file name, replacing any file already there (Overwrite is true).
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool UploadFile(string uploadFolderUrl, string uploadFilePath)
        {
            try
            {

                SP.ClientContext ctx = GetContextObject();

                SP.FileCreationInformation newFile = new SP.FileCreationInformation();
                newFile.Content = System.IO.File.ReadAllBytes(uploadFilePath);  
                newFile.Overwrite = true;
                newFile.Url =Path.GetFileName(uploadFilePath);
               
                // The folder path is passed unchanged to GetFolderByServerRelativeUrl, so it must
                // be server-relative.
                SP.Folder targetFolder = ctx.Web.GetFolderByServerRelativeUrl(uploadFolderUrl);
                SP.File uploadFile = targetFolder.Files.Add(newFile);

                ctx.Load(uploadFile);
                // The lookup and the add are sent together here, so a missing folder or a failed
                // write surfaces as one exception.
                ctx.ExecuteQuery();
                return true;
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Lists the users of the site group with ID 7 into txtErrorMsg, one line each; nothing
        /// else is returned.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool getallUsers()
        {
            try 
            {
                SP.ClientContext ctx = GetContextObject();
                using (ctx)
                {

                    SP.Web myWeb = ctx.Web;

                    SP.GroupCollection groups = myWeb.SiteGroups;

                    // GetById is only queued; a missing group fails at ExecuteQuery and leads to
                    // the catch.
                    SP.Group group = groups.GetById(7);
                    SP.UserCollection users = group.Users;
                    ctx.Load(users);
                 
                    ctx.ExecuteQuery();

                    foreach (SP.User user in users)
                    {
                        ShowMsgLogText(string.Format("User: {0}  ID: {1} Email: {2} Login Name: {3}", 
                            user.Title, user.Id, user.Email, user.LoginName));
                    }
                }
                return true;
            }
       
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }
         }

        /// <summary>
        /// Logs each site group, followed by its users. Users are loaded one group at a time, so
        /// three groups take four round trips: one for the groups and one for each group.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool getallUsersandGroup()
        {
            try
            {
                using (SP.ClientContext ctx = GetContextObject())
                {
                    SP.GroupCollection groups = ctx.Web.SiteGroups;
                    ctx.Load(groups);
                    ctx.ExecuteQuery();

                    // The groups are loaded by the first ExecuteQuery, so Title and Id can be read
                    // here without another request.
                    foreach (SP.Group group in groups)
                    {
                        ShowMsgLogText(string.Format("Group: {0}  ID: {1}", group.Title, group.Id));
                        ctx.Load(group.Users);
                        ctx.ExecuteQuery();

                        foreach (SP.User user in group.Users)
                        {
                            ShowMsgLogText(string.Format("User: {0}  ID: {1} Email: {2} Login Name: {3}",
                                user.Title, user.Id, user.Email, user.LoginName));
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }
        }
         
        /// <summary>
        /// Adds the user described by shUser (set with InitUserData) to the site group
        /// shUser.U_Group_ID. The group lookup and the add go in one request.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool AddUSer()
        {
            try
            {
                using (SP.ClientContext ctx = GetContextObject())
                {

                    SP.GroupCollection groups = ctx.Web.SiteGroups;
                    SP.Group group = groups.GetById(shUser.U_Group_ID);
                    SP.UserCreationInformation newUser = new SP.UserCreationInformation();
                     newUser.Email = shUser.U_Email;
                    newUser.LoginName = shUser.Log_Name;
                    newUser.Title = shUser.Title_Name;
                    group.Users.Add(newUser);

                    ctx.ExecuteQuery();
                    return true;
                }
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates a site group from shGroup (set with InitGroupData) and gives it one owner and
        /// one member. EnsureUser resolves each login name on the server and adds it to the site's
        /// users if needed; the calls are queued and sent in a single ExecuteQuery, so a failure in
        /// any step throws there.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool AddGroup()
        {
            try {

                using (SP.ClientContext ctx = GetContextObject())
                {

                    SP.GroupCreationInformation groupCreationInfo = new SP.GroupCreationInformation();
                    groupCreationInfo.Title = shGroup.Group_Title;
                    groupCreationInfo.Description =shGroup.Group_Desc;

                    //                    Group Members                
                    SP.User SPusrOwner = ctx.Web.EnsureUser(shGroup.Group_Owener);
                    SP.User SPusrMember = ctx.Web.EnsureUser(shGroup.Group_Member);
                    SP.Group oGroup = ctx.Web.SiteGroups.Add(groupCreationInfo);
                    oGroup.Owner = SPusrOwner;
                    oGroup.Users.AddUser(SPusrMember);
                    // Update is needed so the owner change is saved with the new group.
                    oGroup.Update();

                    ctx.ExecuteQuery();
                    return true;
                }
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }
        
        }

        /// <summary>
        /// Writes the names of the files in one top-level folder, shFolder.FolderName, of the list
        /// titled shFolder.Root_Folder into txtErrorMsg. The name is compared case-sensitively; if
        /// no folder matches, nothing is logged and the result is still true.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool GetFolder()
        {
            try
            {
                SP.ClientContext ctx = GetContextObject();
                using (ctx)
                {
                    SP.List rootList = ctx.Web.Lists.GetByTitle(shFolder.Root_Folder);

                    // The list, its root folder, and the root folder's subfolders and files all
                    // come back in one round trip.
                    ctx.Load(rootList);
                    ctx.Load(rootList.RootFolder);
                    ctx.Load(rootList.RootFolder.Folders);

                    ctx.Load(rootList.RootFolder.Files);
                    ctx.ExecuteQuery();

                

                    SP.FolderCollection fc = rootList.RootFolder.Folders;
                    List<string> lfile = new List<string>();
                    foreach (Folder f in fc)
                    {

                        // Only direct children of the list root are checked; deeper folders are
                        // not searched.
                        if (f.Name == shFolder.FolderName)
                        {
                            ctx.Load(f.Files);
                            ctx.ExecuteQuery();

                            FileCollection fLoop = f.Files;
                            foreach (SP.File fg in fLoop)
                            {
                                lfile.Add(fg.Name);
                                ShowMsgLogText(fg.Name);
                            }
                        }


                    }
                }
                return true;
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }

        }

        /// <summary>
        /// For every list whose BaseTemplate is 101, logs its title, last change and item count,
        /// then each top-level folder with the names of its files. Each folder costs one extra
        /// round trip for its files.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool GetFolderTree()
        {
            try
            {
               
                SP.ClientContext ctx = GetContextObject();
                using (ctx)
                {
                    SP.Web web = ctx.Web;

                    SP.ListCollection listCollection = web.Lists;
                    ctx.Load(listCollection);
                    ctx.ExecuteQuery();
                   

                    foreach (SP.List list in listCollection)
                    {
                        if (list.BaseTemplate == 101)
                        {
                            ShowMsgLogText("\tLibrary: " + list.Title + list.BaseTemplate.ToString());
                            ShowMsgLogText(" - " + list.LastItemModifiedDate);
                            ShowMsgLogText("\tCount:->" + list.ItemCount);

                            SP.FolderCollection fc = list.RootFolder.Folders;
                            ctx.Load(fc);
                            ctx.ExecuteQuery();
                            foreach (Folder f in fc)
                            {
                                ShowMsgLogText(f.ServerRelativeUrl);
                                ctx.Load(f.Files);

                                ShowMsgLogText("Folder :" + f.Name );
                                // Queued after the log line above, so the folder's Files
                                // collection is filled only once this query returns.
                                ctx.ExecuteQuery();
                                foreach (SP.File fg in f.Files)
                                {

                                    ShowMsgLogText("Folder :" + f.Name +"|File:"+ fg.Name);
                                    ShowMsgLogText(fg.Name);
                                }

                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates a folder as a list item in the list titled listName, on a context the caller
        /// owns and disposes. Errors go to the console, not to txtErrorMsg, so the caller sees only
        /// false.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool CreateFolder(string listName, string folderName ,ClientContext ctx)
        {
            try
            {

                    var list = ctx.Web.Lists.GetByTitle(listName);
                    ListItemCreationInformation itemCreationInfo = new ListItemCreationInformation();
                    itemCreationInfo.UnderlyingObjectType = FileSystemObjectType.Folder;
                    // The leaf name is trimmed but Title below keeps the raw text: "  Reports "
                    // becomes folder Reports with title "  Reports ".
                    itemCreationInfo.LeafName = folderName.Trim();
                    
                    ListItem newItem = list.AddItem(itemCreationInfo);
                    newItem["Title"] = folderName;
                    newItem.Update();

                    ctx.ExecuteQuery();
                    ShowMsgText(string.Format("{0} folder Created", folderName));
                    return true;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
                
            }
        }

        /// <summary>
        /// Opens a context from shConn and passes it to CreateFolder, disposing it afterwards;
        /// CreateFolder catches its own errors, so this catch sees only failures raised before the
        /// call.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool CreateFolder_ClientOM(string listName, string folderName)
        {
            try
            {
                using (ClientContext ctx = GetContextObject())
                {
                    return CreateFolder(listName, folderName, ctx);
                }
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Resolves the folder holding a list item from its FileDirRef value and loads it with an
        /// immediate query. The item must already have FileDirRef loaded, otherwise reading the
        /// field throws.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public Folder GetListItemFolder(ListItem listItem)
        {
            string folderUrl = (string)listItem["FileDirRef"];
            Folder folder = listItem.ParentList.ParentWeb.GetFolderByServerRelativeUrl(folderUrl);
            listItem.Context.Load(folder);
            listItem.Context.ExecuteQuery();
            return folder;
        }

        /// <summary>
        /// Adds a child folder named by the last argument under parentFolder and sends it at once;
        /// any failure, such as a server refusal, is swallowed and gives false.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool CreateFolderInternal(Web web, Folder parentFolder, string fullFolderPath)
        {
            try {
                Microsoft.SharePoint.Client.Folder folder = parentFolder.Folders.Add(fullFolderPath);
                web.Context.Load(folder);
                web.Context.ExecuteQuery();

                return true;
            }
            catch (Exception ex) {

                return false;
            }
        }

        /// <summary>
        /// Makes sure every segment of fullFolderPath exists under the root folder of the list
        /// titled rootfolder, creating missing ones level by level, and returns the deepest folder.
        /// Only the probe for each level is guarded; other errors, including a failing final
        /// lookup, reach the caller.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public Folder CreateFolder_4(ClientContext clientContext, string rootfolder, string listTitle, string fullFolderPath)
        {
                {
                    Web web = clientContext.Web;


                    // Empty segments are dropped, so "/A//B/" gives A and B.
                    string[] folders = fullFolderPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    SP.List documents = web.Lists.GetByTitle(rootfolder);
                    clientContext.Load(documents.RootFolder);
                    clientContext.Load(web, w => w.ServerRelativeUrl);
                    clientContext.ExecuteQuery();
                    string rootFolderName =  documents.RootFolder.Name;



                    string folderItem = "";

                    for (int z = 0; z < folders.Length; z++)
                    {
                        folderItem = folders[z];
                        // A segment equal to the root folder's name is skipped, so a path that
                        // repeats the root name does not create a folder with that name.
                        if (folderItem == rootFolderName)
                        {
                            continue;
                        }
                        else
                        {
                            // Builds the server-relative URL of the path up to this level: web
                            // /sites/s, root Docs, path A/B gives /sites/s/Docs/A for z = 0 and
                            // /sites/s/Docs/A/B for z = 1.
                            string folderLocalPath = CombineUrl(web.ServerRelativeUrl, rootFolderName + '/' + string.Join("/", folders, 0, z + 1));
                            Folder f = web.GetFolderByServerRelativeUrl(folderLocalPath);
                            clientContext.Load(f);

                            bool _checkFolderExists = false; 
                            // Loading a folder that does not exist throws, so an exception here is
                            // read as "missing" and the folder is created below.
                            try
                            {
                                clientContext.ExecuteQuery();
                                _checkFolderExists = true;
                            }
                            catch (Exception ex)
                            {
                              
                            }
                            if (!_checkFolderExists)
                            {
                                // The first level is created directly under the list's root
                                // folder.
                                if (z == 0)
                                {
                                    CreateFolderInternal(web, documents.RootFolder, folderItem);
                                }
                                else
                                {


                                    clientContext.Load(web, w => w.ServerRelativeUrl);
                                    clientContext.ExecuteQuery();

                                    // Removes the last segment to find the parent:
                                    // /sites/s/Docs/A/B splits into sites, s, Docs, A, B, and the
                                    // first four joined with a leading slash give /sites/s/Docs/A.
                                    string[] localpath = folderLocalPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                                    string localParentFolderPath = string.Join("/", localpath, 0, localpath.Length - 1);
                                    Folder _folderParent = web.GetFolderByServerRelativeUrl('/' + localParentFolderPath);

                                    clientContext.Load(_folderParent);
                                    clientContext.ExecuteQuery();

                                    CreateFolderInternal(web, _folderParent, folderItem);

                                   

                                }
                            }
                            
                        }
                    }
                    // Loads the deepest folder again by its full path; if it still does not exist,
                    // this query throws.
                    Folder currentFolder = web.GetFolderByServerRelativeUrl(CombineUrl(web.ServerRelativeUrl, rootFolderName + '/' + fullFolderPath));
                    clientContext.Load(currentFolder);
                    clientContext.ExecuteQuery();
                    return currentFolder;
                }
        }

        /// <summary>
        /// Appends folderName to the path from GetListFolderPath: list Tasks, relative A/B and
        /// folder C give /lists/Tasks/A/B/C.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public string GetFullPath(string listName, string relativePath, string folderName)
        {
            return GetListFolderPath(listName, relativePath) + "/" + folderName;
        }

        /// <summary>
        /// Gives "/lists/" plus listName, and adds "/" plus relativePath only when that is
        /// non-empty; a null relativePath throws on Equals.
        /// </summary>
        private string GetListFolderPath(string listName, string relativePath)
        {
            string folderPath = "/lists/" + listName;
            if (!relativePath.Equals(string.Empty))
            {
                folderPath = folderPath + "/" + relativePath;
            }
            return folderPath;
        }

        /// <summary>
        /// Opens a context on siteUrl with the credentials built from shConn and loads the folder
        /// at GetListFolderPath; true means it loaded, and any failure, such as a missing folder,
        /// gives false and a message.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool SearchFolder(string siteUrl, string listName, string relativePath)
        {
            try
            {
                using (ClientContext ctx = new ClientContext(siteUrl))
                {
                    ctx.Credentials = GetContextObject().Credentials;
                    Folder folder = ctx.Web.GetFolderByServerRelativeUrl(GetListFolderPath(listName, relativePath));
                    ctx.Load(folder);
                    ctx.ExecuteQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Finds folder items whose Title equals folderName at any depth under the given list path,
        /// and renames the item only when exactly one matches. Zero or several matches change
        /// nothing but still return true.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool RenameFolder(string siteUrl, string listName, string relativePath, string folderName, string folderNewName)
        {
            try
            {
                using (ClientContext ctx = new ClientContext(siteUrl))
                {
                    ctx.Credentials = GetContextObject().Credentials;
                    List documentsList = ctx.Web.Lists.GetByTitle(listName);

                    CamlQuery query = new CamlQuery();
                    // SecurityElement.Escape encodes XML-special characters, so a name such as A&B
                    // is sent as A&amp;B and keeps the CAML well formed.
                    query.ViewXml = "<View Scope=\"RecursiveAll\"> <Query><Where><And><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq><Eq><FieldRef Name=\"Title\"/><Value Type=\"Text\">"
                        + System.Security.SecurityElement.Escape(folderName) + "</Value></Eq></And></Where></Query></View>";
                    // Scopes the recursive query to the folder built from listName and
                    // relativePath.
                    query.FolderServerRelativeUrl = GetListFolderPath(listName, relativePath);

                    ListItemCollection items = documentsList.GetItems(query);
                    ctx.Load(items);
                    ctx.ExecuteQuery();

                    if (items.Count == 1)
                    {
                        // Changing FileLeafRef renames the folder itself, and Title is set to
                        // match.
                        items[0]["FileLeafRef"] = folderNewName;
                        items[0]["Title"] = folderNewName;
                        items[0].Update();
                        ctx.ExecuteQuery();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same exact-Title folder query as RenameFolder, building the scope path inline,
        /// and deletes the item only when exactly one matches. Otherwise it changes nothing and
        /// still returns true.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool DeleteFolder(string siteUrl, string listName, string relativePath, string folderName)
        {

           
            try
            {
                
                using (ClientContext ctx = new ClientContext(siteUrl))
                {
                    ctx.Credentials = GetContextObject().Credentials;
                    SP.Web web = ctx.Web;

                    List documentsList = web.Lists.GetByTitle(listName);

                    CamlQuery query = new CamlQuery();
                    query.ViewXml = "<View Scope=\"RecursiveAll\"> <Query><Where><And><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq><Eq><FieldRef Name=\"Title\"/><Value Type=\"Text\">"
                        + System.Security.SecurityElement.Escape(folderName) + "</Value></Eq></And></Where></Query></View>";
                    if (relativePath.Equals(string.Empty))
                    {
                        query.FolderServerRelativeUrl = "/lists/" + listName;
                    }
                    else
                    {
                        query.FolderServerRelativeUrl = "/lists/" + listName + "/" + relativePath;
                    }

                    ListItemCollection items = documentsList.GetItems(query);

                    ctx.Load(documentsList);
                    ctx.Load(items);

                    ctx.ExecuteQuery();

                    if (items.Count == 1)
                    {
                        // DeleteObject is only queued; the second ExecuteQuery removes the folder.
                        items[0].DeleteObject();
                        ctx.ExecuteQuery();
                    }

                }

                return true;
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;


            }
        }

        /// <summary>
        /// Creates folderName as a folder item in the list titled listName, inside the folder whose
        /// URL is siteUrl + "/lists/" + listName, with relativePath added when non-empty. The
        /// context itself comes from shConn, not from siteUrl.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool CreateFolder_5(string siteUrl, string listName, string relativePath, string folderName)
        {
           


            try
            {
                using (ClientContext ctx = GetContextObject())
                {
                    SP.Web web = ctx.Web;

                    List documentsList = web.Lists.GetByTitle(listName);

                    ListItemCreationInformation listItemCreationInformation = new ListItemCreationInformation();
                    listItemCreationInformation.UnderlyingObjectType = FileSystemObjectType.Folder;
                    // With site S, list Tasks and relative path A, FolderUrl becomes
                    // S/lists/Tasks/A.
                    listItemCreationInformation.FolderUrl = siteUrl + "/lists/" + listName;

                    if (!relativePath.Equals(string.Empty))
                    {
                        listItemCreationInformation.FolderUrl = listItemCreationInformation.FolderUrl + @"/" + relativePath;
                    }

                    listItemCreationInformation.LeafName = folderName;

                    ListItem newFolderItem = documentsList.AddItem(listItemCreationInformation);
                    newFolderItem.Update();
                    ctx.ExecuteQuery();
                    return true;
                }

                
            }
            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;


            }
        }

        /// <summary>
        /// Walks folderPath one segment at a time from the list's root folder, reusing a child
        /// whose name matches while ignoring case and creating it otherwise, then returns the last
        /// folder. A null or empty path returns list.RootFolder without any query, so its
        /// properties are not loaded.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public Folder EnsureAndGetTargetFolder(ClientContext ctx, List list, List<string> folderPath)
        {
            Folder targetFolder = list.RootFolder;

            if (folderPath != null && folderPath.Count > 0)
            {
                //Ensure Folder
                Web web = ctx.Web;
                Folder folder = list.RootFolder;
                ctx.Load(web, t => t.Url);
                ctx.Load(folder);
                ctx.ExecuteQuery();

                // Each segment costs one round trip to list the children, and one more if it must
                // be created.
                foreach (string item in folderPath)
                {
                    FolderCollection folderCollections = folder.Folders;
                    ctx.Load(folderCollections);
                    ctx.ExecuteQuery();
                    bool findFolder = false;

                    foreach (Folder f in folderCollections)
                    {
                        // Matching ignores case, so path ["docs","A"] reuses an existing Docs
                        // folder and then looks for A inside it.
                        if (f.Name.Equals(item, StringComparison.InvariantCultureIgnoreCase))
                        {
                            findFolder = true;
                            folder = f;
                            break;
                        }
                    }

                    if (!findFolder)
                    {
                        ListItemCreationInformation newFolder = new ListItemCreationInformation();
                        newFolder.UnderlyingObjectType = FileSystemObjectType.Folder;
                        newFolder.LeafName = item;
                        // The new folder is placed under the current folder's server-relative URL,
                        // which the previous load or creation filled in.
                        newFolder.FolderUrl = folder.ServerRelativeUrl;

                        ListItem listItem = list.AddItem(newFolder);
                        listItem.Update();

                        // Loading the item's Folder gives the next pass a folder object whose
                        // children it can list.
                        ctx.Load(listItem, f => f.Folder);
                        ctx.ExecuteQuery();

                        folder = listItem.Folder;

                    }
                }

                targetFolder = folder;
            }

            return targetFolder;

        }

        /// <summary>
        /// Appends one line to LogFile, with the time in front when addtime is true; write errors
        /// are swallowed, so the result is always true.
        /// </summary>
        private bool AddToLog(string Str, string LogFile, bool addtime)
        {
            try
            {
                StreamWriter oLog = new StreamWriter(LogFile, true);
                if (addtime)
                    oLog.WriteLine("_" + DateTime.Now.ToString() + "_" + DateTime.Now.ToString() + ":" + Str);
                else
                    oLog.WriteLine("_" + Str);

                oLog.Close();
            }
            catch (Exception)
            {

            }
            return true;
        }

        /// <summary>
        /// Checks connection settings and credentials by fetching only the web's ServerRelativeUrl;
        /// any failure, such as a bad URL or a rejected login, is put in front of txtErrorMsg and
        /// gives false.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool TestConnection()
        {
            try
            {
                using (ClientContext ctx = GetContextObject())
                {
                    Web web = ctx.Web;
                    ctx.Load(web, website => website.ServerRelativeUrl);
                    ctx.ExecuteQuery();
                }
                return true;
            }

            catch (Exception e)
            {
                ShowMsgText("Error Occured" + e.Message);
                return false;
            }
         



        }
    }
}
