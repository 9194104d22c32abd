<%-- Stand-in for the larger program's main page and sign-in: a user id known to dbo.SYS_USERDAT signs in,
     with no password, and the page links to the head-office notices. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        DataView user = (DataView)dsUSER.Select(DataSourceSelectArguments.Empty);
        if (user.Count == 0)
        {
            labMesg.Text = "查無此使用者：" + Server.HtmlEncode(tbUSER_ID.Text);
            return;
        }
        Session["LoginUserId"] = tbUSER_ID.Text;
        Session["LoginUserName"] = user[0]["USER_NAME"].ToString();
        labMesg.Text = "已登入：" + Server.HtmlEncode(Session["LoginUserName"].ToString());
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>POS 後台</title></head>
<body>
    <form id="form1" runat="server">
        使用者代號 <asp:TextBox ID="tbUSER_ID" runat="server" />
        <asp:Button ID="btnLogin" runat="server" Text="登入" OnClick="btnLogin_Click" />
        <asp:Label ID="labMesg" runat="server" />
        <p><a href="hq_postdoc.aspx?Sel=HQ_PostDoc">總部公告</a></p>
        <asp:SqlDataSource ID="dsUSER" runat="server" ConnectionString="<%$ ConnectionStrings:POS %>"
            ProviderName="<%$ ConnectionStrings:POS.ProviderName %>"
            SelectCommand="select USER_NAME from dbo.SYS_USERDAT where USER_ID = @USER_ID">
            <SelectParameters><asp:ControlParameter Name="USER_ID" ControlID="tbUSER_ID" PropertyName="Text" /></SelectParameters>
        </asp:SqlDataSource>
    </form>
</body>
</html>
