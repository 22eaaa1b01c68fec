/*
 * Reports progress on a task. The POSTed XML must carry SessionID and TaskID, which go to
 * Global.RasMgr.CheckGalraNiaTaskProgress. The returned percentage and progress text come back
 * inside <TaskProgressOK>. Missing tags are listed together in one 1600 error, and call failures
 * are mapped to Error replies by the base page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using ZalsaRenTRO.DRALATRACommon;
using ZalsaRenTRO.RasMgr;
using ZalsaRenTRO.SelriFen;

namespace SelriFen
{
	public class CheckGalraNiaTaskProgress : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if( Request.HttpMethod == "POST" )
			{
  				// The no-cache headers are set only inside the POST branch, so the 403 reply for
  				// other methods goes out without them.
  				ExpirePageImmediately();

				Hashtable hashtable = ParseXML();

				// Get all the xml tags the are required
				bool bContinue = true;
				string strMissingXMLTags = "";

				string strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );
				if( !bContinue ) strMissingXMLTags = "SessionID";

				string strTaskID = GetHashtableString( hashtable, "TaskID", out bContinue );
				// Names are appended with a leading space. If both tags are missing the list is
				// "SessionID TaskID". If only TaskID is missing the reply reads "Invalid
				// Parameters:  TaskID" with two spaces.
				if( !bContinue ) strMissingXMLTags += " TaskID";

				// if they have all the required xml tags then go on
				if ( strMissingXMLTags == "" )
				{
					try 
					{
						uint uiTaskProgress;
						string strTaskResult;
						Global.RasMgr.CheckGalraNiaTaskProgress( strSessionID, strTaskID, out uiTaskProgress, out strTaskResult );
						
						string strCheckTaskProgressResult = 
							string.Format(
							"<TaskProgressOK><ProgressPercent>{0}</ProgressPercent><ProgressString>{1}</ProgressString></TaskProgressOK>",
							uiTaskProgress, System.Security.SecurityElement.Escape( strTaskResult ));
						
						Response.Write( strCheckTaskProgressResult );		
					} 
					catch (System.Runtime.InteropServices.COMException ex)
					{
						int iHrValue = ex.ErrorCode & 0xFFFF;
						ResponseError( iHrValue.ToString(), ex.Message );
					}
					catch (System.ArgumentException ex)
					{
						ResponseError( m_kstrArgumentException, ex.Message );
					}
					catch (System.Exception ex)
					{
						SendErrorResponse( ex.Message );
					}
				}
				else
				{
					strMissingXMLTags = strMissingXMLTags.Insert( 0, "Invalid Parameters: " );
					ResponseError( "1600", strMissingXMLTags );
				}
			}
			else
			{
				ReportNotPostedToTheClient();
			}
		}
	}
}
