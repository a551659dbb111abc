<%@ Control Inherits="FenriTro.BaseControl" %>
<p>Thank you for registering.</p>
