/*
 * Copies a primary content file, and optionally its OCR file, by calling
 * Global.RasMgr.CopyContentFiles with source paths, destination paths and a NewGuid value from the
 * POSTed XML. SessionID, HasOCR, both primary paths and NewGuid are always needed. Both OCR paths
 * become required when HasOCR is "1". Every missing name goes into a single 1600 error, and
 * success replies with <CopyContentFilesOk>true</CopyContentFilesOk>.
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
	public class CopyContentFiles : DRALATRAPage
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

				string strPrimarySourceFile = GetHashtableString( hashtable, "PrimarySourceFile", out bContinue );
				if( !bContinue ) strMissingXMLTags += " PrimarySourceFile";

				string strPrimaryDestFile = GetHashtableString( hashtable, "PrimaryDestFile", out bContinue );
				if( !bContinue ) strMissingXMLTags += " PrimaryDestFile";

				bool bHasOCR = false;
				string strOCRSourceFile = "";
				string strOCRDestFile = "";

				// With HasOCR anything but "1", the OCR source and destination stay empty strings
				// and their tags are never read.
				if ( strHasOCR == "1" )
				{
					bHasOCR = true;
					strOCRSourceFile = GetHashtableString( hashtable, "OCRSourceFile", out bContinue );
					if( !bContinue ) strMissingXMLTags += " OCRSourceFile";

					strOCRDestFile = GetHashtableString( hashtable, "OCRDestFile", out bContinue );
					if( !bContinue ) strMissingXMLTags += " OCRDestFile";
				}

				// NewGuid is checked after the OCR tags, so a body lacking OCRDestFile and NewGuid
				// reports " OCRDestFile NewGuid" in that order.
				string strNewGuid = GetHashtableString( hashtable, "NewGuid", out bContinue );
				if( !bContinue ) strMissingXMLTags += " NewGuid";

				// if they have all the required xml tags then go on
				if ( strMissingXMLTags == "" )
				{
					try 
					{
						// Both source paths are passed before both destination paths, which
						// differs from the order in which the tags were read.
						Global.RasMgr.CopyContentFiles( strSessionID, bHasOCR, strPrimarySourceFile, strOCRSourceFile, strPrimaryDestFile, strOCRDestFile, strNewGuid );
						
						string strCopyContentFilesOk = 
							string.Format(
							"<CopyContentFilesOk>{0}</CopyContentFilesOk>",
							"true");
    					
						Response.Write( strCopyContentFilesOk );		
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
