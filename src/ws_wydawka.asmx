<%@ WebService Language="C#" CodeBehind="ws_wydawka.asmx.cs" Class="cybevex.ws_wydawka" %>
