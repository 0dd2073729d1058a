<%@ Page Language="C#" Inherits="JALDERO.Web.BackEnd.DataTableJSONList" %>
