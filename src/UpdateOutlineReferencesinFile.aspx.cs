/*
 * Handles a POST that passes a session, item ID, title, GUID, old and new reference GUIDs with
 * their integer types, and a backup directory to Global.RasMgr.UpdateOutlineReferencesinFile. All
 * required tags are looked up before any is used, and every missing one is named in a single 1600
 * error. On success the manager's return value and the backup directory as the manager left it are
 * written back. Exceptions are mapped by type: COM errors by the low 16 bits of their HRESULT,
 * argument errors by m_kstrArgumentException, and all others through SendErrorResponse.
 */
using System;
using System.Collections;

namespace SelriFen
{
	public class UpdateOutlineReferencesinFile : DRALATRAPage
	{
        protected void Page_Load(object sender, System.EventArgs e)
        {
			ExpirePageImmediately();
			if (Request.HttpMethod == "POST")
			{
				Hashtable hashtable;
                //
                // tags : title, GUID, ID, SessionID, oldReferenceGuid, newReferenceGuid , eOldReferenceType, eNewReferenceType 
                //
                hashtable  = ParseXML();
                //
				bool bResult = true ;
                // An empty strError means every required tag was found. Each missing tag is added
                // to strError, so every missing tag is named.
                string strError = "";

                string sSessionID = GetHashtableString(hashtable, "SessionID"	, out bResult);
                // SessionID sets strError without a leading space and later tags append with one,
                // so a request missing SessionID and title gives "SessionID title".
                if (!bResult) strError = "SessionID";
				// backupDir is optional: its bResult is never checked and is overwritten by the
				// next lookup, so a missing backupDir adds nothing to strError.
				string backupDir = GetHashtableString(hashtable, "backupDir"	, out bResult);
				//
                string sID = GetHashtableString(hashtable, "ID" , out bResult);
                if (!bResult) strError += " ID";
				string title = GetHashtableString(hashtable, "title", out bResult);
                if (!bResult) strError += " title";
                string guid = GetHashtableString(hashtable, "GUID", out bResult);
                if (!bResult) strError += " GUID";
                string oldReferenceGuid = GetHashtableString(hashtable, "oldReferenceGuid", out bResult);
                if (!bResult) strError += " oldReferenceGuid";
                string newReferenceGuid = GetHashtableString(hashtable, "newReferenceGuid", out bResult);
                if (!bResult) strError += " newReferenceGuid";
                string seOldReferenceType = GetHashtableString(hashtable, "eOldReferenceType", out bResult);
                if (!bResult) strError += " eOldReferenceType";
                string seNewReferenceType = GetHashtableString(hashtable, "eNewReferenceType", out bResult);
                if (!bResult) strError += " eNewReferenceType";

				if (strError == "")
				{
				    try
				    {
                    // The numeric tags are parsed once every tag has been found.
                    int nID = Int32.Parse(sID);
                    int nOldReferenceType = Int32.Parse(seOldReferenceType);
                    int nNewReferenceType = Int32.Parse(seNewReferenceType);
                    int nRetVal;
                    // The manager may change backupDirResult; bkDir answers with its value.
                    string backupDirResult = backupDir;
					Global.RasMgr.UpdateOutlineReferencesinFile(sSessionID, nID ,title, guid, oldReferenceGuid, newReferenceGuid
                        , nOldReferenceType, nNewReferenceType, ref backupDirResult, out nRetVal);
                    Response.Write("<GetActualContentDirectoryOk>" + nRetVal.ToString() + "</GetActualContentDirectoryOk>" + "<bkDir>" + backupDirResult + "</bkDir>");
				    }
				    catch (System.Runtime.InteropServices.COMException ex)
				    {
					    int lRetVal = ex.ErrorCode & 0x0000FFFF;
					    ResponseError(lRetVal.ToString(), ex.Message);
					
				    }
				    catch (System.ArgumentException ex)
				    {
					    ResponseError(m_kstrArgumentException, ex.Message);
					
				    }
				    catch (System.Exception ex)
				    {
					    SendErrorResponse(ex.Message);
				    }
				}
				else
				{
                    // With the example above the message becomes "Invalid Parameters: SessionID
                    // title".
                    strError = strError.Insert( 0, "Invalid Parameters: ");
					ResponseError("1600", strError);
					return;
				}
			}
			else
			{
				ReportNotPostedToTheClient();
			}
		}
	}
}
