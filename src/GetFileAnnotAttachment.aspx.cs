/*
 * Returns an annotation attachment as a download. SessionID and FilePath are required, while Hash
 * is optional and defaults to "". The response is set up as an octet-stream attachment named after
 * FilePath. Global.RasMgr.GetAnnotationAttachmentFile is then called with a wrapper around the
 * response and the three values.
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
	public class GetFileAnnotAttachment : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
			
			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();

				// Get all the xml tags the are required
				bool bContinue = true;
				string strMissingXMLTags = "";

				string strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );
				if( !bContinue ) strMissingXMLTags = "SessionID";

				string strFilePath = GetHashtableString( hashtable, "FilePath", out bContinue );
				if( !bContinue ) strMissingXMLTags += " FilePath";

				// The two-argument lookup gives "" when Hash is absent, so Hash never joins the
				// missing-tag list.
				string strHash = GetHashtableString( hashtable, "Hash");

				// if they have all the required xml tags then go on
				if ( strMissingXMLTags == "" )
				{
					// Content type and disposition are set before the call that receives the
					// response wrapper.
					Response.ContentType="application/octet-stream";
					string strContentDisposition = string.Format( "attachment; filename={0}", strFilePath );
					Response.AddHeader( "Content-Disposition", strContentDisposition );
    
					IHttpResponseIStreamWrapper oWrapper = new IHttpResponseIStreamWrapper( System.Web.HttpContext.Current.Response );
					
					try 
					{					
						Global.RasMgr.GetAnnotationAttachmentFile(
							oWrapper,
							strSessionID, 
							strFilePath, 
							strHash );
					} 
					catch (System.Runtime.InteropServices.COMException ex)
					{
						// On a COM failure, ResponseError resets the status to 299 and the content
						// type to text/xml, but the attachment header set above stays.
						int iHrValue = ex.ErrorCode & 0xFFFF;
						ResponseError( iHrValue.ToString(), ex.Message );
					}
					catch (System.ArgumentException ex)
					{
						ResponseError( m_kstrArgumentException, ex.Message );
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
