/*
 * Plain page that only sets the no-cache headers on load; form1 is its server-side form, and no
 * request data is read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ZalsaRenTRO.DRALATRACommon;
using ZalsaRenTRO.RasMgr;
using ZalsaRenTRO.SelriFen;


namespace SelriFen
{
	public class Default : SelriFen.DRALATRAPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
		}

	}
}
