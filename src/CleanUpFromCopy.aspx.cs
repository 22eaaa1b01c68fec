/*
 * Asks Global.RasMgr.CleanUpFromCopy to clean up after a copy of a primary file and, optionally,
 * its OCR file. It answers with <CleanUpFromCopyOk> holding the returned task ID. SessionID,
 * HasOCR and PrimaryFile are always required, while OCRFile is required only when HasOCR is "1".
 * Absent tags are gathered into one 1600 error, and call failures become Error replies through the
 * base page.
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
	public class CleanUpFromCopy : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();

			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();

				bool bContinue = true;
				string strMissingXMLTags = "";

				// Get all the xml tags the are required
				string strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );
				if( !bContinue ) strMissingXMLTags = "SessionID";

				string strHasOCR = GetHashtableString( hashtable, "HasOCR", out bContinue );
				if( !bContinue ) strMissingXMLTags += " HasOCR";

				string strPrimaryFile = GetHashtableString( hashtable, "PrimaryFile", out bContinue );
				if( !bContinue ) strMissingXMLTags += " PrimaryFile";

				bool bHasOCR = false;
				string strOCRFile = "";
				// Only the exact text "1" turns OCR on. "0", "true" or any other value leaves
				// bHasOCR false, skips the OCRFile lookup and passes an empty OCR file name.
				if ( strHasOCR == "1" )
				{
					bHasOCR = true;
					strOCRFile = GetHashtableString( hashtable, "OCRFile", out bContinue );
					if( !bContinue ) strMissingXMLTags += " OCRFile";
				}
				

				// if they have all the required xml tags then go on
				if ( strMissingXMLTags == "" )
				{
					try 
					{
						string strTaskID = "";
						Global.RasMgr.CleanUpFromCopy( strSessionID, bHasOCR, strPrimaryFile, strOCRFile, out strTaskID );
						
						string strResult = 
							string.Format(
								"<CleanUpFromCopyOk>{0}</CleanUpFromCopyOk>",
								strTaskID
								);

						Response.Write( strResult );		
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
