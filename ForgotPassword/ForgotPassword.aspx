<%@ Page Language="C#" Inherits="ForgotPassword" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Forgot Password</title>
</head>
<body>
    <form id="form1" runat="server">
        <ajaxToolkit:ToolkitScriptManager ID="ToolkitScriptManager1" runat="server" />
        <ajaxToolkit:TabContainer ID="FoogotPassTab" runat="server">
            <ajaxToolkit:TabPanel ID="TabPan_ForgotPass2" runat="server">
                <h2><asp:Label ID="Label1" runat="server" Text="Forgot Password" /></h2>
                <asp:Image ID="Image2" runat="server" AlternateText="" />
                <p><asp:Label ID="Label2" runat="server" Text="Answer your security question to get a new password by email." /></p>
                <p><asp:Label ID="Label3" runat="server" Text="Security question:" /></p>
                <asp:Label ID="lblForPass" runat="server" AssociatedControlID="ddlForgotPass" Text="Question" />
                <asp:DropDownList ID="ddlForgotPass" runat="server" />
                <p><asp:TextBox ID="Txtanswer" runat="server" /></p>
                <p><asp:Label ID="lblmessage" runat="server" /></p>
                <asp:Button ID="btnSubmitForgotPass" runat="server" Text="Submit" OnClick="btnSubmitForgotPass_Click" />
                <asp:Button ID="btnResetForgotPass" runat="server" Text="Reset" OnClick="btnResetForgotPass_Click" />
                <asp:Button ID="btnCancle" runat="server" Text="Cancel" OnClick="btnCancle_Click" />
            </ajaxToolkit:TabPanel>
        </ajaxToolkit:TabContainer>
    </form>
</body>
</html>
