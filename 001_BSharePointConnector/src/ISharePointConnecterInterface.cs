/*
 * Declares a COM-visible contract for a SharePoint client component built on
 * Microsoft.SharePoint.Client. The Init methods take connection, folder, group and user settings
 * as arguments. Many operations take no arguments and return bool, which leaves their inputs to
 * the implementing object. Other members take explicit site, list and path strings or a
 * ClientContext.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;


using Microsoft.SharePoint.Client;
using System.Security;

namespace SharepointConnecter
{
    /// <summary>
    /// ComVisible(true) exposes this interface to COM clients, not only to .NET callers.
    /// </summary>
    [ComVisible(true)]
   public interface ISharePointConnecterInterface
    {
        bool TestConnection();

	   /// <summary>
	   /// Connection settings and upload and download settings are all passed in this one call.
	   /// </summary>
	   void InitConnData(string SPO_URL,string SPO_USERNAME,string SPO_PASSWORD,string Spo_DOMAIN,bool ISOverShar2010
			,string Download_File_URL,string Upload_File_Full_Name,string Upload_File_ShornName,string Upload_File_FolderName
			,string ProgPath);

        void InitConnData();

        void InitFolderData(string Parent_Folder,string Root_Folder ,string FolderName);
        void InitGroupData(int Group_ID, string Group_Name, string Group_Desc,
            string Group_Title, string Group_Owener, string Group_Member, int U_Group_ID);
        void InitUserData(int User_ID,string Log_Name,string Title_Name,string U_Email,int U_Group_ID);

        //文件下载
        Stream ReadFully(Stream input);

         ClientContext GetContextObject();

        string CombineUrl(string path1, string path2);
        Stream GetFileAfetr2010();

         Stream GetFile2010();

         void ShowMsgText(string str);
         void ShowMsgLogText(string str);
         string GetMsgLogText(string str);
        /// <summary>
        /// Because fname is an out parameter, every implementation must assign it before returning,
        /// whether it returns true or false.
        /// </summary>
        bool DownloadFile(out string fname);

        bool UploadFile(string uploadFolderUrl,string uploadFilePath);
         
        bool getallUsers();
        bool getallUsersandGroup();
        bool AddUSer();
        bool AddGroup();
        //文件夹操作
        bool GetFolder();
        bool GetFolderTree() ;

        /// <summary>
        /// This overload takes the caller's ClientContext, while CreateFolder_ClientOM takes none.
        /// </summary>
        bool CreateFolder(string listName, string folderName, ClientContext ctx);



        bool CreateFolder_ClientOM(string listName, string folderName);
        //get the folder
        Folder GetListItemFolder(ListItem listItem);
        //create folder
        bool CreateFolderInternal(Web web, Folder parentFolder, string fullFolderPath);
        //create the folder
        Folder CreateFolder_4(ClientContext clientContext, string rootfolder, string listTitle, string fullFolderPath);
        //search the folder
        bool SearchFolder(string siteUrl, string listName, string relativePath);
        //get the full path
        string GetFullPath(string listName, string relativePath, string folderName);
        //rename the folder
        bool RenameFolder(string siteUrl, string listName, string relativePath, string folderName, string folderNewName);
        //del the folder
        bool DeleteFolder(string siteUrl, string listName, string relativePath, string folderName);
        //cre the folder
        bool CreateFolder_5(string siteUrl, string listName, string relativePath, string folderName);

        /// <summary>
        /// List here is the SharePoint client List type, and List&lt;string&gt; is the generic
        /// collection. Both names resolve because only the generic form takes a type argument.
        /// </summary>
        Folder EnsureAndGetTargetFolder(ClientContext ctx, List list, List<string> folderPath);

    }
}
