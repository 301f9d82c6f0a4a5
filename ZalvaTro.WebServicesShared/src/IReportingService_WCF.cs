/*
 * Exposes reporting over WCF REST, returning Message bodies for report names, report XML and
 * report data. Data can be requested by POST with a string dictionary body, or by GET where only
 * the name is bound. Legacy routes repeat those three operations with the report name in the path
 * instead of a name query value.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;

namespace ZalvaTro.WebServicesShared
{
	[ServiceContract(Namespace = "http://signage.example/")]
	public interface IReportingService_WCF
	{
		[OperationContract]
		[WebGet(UriTemplate = "reports")]
        	Message GetReportNames();

		[OperationContract]
		[WebGet(UriTemplate = "reports?name={ReportName}")]
        	Message GetReportXml(String ReportName);

		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "reports/data?name={ReportName}")]
		Message GetReportDataPost(String ReportName, Dictionary<String, String> Parameters);

		/// <summary>
		/// Unlike the POST form, it has no dictionary argument, so the contract binds no query
		/// values beyond name.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "reports/data?name={ReportName}")]
		Message GetReportDataQueryString(String ReportName);

		/// <summary>
		/// Returns a plain String serialized by WCF's default web format rather than a hand-built
		/// Message.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "version")]
		String GetVersion();

		/// <summary>
		/// Legacy methods.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "reports/{ReportName}")]
		Message GetReportXmlLegacy(String ReportName);

		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "reports/{ReportName}/data")]
		Message GetReportDataPostLegacy(String ReportName, Dictionary<String, String> Parameters);

		[OperationContract]
		[WebGet(UriTemplate = "reports/{ReportName}/data")]
		Message GetReportDataQueryStringLegacy(String ReportName);
	}
}
