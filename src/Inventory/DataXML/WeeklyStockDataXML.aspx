<%@ Page Language="C#" AutoEventWireup="true" Inherits="Inventory_DataXML_WeeklyStockDataXML" %>
