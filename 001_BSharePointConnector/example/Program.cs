// Does the host program's part: creates the connector, reads SharepointAccess.ini beside this program,
// tests the connection, downloads the ini's file and uploads it into the ini's upload folder.
using System;

var connector = new SharepointConnecter.SharepointConnecter();
connector.InitConnData();
Console.WriteLine("Connection to " + connector.shConn.SPO_URL + ": " + connector.TestConnection());
bool downloaded = connector.DownloadFile(out string fname);
Console.WriteLine("Download of " + connector.shConn.Download_File_URL + ": " + downloaded + " " + fname);
Console.WriteLine("Upload into " + connector.shConn.Upload_File_FolderName + ": " + connector.UploadFile(connector.shConn.Upload_File_FolderName, fname));
Console.WriteLine("Log:" + connector.GetMsgLogText(""));
