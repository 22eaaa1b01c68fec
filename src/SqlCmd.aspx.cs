using System;

namespace SelriFen
{
    // ***********************************************************************
    public partial class SqlCmd : DRALATRAPage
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
                // AdminDB is on whenever the key is present, whatever its value, and it is checked
                // only after SessionID was found.
                bool bAdminDB = false;
                string kstrSql = "";
                string kstrHash = "";

                // Each required read runs only while bValid is still true, so the first failure
                // skips all later reads.
                bool bValid = true;

                // SessionID - required
                if(bValid)
                    kstrSessionID = GetHashtableString(oHash, "SessionID", out bValid);

                // AdminDB - optional
                if(bValid && oHash.Contains("AdminDB"))
                    bAdminDB = true;

                // Sql - required
                if(bValid)
                    kstrSql = GetHashtableString(oHash, "Sql", out bValid);

                //  Hash - required
                if(bValid)                     
                    kstrHash = GetHashtableString(oHash, "Hash", out bValid);

                // Any missing required element gives code 1600 and the generic parse message.
                if(!bValid)
                {
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }

                // Otherwise, call the RAS COM component
                try
                {
                    // The component streams its result into the response through this wrapper.
                    IHttpResponseIStreamWrapper koWrapper = new IHttpResponseIStreamWrapper(System.Web.HttpContext.Current.Response);
                    Global.RasMgr.SqlCmd(koWrapper, kstrSessionID, bAdminDB, kstrSql, kstrHash);

                    // This line is reached only when SqlCmd returns without throwing, so the error
                    // replies from the catches keep their own content type.
                    Response.ContentType = "application/octet-stream";
                }   //  end try exception block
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
                    // ***********************************************************************
                    //  Get the error response XML (aka ErrorStr)
                    SendErrorResponse(ex.Message);
                }   //  end catch general exception block

                // Flush runs after success and after every caught error, pushing whatever was
                // written to the client.
                Response.Flush();
            }   //  end if POST
            else
            {
                ReportNotPostedToTheClient();       
            }   //  end if not POST
        }   //  end Page_Load()
    }
}   //  end namespace SelriFen
