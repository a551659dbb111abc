<%@ Control Inherits="FenriTro.BaseControl" %>
<a href="DispatchRequest.aspx?path=default">Start again</a> | <a href="DispatchRequest.aspx?page=registrationJS">Registration</a>
<hr/>
