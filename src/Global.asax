<%@ Application Language="C#" Inherits="SelriFen.Global" %>
