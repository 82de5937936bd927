/*
 * Plain record of one submission: the report names sent, the submission date and the report type.
 */
using System;
using System.Collections.Generic;

namespace Lightning.MAUI.Core.Model;

public sealed class SubmissionLogItem
{
	public List<string> ReportNames { get; set; }
	public DateTime SubmissionDate { get; set; }
	public string ReportType { get; set; }
}
