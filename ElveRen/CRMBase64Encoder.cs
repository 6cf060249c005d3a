/*
 * Reads the raw bytes of an Outlook mail attachment by saving it to a per-user folder and reading
 * that file back. If Outlook raises a COM error, the whole message is saved as HTML and the
 * attachment is found by display name among the files written beside it. A folder under the user's
 * Documents directory is then deleted, and null is returned when the attachment is null or neither
 * route yields bytes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Utils;
using SolmeDor.Configs;
using Environment = System.Environment;
using Exception = System.Exception;
using Logger = Utils.Logger;

namespace ElveRen
{
    public class CRMBase64Encoder
    {
        public static byte[] Base64Encode(string crmId, Attachment objMailAttachment, MailItem objMail)
        {
            byte[] returnVal = null;
            if (objMailAttachment != null)
            {
                try
                {
                    // Path.GetFileName drops any directory part of the attachment name, so the
                    // copy lands directly in the user's folder.
                    string TemporarySavePath = Path.Combine(PathConfig.GetAttachmentFolderForUser(crmId),Path.GetFileName(objMailAttachment.FileName));
                    objMailAttachment.SaveAsFile(TemporarySavePath);
                    returnVal = File.ReadAllBytes(TemporarySavePath);
                }
                catch (COMException e)
                {
                    try
                    {
                        Logger.Exception<CRMBase64Encoder>("Base 64 encoding com exception", e,true);
                        e.Data.Clear();
                        string emailPath = Path.Combine(PathConfig.ApplicationDataDirectory, DateTime.Now.ToString("MMddyyyyHHmmssfff") + ".html");
                        objMail.SaveAs(emailPath, OlSaveAsType.olHTML);
                        // Saving as HTML puts linked files in a sibling folder named by swapping
                        // .html for _files, so X.html gives X_files.
                        string[] myFiles = Directory.GetFiles(emailPath.Replace(".html", "_files"));
                        foreach (string myFile in myFiles)
                        {
                            // The leading backslash stops partial-name matches; the first match
                            // wins, and no match leaves the result null.
                            if (myFile.EndsWith(@"\" + objMailAttachment.DisplayName))
                            {
                                returnVal = File.ReadAllBytes(myFile);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception<CRMBase64Encoder>("Base 64 encoding error", ex,true);
                        ex.Data.Clear();
                    }
                }
                finally
                {
                    // This cleanup runs on every path, including when a non-COM exception
                    // propagates to the caller.
                    string tempPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string temporaryFolder = Path.Combine(tempPath, MiroRenCRMAddInConfig.TemporaryPath);
                    if (Directory.Exists(temporaryFolder))
                    {
                        Directory.Delete(temporaryFolder, true);
                    }
                }
            }
            return returnVal;

        }
    }
}
