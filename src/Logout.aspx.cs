using System;

namespace SelriFen
{
    // ***********************************************************************
    public partial class Logout : DRALATRAPage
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

                string kstrSessionID = "";
                bool bValidParams = true;

                // get the required param - SessionID
                kstrSessionID = GetHashtableString(oHash, "SessionID", out bValidParams);

                // A missing SessionID gives code 1600 and the generic parse message.
                if(!bValidParams)
                {
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }
                else
                {
                    //  Otherwise, call the RAS COM component, passing it the session id.
                    try
                    {
                        // LogoutOK is written only after Logout returns without throwing.
                        Global.RasMgr.Logout(kstrSessionID);
                        Response.Write("<LogoutOK/>");
                    }   //  end try exception block
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // Only the low 16 bits of the HRESULT are reported: 0x80040654 becomes
                        // "1620".
                        int iErrorCode = ex.ErrorCode & 0xffff;
                        ResponseError(iErrorCode.ToString(), ex.Message);
                    }   //  end catch COM exception block
                    catch(System.ArgumentException ex)
                    {
                        // The more specific catches must precede the general one, or the code does
                        // not compile.
                        ResponseError(m_kstrArgumentException, ex.Message);
                    }   //  end catch general exception block
                    catch (Exception ex)
                    {
                        //  Get the error response XML (aka ErrorStr)
                        SendErrorResponse(ex.Message);
                    }   //  end catch general exception block
                }   //  end if parameters are valid
            }   //  end test for POST method
            else
            {
                ReportNotPostedToTheClient();       
            }   //  end if not POST        
        }   //  end Page_Load()
    }   //  end public partial class Logout : DRALATRAPage
}   //  end namespace SelriFen
