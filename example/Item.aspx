<%@ Page Language="C#" Inherits="ItemForm" %>
