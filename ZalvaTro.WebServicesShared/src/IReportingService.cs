/*
 * A plain reporting interface with no WCF attributes: list reports, read one's XML, query its data
 * into a DataSet, and get the version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;

namespace ZalvaTro.WebServicesShared
{
	public interface IReportingService
	{
		List<String> GetReportNames();
		String GetReportXml(String ReportName);
		DataSet GetReportData(String ReportName, Dictionary<String, String> QueryParameters);
		String GetVersion();
	}
}
