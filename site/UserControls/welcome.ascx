<%@ Control Inherits="FenriTro.BaseControl" %>
<p>Welcome. Register to get an account.</p>
<asp:Button ID="start" runat="server" Text="Register" paths="0" OnClick="ClickAction"/>
