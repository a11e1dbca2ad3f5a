/*
 * Carries the reported state of an activation request: a stage enum, counts of fingerprints
 * requested and processed, and a string map named for failed fingerprint activations. StatusString
 * turns the stage into a label through CBSLicensing.tr.
 */
using System.Collections.Generic;
using System.Text.Json;

using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
	public class CBSActivationsResponse
	{
		public enum StatusEn
		{
			None,
			Requested,
			Pending,
			InProgress,
			Done
		}

		public StatusEn Status
		{
			get; set;
		}

		public string StatusString
		{
			get
			{
				switch (Status)
				{
					case StatusEn.Requested:
						return CBSLicensing.tr("Requested");
					case StatusEn.Pending:
						return CBSLicensing.tr("Pending");
					case StatusEn.InProgress:
						return CBSLicensing.tr("In progress");
					case StatusEn.Done:
						return CBSLicensing.tr("Done");
				}

				// Reached for None, which gets no label.
				return "";
			}
		}

		public int FingerprintsRequested
		{
			get; set;
		}
		public int FingerprintsProcessed
		{
			get; set;
		}

		public Dictionary<string, string> FingerprintActivationFailed
		{
			get; set;
		}
	}
}
