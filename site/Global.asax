<%@ Application Inherits="FenriTro.Global" %>
