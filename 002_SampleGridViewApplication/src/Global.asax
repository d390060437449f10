<%@ Application Codebehind="Global.asax.cs" Inherits="SampleGridViewApplication.Global" Language="C#" %>
