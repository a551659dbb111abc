<%@ Page Inherits="FenriTro.DisplayCentral" %>
