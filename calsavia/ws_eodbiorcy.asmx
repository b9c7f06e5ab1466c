<%@ WebService Language="C#" CodeBehind="src/ws_eodbiorcy.asmx.cs" Class="calsavia.ws_eodbiorcy" %>
