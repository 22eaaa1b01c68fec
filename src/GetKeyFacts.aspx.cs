using System;

namespace SelriFen
{
    // ***********************************************************************
    public partial class GetKeyFacts : DRALATRAPage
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
                int iKeyFactID = 0;

                // The KeyFactID read runs only if SessionID was found.
                bool bValid = true;

                if(bValid)
                    kstrSessionID = GetHashtableString(oHash, "SessionID", out bValid);

                if(bValid)
                {
                    // A present KeyFactID must be decimal integer text within int range, because
                    // int.Parse throws on anything else.
                    string kstrKeyFactID = GetHashtableString(oHash, "KeyFactID", out bValid);
                    if(bValid)
                        iKeyFactID = int.Parse(kstrKeyFactID);                            
                }

                // ***********************************************************************
                //  Did we find everything needed for a valid request?
                if(!bValid)
                {
                    // A missing SessionID or KeyFactID gives code 1600 with no detail.
                    ResponseError("1600");
                    return;
                }
                
                IHttpResponseIStreamWrapper koWrapper = new IHttpResponseIStreamWrapper(System.Web.HttpContext.Current.Response);
                try
                {
                    Response.ContentType = "text/xml";
                    // The component writes its reply through the wrapper into the response.
                    Global.RasMgr.GetKeyFacts(koWrapper, kstrSessionID, iKeyFactID);
                }   //  end try exception block
                catch(Exception ex)
                {
                    // Every exception, COM failures included, is reported as DEVERROR.
                    ResponseError("DEVERROR", ex.Message);
                }   //  end catch general exception block
            }   //  end test for POST method
            else
            {
                ReportNotPostedToTheClient();
            }   //  end if not POST
        }   //  end Page_Load()
    }   //  end public partial class GetKeyFacts : DRALATRAPage
} //  end namespace SelriFen
