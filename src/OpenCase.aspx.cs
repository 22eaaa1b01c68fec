using System;


namespace SelriFen
{
    // ***********************************************************************
    public partial class OpenCase : DRALATRAPage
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
                string kstrCaseID = "";
                uint iCaseID = 0;
                string kstrCaseErrMsg = "";
                bool bValidParams = true;

                // get the required params - SessionID and CaseID
                if(bValidParams)
                    kstrSessionID = GetHashtableString(oHash, "SessionID", out bValidParams);

                // CaseID is read only if SessionID was found.
                if(bValidParams)
                    kstrCaseID = GetHashtableString(oHash, "CaseID", out bValidParams);

                // The conversion runs even when a read above failed; the result is discarded by
                // the check that follows.
                try
                {
                    // Convert.ToUInt32 returns 0 for null, and throws for "-1", "abc", or values
                    // above 4294967295. Zero and every one of those throws are rejected the same
                    // way.
                    iCaseID = System.Convert.ToUInt32(kstrCaseID);
                    if(iCaseID == 0)
                    {
                        kstrCaseErrMsg += "<CaseIDEmpty/>";
                        bValidParams = false;
                    }
                }
                catch
                {
                    kstrCaseErrMsg += "<CaseIDEmpty/>";
                    bValidParams = false;
                }

                // A missing parameter and a bad CaseID both give code 1600 with the same message.
                if(!bValidParams)
                {
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }

                if(kstrCaseErrMsg.Length > 0)
                {
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }

                // Otherwise, call the RAS COM component, passing it the session id and case id.
                try
                {
                    Global.RasMgr.OpenCase(kstrSessionID, iCaseID);
                    // OpenCaseOK is written only after OpenCase returns without throwing.
                    Response.Write("<OpenCaseOK/>");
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
                    SendErrorResponse(ex.Message);
                }   //  end catch general exception block
            }   //  end test for POST method
            else
            {
                ReportNotPostedToTheClient();       
            }   //  end if not POST
        }   //  end Page_Load()
    }   //  end public partial class OpenCase : DRALATRAPage
}   //  end namespace SelriFen
