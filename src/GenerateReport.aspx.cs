/*
 * Starts report generation. SessionID, a numeric ReportType, ReportGuid and OptionsFiltersXML are
 * read from the POSTed XML and passed to Global.RasMgr.GenerateReport. The returned task ID is
 * sent back inside <GenerateReportOK><TaskID>. Lookups stop at the first missing or unparsable
 * tag, which yields error 1600.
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
	public class GenerateReport : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
        
			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();

				string		strSessionID = "";
				string		strUID = "";
				string		strOptionsFiltersXML = "";
				string		strReportType = "";
                int			iReportType = 0;
				bool		bContinue = true;
				string		strTaskID = "";

				if ( bContinue ) strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );
				if ( bContinue ) 
				{
					strReportType = GetHashtableString( hashtable, "ReportType", out bContinue );
					// TryParse runs only if the tag was found, so both "abc" and an absent tag end
					// as error 1600.
					bContinue = bContinue && int.TryParse( strReportType, out iReportType );
				}
				if ( bContinue ) strUID = GetHashtableString( hashtable, "ReportGuid", out bContinue );
				if ( bContinue ) strOptionsFiltersXML = GetHashtableString( hashtable, "OptionsFiltersXML", out bContinue );

				if ( bContinue == false )
				{
					ResponseError( "1600" );
					return;
				}

				try
				{
					Response.ContentType="text/xml";
					// A negative ReportType such as -1 passes TryParse and is not rejected before
					// the uint cast.
					Global.RasMgr.GenerateReport( strSessionID, (uint)iReportType, strOptionsFiltersXML, ref strUID, out strTaskID );
					Response.Write( string.Format( "<GenerateReportOK><TaskID>{0}</TaskID></GenerateReportOK>", strTaskID ) );
				}
				catch( System.Exception exec )
				{
					// Every exception here, COM or not, is reported with the number "DEVERROR"
					// instead of a mapped code.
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
