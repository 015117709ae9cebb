<%@ WebService Language="C#" CodeBehind="Service1.asmx.cs" Class="cybevex.ws_ap" %>
