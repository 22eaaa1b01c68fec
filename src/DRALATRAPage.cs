/*
 * Base page for the XML endpoints. It flattens a POSTed XML body into a Hashtable, offers lookups
 * over that table and writes error replies. Each endpoint calls ParseXML once and pulls its tags
 * with one of the GetHashtable helpers. It then either writes a success element or goes through
 * ResponseError, which sets status 299 and emits <Error Number="...">text</Error>. Callers use
 * "87" for ArgumentException, "512" for other exceptions and "1600" for missing input.
 */
using System;
using System.Text;
using System.Net;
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
	public class DRALATRAPage : System.Web.UI.Page
	{
		public const string m_kstrArgumentException = "87";
		public const string m_kstrInteralErr = "512";
		public void ExpirePageImmediately()
		{
			Response.Expires = 0;
			Response.Cache.SetNoStore();
			Response.AppendHeader("Pragma", "no-cache");
		}

		/// <summary>
		/// Builds a flat map from element name to text. For example,
		/// &lt;SessionID&gt;abc&lt;/SessionID&gt; gives "SessionID"→"abc", and Type="x" on
		/// &lt;File&gt; gives "File Attributes Type"→"x". An empty &lt;AdminDB/&gt; gives
		/// "AdminDB"→"true". A wrapping parent gets "", because the text is reset when a child
		/// closes. Hashtable.Add throws on a repeated name, and that or any other exception leaves
		/// only "ERROR" with the message, so every required lookup then fails.
		/// </summary>
		public Hashtable ParseXML()
		{
			Hashtable hashtable = new Hashtable();
			XmlTextReader xmlTextReader = null;
			try 
			{
				xmlTextReader = new XmlTextReader( HttpContext.Current.Request.InputStream );
				xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
				// With no resolver and DTDs prohibited, the reader fetches nothing external, and a
				// body containing a DTD throws into the ERROR path.
				xmlTextReader.XmlResolver = null;
				xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
				string strName = "";
				string strValue = "";
				while( xmlTextReader.Read() )
				{
					switch( xmlTextReader.NodeType )
					{
						case XmlNodeType.Element:
							strName = xmlTextReader.Name;
							if( xmlTextReader.AttributeCount > 0 ) 
							{
								xmlTextReader.MoveToFirstAttribute();
								do 
								{
									hashtable.Add( strName+" Attributes "+xmlTextReader.Name, xmlTextReader.Value );
								}
								while( xmlTextReader.MoveToNextAttribute() );
                
								xmlTextReader.MoveToElement();
							}
							// An empty element produces no EndElement node, so it has to be stored
							// here or it would never reach the table.
							if ( xmlTextReader.IsEmptyElement ) 
							{
								hashtable.Add( strName, "true" );		
								strName="";
							}
							break;
						case XmlNodeType.Text:
							strValue=xmlTextReader.Value;
							break;
						case XmlNodeType.EndElement:
							strName=xmlTextReader.Name.Trim();
							hashtable.Add( strName, strValue );		
							strName="";
							strValue="";
							break;
						case XmlNodeType.CDATA:
							strValue=xmlTextReader.Value;
							break;
					}
				}
			}
			catch (Exception ex)
			{
				hashtable.Clear();
				hashtable.Add( "ERROR", ex.Message );		
			}
			finally
			{
				if( xmlTextReader != null )
				{
					xmlTextReader.Close();
				}
			}

			return hashtable;
		}

		protected void ReportNotPostedToTheClient()
		{
				// Non-POST requests get 403 with no body.
				Response.StatusCode = Convert.ToInt32( HttpStatusCode.Forbidden );
		}
		protected void ReportIncompleteXMLRequest( string strMissingXMLTags )
		{
			string strErrorResponse =
				string.Format(
				"<IncompleteXML>{0}</IncompleteXML>",
				strMissingXMLTags);
			Response.Write( strErrorResponse );
		}
		protected void SendErrorResponse( string strError )
		{
			string strErrorCode = m_kstrInteralErr;
			ResponseError( strErrorCode, strError );
		}


		protected void ResponseError( string strErrorNumber, string strErrorText)
		{
			// 299 lies in the 2xx range, so a client tells failure apart by the <Error> element
			// rather than by status class.
			Response.StatusCode = 299;
			Response.ContentType="text/xml";
    
			XmlWriter xmlwriter = new XmlTextWriter( System.Web.HttpContext.Current.Response.OutputStream, System.Text.Encoding.ASCII);
			xmlwriter.WriteStartElement( "Error" );
			xmlwriter.WriteAttributeString( "Number", strErrorNumber );
			xmlwriter.WriteString( strErrorText );
			xmlwriter.WriteEndElement();
    
			xmlwriter.Close();
		}

		/// <summary>
		/// Only "1600" has a known text; any other number is sent as "unknown".
		/// </summary>
		protected void ResponseError( string strErrorNumber )
		{
			string strErrorMessage = "unknown";

			switch ( strErrorNumber )
			{
				case "1600":
					strErrorMessage = "Could not parse the incoming xml document";
					break;
			}

			ResponseError( strErrorNumber, strErrorMessage );
		}

		/// <summary>
		/// Returns "" and sets bContinue false when the key is absent or reading it throws. Callers
		/// can then both default the value and record the tag as missing.
		/// </summary>
		protected string GetHashtableString( Hashtable hashtable, string strKey, out bool bContinue )
		{
			string strValue = "";
			bContinue = true;
			try
			{
				if( hashtable.Contains( strKey ) )
				{
					strValue = hashtable[ strKey ].ToString();
				}
				else
				{
					bContinue = false;
				}
			}
			catch
			{
				bContinue = false;
			}

			return strValue;
		}

		/// <summary>
		/// An absent key raises ArgumentException naming the key, which the endpoint catch blocks
		/// turn into error 87.
		/// </summary>
		protected string GetHashtableStringEx( Hashtable hashtable, string strKey )
		{
			if ( hashtable.Contains( strKey ) )
			{
				return hashtable[ strKey ].ToString();
			}
			else
			{
				throw new ArgumentException( "Parameter not found.", strKey );
			}
		}

		protected string GetHashtableAttr( Hashtable hashTable, string strNode, string strAttr )
		{
			// Uses the key shape ParseXML builds for attributes: ("Loc", "Raw1") becomes "Loc
			// Attributes Raw1".
			string strKey = strNode + " Attributes " + strAttr;
			return GetHashtableStringEx( hashTable, strKey );
		}

		/// <summary>
		/// An absent key and a read failure both give "" with no signal.
		/// </summary>
		protected string GetHashtableString( Hashtable hashtable, string strKey )
		{
			
			string strValue = "";
			try
			{
				if( hashtable.Contains( strKey ) )
				{
					strValue = hashtable[ strKey ].ToString();
				}
			}
			catch
			{
			}

			return strValue;
		}

	}
}
