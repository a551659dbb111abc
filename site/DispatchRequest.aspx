<%@ Page Inherits="FenriTro.DispatchRequest" AutoEventWireup="false" %>
