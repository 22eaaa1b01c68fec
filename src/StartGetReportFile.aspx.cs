/*
 * Starts production of a report file. The POSTed XML supplies the session, report GUID, filter and
 * delimiter XML, a numeric file type, several integer flags and an output file name. All of these
 * go to Global.RasMgr.StartGetReportFile, which returns the task ID sent back in
 * <StartGetReportFileOK>. Lookups run in a fixed order and stop at the first missing or unparsable
 * value with error 1600. DoAppend alone is optional.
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
	public class StartGetReportFile : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
        
			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();

				string strSessionID = "";
				string strReportGuid = "";
				string strOptionsFiltersXML = "";
				string strOptionsDelimitersXML = "";
				string strFileType = "";

				int iFileType = 0;
				// iFlag is shared by the flags; each TryParse that runs overwrites it before that
				// flag's bool is set.
				int iFlag = 0;
				bool UseOutlineImagesFlag = false;
				bool DoAppend = false;
				bool WriteImageAsHex = false;
				bool ExcludeImages = false;
				bool IsPrint = false;
				string strOutPutFile = "";
				string strTaskID =  "";
				
				bool bContinue = true;

				if ( bContinue ) strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );
				if ( bContinue ) strReportGuid = GetHashtableString( hashtable, "ReportGuid", out bContinue );
				if ( bContinue ) strOptionsFiltersXML = GetHashtableString( hashtable, "OptionsFiltersXML", out bContinue );
				// The delimiter XML is read from the ReportDelimitersXML tag.
				if ( bContinue ) strOptionsDelimitersXML = GetHashtableString( hashtable, "ReportDelimitersXML", out bContinue );
				if ( bContinue ) 
				{
					strFileType = GetHashtableString( hashtable, "FileType", out bContinue );
					bContinue = bContinue && int.TryParse( strFileType, out iFileType );
				}
				if ( bContinue )
				{
					string strUseOutlineImagesFlag = GetHashtableString( hashtable, "UseOutlineImagesFlag", out bContinue );
					bContinue = bContinue && int.TryParse( strUseOutlineImagesFlag, out iFlag );
					UseOutlineImagesFlag = iFlag != 0;
				}
				if ( bContinue )
				{
					// When DoAppend is absent, bIsOptional turns false, short-circuits int.Parse
					// and leaves DoAppend false. When present it must be an integer, since
					// int.Parse throws on other text instead of clearing bContinue.
					bool bIsOptional = true;
					string strDoAppend = GetHashtableString( hashtable, "DoAppend", out bIsOptional );
					DoAppend	= bIsOptional && int.Parse( strDoAppend ) != 0;
				}
				if ( bContinue )
				{
					string strWriteImageAsHex = GetHashtableString( hashtable, "WriteImageAsHex", out bContinue );
					bContinue = bContinue && int.TryParse( strWriteImageAsHex, out iFlag );
					WriteImageAsHex = iFlag != 0;
				}
				if ( bContinue )
				{
					string strExcludeImages = GetHashtableString( hashtable, "ExcludeImages", out bContinue );
					bContinue = bContinue && int.TryParse( strExcludeImages, out iFlag );
					ExcludeImages = iFlag != 0;
				}
				if ( bContinue )
				{
					string strIsPrint = GetHashtableString( hashtable, "IsPrint", out bContinue );
					bContinue = bContinue && int.TryParse( strIsPrint, out iFlag );
					IsPrint = iFlag != 0;
				}    
				if ( bContinue ) strOutPutFile = GetHashtableString( hashtable, "OutPutFile", out bContinue );

				if ( bContinue == false )
				{
					ResponseError( "1600" );
					return;
				}
				

				try
				{
					Response.ContentType="text/xml";

					// A negative FileType passes TryParse and is not rejected before the uint
					// cast.
					Global.RasMgr.StartGetReportFile( 
						strSessionID, 
						strReportGuid, 
						strOptionsFiltersXML, 
						strOptionsDelimitersXML, 
						(uint)iFileType, 
						UseOutlineImagesFlag, 
						DoAppend, 
						WriteImageAsHex, 
						ExcludeImages, 
						IsPrint, 
						strOutPutFile,  
						out strTaskID );

					Response.Write( string.Format( "<StartGetReportFileOK><TaskID>{0}</TaskID></StartGetReportFileOK>", strTaskID));
				}
				catch( System.Exception exec )
				{
					// Any exception from the call is sent as number "DEVERROR".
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
