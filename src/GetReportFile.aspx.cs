/*
 * Downloads a report file. SessionID, ReportGuid, TaskID and IsXML from the POSTed XML go to
 * Global.RasMgr.GetReportFile along with a wrapper around the response. The response is marked as
 * an octet-stream attachment named Output.bin. Any exception from the call is sent as error number
 * "DEVERROR".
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
	public class GetReportFile : DRALATRAPage
	{
        protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
			
			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();

				string strSessionID = "";
				string strReportGuid = "";
				string strTaskID =  "";
				bool bIsXML = false;

				string strFileName = "Output.bin";
				bool bContinue = true;

				if ( bContinue ) strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );
				if ( bContinue ) strReportGuid = GetHashtableString( hashtable, "ReportGuid", out bContinue );
				if ( bContinue ) strTaskID = GetHashtableString( hashtable, "TaskID", out bContinue );
				// IsXML uses the throwing lookup and int.Parse, so an absent or non-numeric value
				// raises an exception here instead of clearing bContinue. Any non-zero integer
				// means true.
				if ( bContinue ) bIsXML = int.Parse( GetHashtableStringEx( hashtable, "IsXML" ) ) != 0;

				if ( bContinue == false )
				{
					ResponseError( "1600" );
					return;
				}

				try
				{
					Response.ContentType="application/octet-stream";
					string strContentDisposition = string.Format( "attachment; filename={0}", strFileName );
					Response.AddHeader( "Content-Disposition", strContentDisposition );
					IHttpResponseIStreamWrapper oWrapper = new IHttpResponseIStreamWrapper( System.Web.HttpContext.Current.Response );

					Global.RasMgr.GetReportFile( oWrapper, strSessionID, strReportGuid, strTaskID, bIsXML );
				}
				catch( System.Exception exec )
				{
					ResponseError( "DEVERROR", exec.Message );
				}
			}
			else
			{
				ReportNotPostedToTheClient();
			}
		}
	}
}
