/*
 * Configures the EF Core model for the local store. It adds value converters that squeeze list
 * properties into single text columns, composite keys that pair each remote id with its ServerId,
 * a unique server URL index, and seed rows for two servers. Converters run on every save and load,
 * so changing a format affects rows already stored.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Cyredor.Compute.Local.Models
{
	public class ComputeLocalContext : DbContext
    {
        public ComputeLocalContext(DbContextOptions<ComputeLocalContext> options)
            : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {

			// Joined with commas on save and split on read with empty entries removed, so an
			// author containing a comma comes back as two entries.
			modelBuilder.Entity<Calc>().Property(e => e.AdditionalAuthors)
			.HasConversion(
				v => string.Join(",", v),
				v => v.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

			// Each item is stored with a leading RS, so [a, b] becomes RS a RS b. On read, a
			// leading RS selects RS as the separator; otherwise commas are used, so comma-joined
			// values still load. An empty list is stored as a lone RS and reads back empty.
			modelBuilder.Entity<Calc>().Property(e => e.Assumptions)
			.HasConversion(
				v => $"{Constants.RS}" + string.Join($"{Constants.RS}", v),
				v => v.Split((v.StartsWith(Constants.RS) ? Constants.RS : ",").ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

			modelBuilder.Entity<Calc>().Property(e => e.AdditionalInformationLinks)
			.HasConversion(
				v => $"{Constants.RS}" + string.Join($"{Constants.RS}", v),
				v => v.Split((v.StartsWith(Constants.RS) ? Constants.RS : ",").ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

			modelBuilder.Entity<Calc>().Property(e => e.Revisions)
			.HasConversion(
				v => $"{Constants.RS}" + string.Join($"{Constants.RS}", v),
				v => v.Split((v.StartsWith(Constants.RS) ? Constants.RS : ",").ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

			modelBuilder.Entity<Calc>().Property(e => e.Tags)
			.HasConversion(
				v => string.Join(",", v),
				v => v.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

			// Uses the RS/FS packing from ChangeLogEntryExtensions.
			modelBuilder.Entity<Calc>().Property(e => e.ChangeLog)
			.HasConversion(
				v => v.ToDelimitedString(),
				v => v.FromDelimitedString());

			modelBuilder.Entity<Input>().Property(e => e.Values)
				.HasConversion(
					v => string.Join(",", v),
					v => v.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

			modelBuilder.Entity<Input>().Property(i => i.FileTypes)
				.HasConversion(
					v => string.Join(",", v),
					v => v.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

			// These composite keys override the single-column [Key] attributes on Input and
			// Library.
			modelBuilder.Entity<Calc>().HasKey(c => new { c.CalcId, c.ServerId });
			modelBuilder.Entity<Input>().HasKey(i => new { i.InputId, i.ServerId });
			modelBuilder.Entity<Library>().HasKey(l => new { l.LibraryId, l.ServerId });
			modelBuilder.Entity<LibraryVersion>().HasKey(lv => new { lv.LibraryVersionId, lv.ServerId });
			modelBuilder.Entity<DownloadQueue>().HasKey(dq => new { dq.CalcId, dq.ServerUrl });

			// ServerUrl is unique, so each server address maps to one ServerId.
			modelBuilder.Entity<RemoteServer>().HasIndex(rs => rs.ServerUrl).IsUnique();
			// Seeds rows with fixed ids 1 and 2. Seed data needs explicit key values even though
			// ServerId is identity-generated.
			modelBuilder.Entity<RemoteServer>().HasData(new RemoteServer
			{
				ServerId = 1,
				ServerUrl = "https://dev-compute.example/"
			});
			modelBuilder.Entity<RemoteServer>().HasData(new RemoteServer
			{
				ServerId = 2,
				ServerUrl = "https://compute.example/"
			});

		}

		public DbSet<Calc> Calcs { get; set; }
		public DbSet<Input> Inputs { get; set; }
		public DbSet<Library> Libraries { get; set; }
		public DbSet<LibraryVersion> LibraryVersions { get; set; }
		public DbSet<LocalConfig> LocalConfig { get; set; }
		public DbSet<LocalLibraryUsage> LocalLibraryUsage { get; set; }
		public DbSet<LocalLibraryVersion> LocalLibraryVersions { get; set; }
		public DbSet<RemoteServer> RemoteServers { get; set; }
		public DbSet<DownloadQueue> DownloadQueue { get; set; }
    }
}
