<%@ Page Language="C#" Inherits="SecurityQuestions" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Security Question</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="lblQuestion" runat="server" AssociatedControlID="ddlQuestion" Text="Security question" />
        <asp:DropDownList ID="ddlQuestion" runat="server" />
        <p><asp:TextBox ID="txtAnswer" runat="server" /></p>
        <p><asp:Label ID="lblMessage" runat="server" /></p>
        <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="btnSubmit_Click" />
    </form>
</body>
</html>
