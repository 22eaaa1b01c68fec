/*
 * Fetches an excerpt of a content item at a location and returns it as XML. Almost every input
 * uses the throwing lookups, so a missing tag surfaces as ArgumentException (error 87) instead of
 * 1600. A non-numeric value raises a parse exception (error 512).
 * Global.RasMgr.GetContentExcerpt_35 receives a wrapper around the response, the parsed values and
 * several ref locations. The reply echoes the content ID and raw locations as they stand after the
 * call, with the title, the citations and the excerpt text.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Xml;
using ZalsaRenTRO.DRALATRACommon;
using ZalsaRenTRO.RasMgr;
using ZalsaRenTRO.SelriFen;


namespace SelriFen
{
	public class GetContentExcerpt : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();

			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();

				IHttpResponseIStreamWrapper oStream = new IHttpResponseIStreamWrapper( Response );

				try 
				{
					string strSessionID = GetHashtableStringEx( hashtable, "SessionID" );
					// File carries the content ID as text and the content type as its Type
					// attribute: <File Type="t">42</File> gives 42 and "t".
					int iContentID = int.Parse( GetHashtableStringEx( hashtable, "File" ) );
					string strContentType = GetHashtableAttr( hashtable, "File", "Type" );
					int iRawLoc1 = int.Parse( GetHashtableAttr( hashtable, "Loc", "Raw1" ) );
					int iRawLoc2 = int.Parse( GetHashtableAttr( hashtable, "Loc", "Raw2" ) );
					int iRawLoc3 = int.Parse( GetHashtableAttr( hashtable, "Loc", "Raw3" ) );
					int iRawLoc4 = int.Parse( GetHashtableAttr( hashtable, "Loc", "Raw4" ) );
					int iDispLoc = int.Parse( GetHashtableAttr( hashtable, "Loc", "DispLoc" ) );
					int iPreHighlightID = int.Parse( GetHashtableStringEx( hashtable, "AnnotID" ) );
					// Flag tags are integers in which any non-zero value means true: "2" is true,
					// "0" is false, and "yes" throws.
					bool bLineBreaks = int.Parse( GetHashtableStringEx( hashtable, "LineBreaks" ) ) != 0;
					bool bOutlineImage = int.Parse( GetHashtableStringEx( hashtable, "Outline" ) ) != 0;
					string strReportOptionsXML = GetHashtableStringEx( hashtable, "ReportOptionsXML" );
					int iRedrawPageLineNums = int.Parse( GetHashtableStringEx( hashtable, "PageLineNumStyle" ) );
					bool bIncludeSrcInTextExcerpt = int.Parse( GetHashtableStringEx( hashtable, "IncludeSource" ) ) != 0;
					bool bIsSmartTag = int.Parse( GetHashtableStringEx( hashtable, "IsSmartTag" ) ) != 0;
					bool bAbsoluteLocFromNonOcrContent = false;
					// OCRContentSlice is the one optional input. When present, its integer value
					// becomes the slice repeat count; otherwise the count stays 1.
					string strOCRContentSlice = GetHashtableString( hashtable, "OCRContentSlice" , out bAbsoluteLocFromNonOcrContent );
					int iSliceRepeatCount = 1;
					if ( bAbsoluteLocFromNonOcrContent )
					{
						iSliceRepeatCount = int.Parse( strOCRContentSlice );
					}
			
					bool bImage;
					string strCaseTitle;
					string strDocLevelIssueCitation;
					string strCitation;
					string strTextExcerpt;

					 Global.RasMgr.GetContentExcerpt_35(
						oStream,
						strSessionID, 
						ref iContentID, 
						strContentType,
						ref iRawLoc1, 
						ref iRawLoc2,
						ref iRawLoc3,
						ref iRawLoc4,
						iDispLoc, 
						iPreHighlightID, 
						strReportOptionsXML, 
						bLineBreaks, 
						bOutlineImage,
						iRedrawPageLineNums,
						bIncludeSrcInTextExcerpt,
						bIsSmartTag,
						iSliceRepeatCount,
						out bImage,
						out strCaseTitle, 
						out strDocLevelIssueCitation, 
						out strCitation,
						out strTextExcerpt 
						);

					
					// This writer uses Encoding.Default, while the other endpoints' writers use
					// ASCII.
					XmlWriter xmlWriter = new XmlTextWriter( System.Web.HttpContext.Current.Response.OutputStream, Encoding.Default);

					xmlWriter.WriteStartElement( "GetContentExcerptOK" );

					// IsImage is spelled out in lower case as "true" or "false".
					xmlWriter.WriteElementString( "IsImage", bImage? "true":"false" );
					xmlWriter.WriteElementString( "Title", strCaseTitle );
					xmlWriter.WriteElementString( "DocLevelIssueCitation", strDocLevelIssueCitation );
					xmlWriter.WriteElementString( "Citation", strCitation );
					xmlWriter.WriteStartElement("Loc");
					xmlWriter.WriteAttributeString( "ContentId", iContentID.ToString() );
					xmlWriter.WriteAttributeString( "Raw1", iRawLoc1.ToString() );
					xmlWriter.WriteAttributeString( "Raw2", iRawLoc2.ToString() );
					xmlWriter.WriteAttributeString( "Raw3", iRawLoc3.ToString() );
					xmlWriter.WriteAttributeString( "Raw4", iRawLoc4.ToString() );
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement("TextExcerpt");

					// Carriage returns are dropped, so CRLF line ends become LF before the text is
					// written as a CDATA section.
					strTextExcerpt = strTextExcerpt.Replace("\r", "");
					xmlWriter.WriteCData( strTextExcerpt );

					xmlWriter.WriteEndElement();
					
					xmlWriter.WriteEndElement();
					xmlWriter.Close();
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
				ReportNotPostedToTheClient();
			}
		}
	}
}
