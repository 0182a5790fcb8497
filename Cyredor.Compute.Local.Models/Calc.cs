/*
 * Holds a local copy of a calculation fetched from a remote server. The constructor maps a remote
 * Calc, together with its already-built LibraryVersion, RemoteServer and inputs, into this entity.
 * ComputeLocalContext flattens the list properties into single columns. The change log uses the
 * extension methods below to pack its entries into one string and unpack them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using R = Cyredor.Compute.Models;

namespace Cyredor.Compute.Local.Models
{
	[Table("Calcs")]
	public class Calc
	{
		/// <summary>
		/// CalcId alone is not the key: ComputeLocalContext keys Calc on CalcId plus ServerId, so
		/// the same id from two servers can coexist.
		/// </summary>
		[Required]
		public int CalcId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Fullname { get; set; }
		public string Api { get; set; }
		public string Version { get; set; }
		public bool IsCtor { get; set; }
		public bool IsStatic { get; set; }
		public string AuthorEmail { get; set; }
		public List<string> AdditionalAuthors { get; set; } = new List<string>();
		public List<string> Assumptions { get; set; } = new List<string>();
		public List<string> AdditionalInformationLinks { get; set; } = new List<string>();
		public int LevelOfReviewId { get; set; }
		public string LevelOfReview { get; set; }
		public List<string> Tags { get; set; } = new List<string>();
		public List<ChangeLogEntry> ChangeLog { get; set; } = new List<ChangeLogEntry>();

		public int LibraryVersionId { get; set; }
		/// <summary>
		/// This composite foreign key reuses this row's ServerId and matches LibraryVersion's key
		/// of LibraryVersionId and ServerId.
		/// </summary>
		[ForeignKey("LibraryVersionId,ServerId")]
		public LibraryVersion LibraryVersion { get; set; }
		public string PersistentCalcID { get; set; }

		[Required]
		public int ServerId { get; set; }
		[ForeignKey("ServerId")]
		public RemoteServer RemoteServer { get; set; }

		public List<Input> Inputs { get; set; }
		public List<string> Revisions { get; set; } = new List<string>();

		/// <summary>
		/// Returns true when at least one input reports itself as a file through CheckFile. Inputs
		/// must be loaded and non-null, or Any throws.
		/// </summary>
		public bool CheckForFileInputs()
		{
			// check if there are any fileinputs
			return Inputs.Any(i => i.CheckFile());
		}

		public bool HasFileOutputs { get; set; }

		public Calc() { }

		/// <summary>
		/// Version and PersistentCalcID get fixed values rather than copies, and ChangeLog stays
		/// empty. List properties are assigned by reference from remoteCalc.
		/// </summary>
		public Calc(R.Calc remoteCalc, LibraryVersion libraryVersion, RemoteServer remoteServer, List<Input> inputs)
		{
			CalcId = remoteCalc.CalcId;
			Name = remoteCalc.Name;
			Description = remoteCalc.Description ?? "";
			Fullname = remoteCalc.Fullname;
			Api = remoteCalc.Api;
			Version = "0.0.0";
			IsCtor = remoteCalc.IsCtor;
			IsStatic = remoteCalc.IsStatic;
			AuthorEmail = remoteCalc.AuthorEmail ?? "";
			AdditionalAuthors = remoteCalc.AdditionalAuthors;
			Assumptions = remoteCalc.Assumptions;
			AdditionalInformationLinks = remoteCalc.AdditionalInformationLinks;
			LevelOfReviewId = remoteCalc.LevelOfReviewId;
			LevelOfReview = remoteCalc.LevelOfReview;
			Tags = remoteCalc.Tags;
			LibraryVersionId = remoteCalc.LibraryVersionId;
			LibraryVersion = libraryVersion;
			PersistentCalcID = "0";
			Revisions = remoteCalc.Revisions;
			ServerId = remoteServer.ServerId;
			RemoteServer = remoteServer;
			// Filters the passed list down to inputs with this CalcId. For example, given inputs
			// for calcs 5 and 7 and a CalcId of 5, only the calc-5 inputs remain.
			Inputs = inputs.Where(i => i.CalcId == remoteCalc.CalcId).ToList();
			HasFileOutputs = remoteCalc.CheckForFileOutputs();
		}
	}

	public class ChangeLogEntry
	{
		public string? Revision { get; set; }
		public string? Description { get; set; }
	}

	internal static class ChangeLogEntryExtensions
	{
		/// <summary>
		/// Writes each entry as Revision, FS, Description and separates entries with RS. A null or
		/// empty list gives an empty string.
		/// </summary>
		internal static string ToDelimitedString(this List<ChangeLogEntry>? input)
		{
			if(input == null || input.Count == 0)
			{
				return string.Empty;
			}
			List<string> returnValue = new List<string>();
			foreach (var item in input)
			{
				returnValue.Add($"{item.Revision}{Constants.FS}{item.Description}");
			}

			return string.Join(Constants.RS, returnValue);
		}

		/// <summary>
		/// Reverses ToDelimitedString by splitting on RS, dropping empty records, then splitting
		/// each record on FS and taking the first two parts. Each record must contain FS, and a
		/// round trip holds only when no Revision or Description contains RS or FS.
		/// </summary>
		internal static List<ChangeLogEntry> FromDelimitedString(this string? input)
		{
			List<ChangeLogEntry> returnValue = new List<ChangeLogEntry>();

			if (string.IsNullOrEmpty(input))
			{
				return returnValue;
			}

			foreach (var item in input.Split(Constants.RS.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
			{
				var splits = item.Split(Constants.FS.ToCharArray());
				returnValue.Add(new ChangeLogEntry { Revision = splits[0], Description = splits[1] });
			}

			return returnValue;
		}
	}
}
