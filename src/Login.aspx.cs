using System;
using System.Xml;


namespace SelriFen
{
    /// <summary>
    /// LoginI.  Upon a successful login, this function returns a session id
    /// that identifies this user's connection to the Vault. This session id
    /// must be sent back with every later request.
    /// Note that the parameter list is entirely blank because all the parameters are 
    /// actually embedded in the posted XML. 
    /// </summary>
    // ***********************************************************************
    public partial class Login : DRALATRAPage
    {
        // ***********************************************************************
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs first on every request, whatever the HTTP method.
            ExpirePageImmediately();


            if(Request.HttpMethod == "POST")
            { 
                // get the posted xml
                var oHash = ParseXML();

                string kstrLoginMsg = "";
                string kstrMissingParams = "";

                // these variables are required
                string kstrUserID = "";
                string kstrRasID = "";
                string kstrClientApplication = "";
                string kstrClientMachine = "";

                string kstrUserPwd = "";
                string kstrRasPwd = "";
                string kstrAccessToken = "";

                // we don't have to initiailize these 2 because they are out parameters
                // from DRALATRAMgr::Login()
                string kstrSessionID;
                // These two are out parameters of Login, so they need no starting values.
                uint iSessionTimeout;

                bool bValidParams = true;

                // get the required params
                GetHashtableString(oHash, "Login", out bValidParams);

                // The Login element's value is discarded. Only its presence counts, and its flag
                // gates every read below.
                if(bValidParams)
                    kstrUserID = GetHashtableString(oHash, "UserID", out bValidParams);

                if(bValidParams)
                    kstrUserPwd = GetHashtableString(oHash, "Pwd", out bValidParams);
                if(bValidParams)
                    kstrRasID = GetHashtableString(oHash, "RasID", out bValidParams);
                if(bValidParams)
                    kstrRasPwd = GetHashtableString(oHash, "RasPwd", out bValidParams);
                if(bValidParams)
                    kstrClientApplication = GetHashtableString(oHash, "ClientApplication", out bValidParams);
                if(bValidParams)
                    kstrAccessToken = GetHashtableString(oHash, "AccessToken", out bValidParams);
                // Reads go in a fixed order, and the first missing element stops all later ones.
                if(bValidParams)
                    kstrClientMachine = GetHashtableString(oHash, "ClientMachine", out bValidParams);

                if(!bValidParams)
                {
                    // Any missing element gives the same code 1600 and message, without naming
                    // which one.
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }

                //  Validate all parameters.
                if(kstrMissingParams.Length > 0)
                {             
                    ReportIncompleteXMLRequest(kstrMissingParams);
                    return;
                }
              
                //  Validate the "UserID and "Password" parameters.
                if(kstrLoginMsg.Length > 0)
                {
                    string kstrMsg = String.Format("<LoginFailure> {0} </LoginFailure>", kstrLoginMsg);
                    Response.Write(kstrMsg);
                    return;
                }

                // Otherwise, call the RAS COM component, passing it each one of the parameters that we
                // extracted from it above.
                try
                {
                
                    // Login fills kstrSessionID and iSessionTimeout on success. On failure it
                    // throws, and nothing below inside the try runs.
                    Global.RasMgr.Login(kstrUserID, kstrUserPwd, kstrRasID, kstrRasPwd,
                                         kstrAccessToken, kstrClientApplication, kstrClientMachine, out kstrSessionID, out iSessionTimeout);

                    //  Now we're going to send back the successful response. Note that we've initialized - by default
                    //  all of the elements that the client will receive.

                    XmlWriter kowWriter = new XmlTextWriter(System.Web.HttpContext.Current.Response.OutputStream, System.Text.Encoding.ASCII);
                    // The reply is written straight to the output stream in ASCII. No XML
                    // declaration is emitted, because WriteStartDocument is never called.
                    kowWriter.WriteStartElement("LoginOK");
		            kowWriter.WriteElementString("SessionID", kstrSessionID);				
                    // The timeout is sent as plain decimal text.
                    kowWriter.WriteElementString("SessionTimeout", iSessionTimeout.ToString());				
                    kowWriter.WriteEndElement();
                    // Close flushes the writer; without it, part of the reply could stay buffered.
                    kowWriter.Close();
                }   //  end try error exception block
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    // Only the low 16 bits of the HRESULT are reported: 0x80040654 becomes "1620".
                    int iErrorCode = ex.ErrorCode & 0xffff;
                    ResponseError(iErrorCode.ToString(), ex.Message);
                }   //  end catch COM exception block
                catch(System.ArgumentException ex)
                {
                    ResponseError(m_kstrArgumentException, ex.Message);
                }   //  end catch general exception block
                catch (Exception ex)
                {
                    // This general catch must stay last, because a catch for Exception placed
                    // before the more specific ones does not compile.
                    SendErrorResponse(ex.Message);
                }   //  end catch general exception block
            }   //  end validate post method is used
            else
            {
                ReportNotPostedToTheClient();       
            }   //  end else non post method is used
        }   //  end Page_Load()
    }   //  end public partial class Login : DRALATRAPage
}   //  end namespace SelriFen
