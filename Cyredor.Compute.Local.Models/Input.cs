/*
 * Local copy of one calculation input, built from a remote calc and input plus the local
 * RemoteServer. ComputeLocalContext stores its Values and FileTypes lists as comma-joined text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Cyredor.Compute.Models;

namespace Cyredor.Compute.Local.Models
{
	[Table("Inputs")]
	public class Input
	{
		/// <summary>
		/// ComputeLocalContext keys Input on InputId plus ServerId, which overrides this attribute.
		/// </summary>
		[Key]
		[Required]
		public int InputId { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public int ServerId { get; set; }
		[ForeignKey("ServerId")]
		public RemoteServer RemoteServer { get; set; }
		public int CalcId { get; set; }
		[ForeignKey("CalcId,ServerId")]
		public Calc Calc { get; set; }

		public bool IsOptional { get; set; }
		public List<string> Values { get; set; }

		public int Index { get; set; }
		public string VariableName { get; set; }
		public string DefaultValue { get; set; }
		public bool? IsFile { get; set; }

		/// <summary>
		/// Treats a null IsFile as not a file.
		/// </summary>
		public bool CheckFile()
		{
			return IsFile ?? false;
		}

		public List<string> FileTypes { get; set; } = new List<string>();


		public Input() { }

		/// <summary>
		/// CalcId comes from remoteCalc rather than remoteInput, which ties the input to the calc
		/// passed in.
		/// </summary>
		public Input(Compute.Models.Calc remoteCalc, Compute.Models.Input remoteInput, RemoteServer remoteServer)
		{
			InputId = remoteInput.InputId;
			Name = remoteInput.Name;
			Type = remoteInput.Type;
			CalcId = remoteCalc.CalcId;
			IsOptional = remoteInput.IsOptional;
			Values = remoteInput.Values;
			Index = remoteInput.Index;
			VariableName = remoteInput.VariableName;
			ServerId = remoteServer.ServerId;
			DefaultValue = remoteInput.DefaultValue;
			RemoteServer = remoteServer;
			IsFile = remoteInput.IsFile;
			FileTypes = remoteInput.FileTypes;
		}
	}
}
