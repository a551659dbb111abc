<%@ Control Inherits="FenriTro.BaseControl" %>
Login: <asp:TextBox ID="login" runat="server"/><br/>
Email: <asp:TextBox ID="email" runat="server"/><br/>
<asp:Button ID="register" runat="server" Text="Register" paths="0" OnClick="ClickAction"/>
