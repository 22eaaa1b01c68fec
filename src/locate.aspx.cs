/*
 * Answers a POSTed Locate request by asking the shared Global.RasMgr for the repository's
 * location, name, identity, version, certificate and domains. It writes them back to the client as
 * a LocateOK XML document. The only input checked is that the parsed hashtable contains a Locate
 * key, and no session id is read. COM errors are reported with a numeric code taken from the low
 * 16 bits of the HRESULT, argument errors use the page's shared argument-exception code, and any
 * other exception goes through SendErrorResponse.
 */
using System;
using System.Xml;

namespace SelriFen
{
    // ***********************************************************************
    public partial class locate : DRALATRAPage
    {
        // ***********************************************************************
        protected void Page_Load(object sender, EventArgs e)
        {
            ExpirePageImmediately();

            if(Request.HttpMethod == "POST")
            {   
                // get the posted xml
                var oHash = ParseXML();

                string kstrRepositoryLocation = "";
                string kstrRepositoryName = "";
                string kstrRepositoryIdentity = "";
                string kstrRepositoryDomain = "";
                string kstrRASServerDomain = "";
                string kstrRepositoryDomainName = "";
                uint iRepositoryVersionMajor = 0;
                uint iRepositoryVersionMinor = 0;
                string kstrRepositoryCertificate = "";

                bool bValidParameters = true;

                //  Parse the one required parameter - this is the way we tell the
                //  someone wants to locate - </Locate>
                try
                {
                    // The presence of the key is what marks a locate request. The ToString result
                    // is discarded, and any exception while reading the value marks the request
                    // invalid.
                    if(oHash.Contains("Locate"))
                        oHash["Locate"].ToString();
                    else
                        bValidParameters = false;
                        
                }   //  end try exception block
                catch
                {
                    bValidParameters = false;
                }   //  end catch exception block

                if(bValidParameters)
                {
                    try
                    {
                        // All nine values come back as out parameters. If the call throws, nothing
                        // has been written yet when the catch blocks run.
                        Global.RasMgr.Locate(out kstrRepositoryLocation, 
                                              out kstrRepositoryName, 
                                              out kstrRepositoryIdentity,
                                              out iRepositoryVersionMajor,
                                              out iRepositoryVersionMinor,
                                              out kstrRepositoryCertificate,
                                              out kstrRepositoryDomain,
                                              out kstrRASServerDomain,
                                              out kstrRepositoryDomainName);

                        // For example, major 3 and minor 12 give "3.12".
                        string kstrRepositoryVersion = string.Format("{0}.{1}", iRepositoryVersionMajor, iRepositoryVersionMinor);
        
                        // UTF8Encoding(false) writes no byte-order mark, and the writer goes
                        // straight to the response output stream.
                        XmlWriter kowWriter = new XmlTextWriter(System.Web.HttpContext.Current.Response.OutputStream, new System.Text.UTF8Encoding(false));
                        kowWriter.WriteStartElement("LocateOK");
		                kowWriter.WriteElementString("RepositoryLocation", kstrRepositoryLocation);				
                        kowWriter.WriteElementString("RepositoryName", kstrRepositoryName);				
                        kowWriter.WriteElementString("RepositoryIdentity", kstrRepositoryIdentity);				
                        kowWriter.WriteElementString("RepositoryVersion", kstrRepositoryVersion);				
                        kowWriter.WriteElementString("RepositoryCertificate", kstrRepositoryCertificate);				
                        kowWriter.WriteElementString("RepositoryDomain", kstrRepositoryDomain);				
                        kowWriter.WriteElementString("RASServerDomain", kstrRASServerDomain);				
                        kowWriter.WriteElementString("RepositoryDomainName", kstrRepositoryDomainName);				
                        
                        // These fixed values are reported whatever repository version was returned
                        // above.
                        kowWriter.WriteElementString("RASMajorVersion", "5");				
                        kowWriter.WriteElementString("RASMinorVersion", "0");				
                        
                        kowWriter.WriteEndElement();
                        // Close flushes the pending end tag and also closes the underlying
                        // response stream.
                        kowWriter.Close();
                    }   //  end try exception block
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // Keeps only the low 16 bits of the HRESULT, so 0x80040064 becomes 0x64
                        // and is sent as "100".
                        int iErrorCode = ex.ErrorCode & 0xffff;
                        ResponseError(iErrorCode.ToString(), ex.Message);
                    }   //  end catch COM exception block
                    catch(System.ArgumentException ex)
                    {
                        ResponseError(m_kstrArgumentException, ex.Message);
                    }   //  end catch general exception block
                    catch (Exception ex)
                    {
                        //  Get the error response XML (aka ErrorStr)
                        SendErrorResponse(ex.Message);
                    }   //  end catch general exception block
                }   //  end if parameters are valid
                else
                {
                    // Reached when the Locate key is missing or reading it threw.
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }   //  end if parameters are not valid
            }   //  end test for POST method
            else
            {
                ReportNotPostedToTheClient();       
            }   //  end ! POST
        }   //  end Page_Load()
    }   //  end public partial class locate : DRALATRAPage
}   //  end namespace SelriFen
