<%@ WebService Language="C#" CodeBehind="src/ws_wydawka.asmx.cs" Class="calsavia.ws_wydawka" %>
