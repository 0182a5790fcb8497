/*
 * Configures how the compute entities are stored by Entity Framework Core: OnModelCreating adds
 * indexes and unique constraints, database defaults, value conversions that flatten list
 * properties into single text columns, relationships, and seed rows for the lookup tables. The
 * list conversions rely on the record and field separator characters from Constants, and the
 * changelog conversion reuses the ChangeLogEntry extension methods. Seed rows are given fixed
 * keys, so the default status value set here must match a seeded row. The DbSet properties expose
 * each table for queries.
 */
namespace Cyredor.Compute.Models;

using System;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Compute Database context
/// </summary>
public class ComputeContext : DbContext
{
    /// <summary>
    /// Db Context
    /// </summary>
    /// <param name="options">Entity Framework Context Options</param>
    public ComputeContext(DbContextOptions<ComputeContext> options) : base(options)
    { }

    /// <summary>
    /// Initialize Entities for usage
    /// </summary>
    /// <param name="modelBuilder">Entity Framework Model Builder</param>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Like>().HasIndex(x => x.CalcId);
        modelBuilder.Entity<Like>().HasIndex(x => x.PersistentCalcID);
        modelBuilder.Entity<Calc>().HasIndex(x => x.Api);
        // Composite, non-unique index for lookups by persistent calc together with library
        // version.
        modelBuilder.Entity<Calc>().HasIndex(x => new { x.PersistentCalcID, x.LibraryVersionId });
        // Unique, so the database rejects a second client with the same name.
        modelBuilder.Entity<Client>().HasIndex(x => x.Name).IsUnique();
        modelBuilder.Entity<Library>().HasIndex(x => x.Slug).IsUnique();
        modelBuilder.Entity<LibraryVersion>().HasIndex(x => x.Version);
        modelBuilder.Entity<LibraryVersion>().HasIndex(x => x.LibraryStatusId);
        modelBuilder.Entity<LibraryVersion>().HasIndex(x => x.LibraryVersionPublishingStatusId);
        modelBuilder.Entity<LibraryVersion>().HasIndex(x => x.LibraryVersionStatusId);
        modelBuilder.Entity<User>().HasIndex(x => x.Username).IsUnique();
        modelBuilder.Entity<CalcRecord>().HasIndex(x => x.Date);
        modelBuilder.Entity<CalcSampleInput>().HasIndex(x => x.CalcSampleId);
        modelBuilder.Entity<CalcSample>().HasIndex(x => x.CalcId);
        // Unique pair, so a user can like a given calc at most once; the single CalcId index above
        // remains for lookups by calc alone.
        modelBuilder.Entity<Like>().HasIndex(x => new { x.UserId, x.CalcId }).IsUnique();

        // When a library version is inserted with this value left null, the database fills in 3,
        // which is the "Labs" row seeded below.
        modelBuilder.Entity<LibraryVersion>().Property(x => x.LibraryVersionStatusId).HasDefaultValue(3);
        // The database fills in an empty string when no job number is given.
        modelBuilder.Entity<CalcRecord>().Property(x => x.JobNumber).HasDefaultValue("");

        // Stored as one comma-joined string; reading splits on commas and drops empty pieces, so
        // an empty list round-trips as an empty list and a name holding a comma comes back as two
        // items.
        modelBuilder.Entity<Calc>().Property(e => e.AdditionalAuthors).HasConversion(
            v => string.Join(",", v),
            v => v.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

        // Written as a record separator followed by the items joined by record separators, e.g.
        // ["a","b"] becomes RS+"a"+RS+"b"; reading splits on RS when the text starts with it, and
        // the leading empty piece is dropped. Text without the leading RS is split on commas
        // instead.
        modelBuilder.Entity<Calc>().Property(e => e.Assumptions).HasConversion(
            v => Constants.RS + string.Join(Constants.RS, v),
            v => v.Split((v.StartsWith(Constants.RS) ? Constants.RS : ",").ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

        // Same record-separator format and comma fallback as Assumptions.
        modelBuilder.Entity<Calc>().Property(e => e.AdditionalInformationLinks).HasConversion(
           v => Constants.RS + string.Join(Constants.RS, v),
           v => v.Split((v.StartsWith(Constants.RS) ? Constants.RS : ",").ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

        // Same record-separator format and comma fallback as Assumptions.
        modelBuilder.Entity<Calc>().Property(e => e.Revisions).HasConversion(
          v => Constants.RS + string.Join(Constants.RS, v),
          v => v.Split((v.StartsWith(Constants.RS) ? Constants.RS : ",").ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

        // Comma-joined like AdditionalAuthors, with the same splitting on read.
        modelBuilder.Entity<Calc>().Property(e => e.Tags).HasConversion(
            v => string.Join(",", v),
            v => v.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

        // Each entry is stored as revision, field separator, description, with entries joined by
        // record separators; a null or empty list is stored as an empty string and reads back as
        // an empty list.
        modelBuilder.Entity<Calc>().Property(e => e.ChangeLog).HasConversion(
           v => v.ToDelimitedString(),
           v => v.FromDelimitedString());

        // Allowed values are comma-joined, so a value containing a comma is split apart when read.
        modelBuilder.Entity<Input>().Property(e => e.Values).HasConversion(
            v => string.Join(",", v),
            v => v.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

        // File types are comma-joined and split on commas when read.
        modelBuilder.Entity<Input>().Property(i => i.FileTypes).HasConversion(
           v => string.Join(",", v),
           v => v.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList());

        // Do not delete Library when referenced User is deleted
        modelBuilder.Entity<Library>()
            .HasOne(l => l.User)
            .WithMany(u => u.Libraries)
            .OnDelete(DeleteBehavior.ClientSetNull);

        // Only the navigation to Calc is configured here; no collection on Calc is named as the
        // inverse.
        modelBuilder.Entity<CalcSample>().HasOne(t => t.Calc);

        // Deleting a sample also deletes its sample inputs, through the CalcSampleInputs
        // collection as the inverse.
        modelBuilder.Entity<CalcSampleInput>().HasOne(i => i.CalcSample)
            .WithMany(s => s.CalcSampleInputs)
            .OnDelete(DeleteBehavior.Cascade);

        // Each like points to one user; no inverse collection is configured.
        modelBuilder.Entity<Like>().HasOne(l => l.User);

        // Each like points to one calc; no inverse collection is configured.
        modelBuilder.Entity<Like>().HasOne(l => l.Calc);

        // Cyredor Compute users
        modelBuilder.Entity<User>().HasData(new User
        {
            UserId = 1,
            First = "Jane",
            Last = "Doe",
            Username = "jane.doe@company.example",
            LastAccess = DateTimeOffset.MinValue,
            UserSince = DateTimeOffset.MinValue
        });

        // Seed rows with fixed keys 1 to 5 are written through migrations, so changing a key or
        // status text here alters the migrated data.
        modelBuilder.Entity<LibraryStatus>().HasData(
            new LibraryStatus
            {
                LibraryStatusId = 1,
                Status = "Published"
            },
            new LibraryStatus
            {
                LibraryStatusId = 2,
                Status = "Failed"
            },
            new LibraryStatus
            {
                LibraryStatusId = 3,
                Status = "InProgress"
            },
            new LibraryStatus
            {
                LibraryStatusId = 4,
                Status = "Deleted"
            },
            new LibraryStatus
            {
                LibraryStatusId = 5,
                Status = "Parsing"
            }
        );

        // The publishing status table is seeded with the same five ids and names as LibraryStatus.
        modelBuilder.Entity<LibraryVersionPublishingStatus>().HasData(
            new LibraryVersionPublishingStatus
            {
                LibraryVersionPublishingStatusId = 1,
                Status = "Published"
            },
            new LibraryVersionPublishingStatus
            {
                LibraryVersionPublishingStatusId = 2,
                Status = "Failed"
            },
            new LibraryVersionPublishingStatus
            {
                LibraryVersionPublishingStatusId = 3,
                Status = "InProgress"
            },
            new LibraryVersionPublishingStatus
            {
                LibraryVersionPublishingStatusId = 4,
                Status = "Deleted"
            },
            new LibraryVersionPublishingStatus
            {
                LibraryVersionPublishingStatusId = 5,
                Status = "Parsing"
            }
        );

        // Version statuses 1 to 4; id 3, "Labs", is the database default for
        // LibraryVersionStatusId set above, so it must stay seeded.
        modelBuilder.Entity<LibraryVersionStatus>().HasData(
            new LibraryVersionStatus
            {
                LibraryVersionStatusId = 1,
                Status = "Public"
            },
            new LibraryVersionStatus
            {
                LibraryVersionStatusId = 2,
                Status = "Background"
            },
            new LibraryVersionStatus
            {
                LibraryVersionStatusId = 3,
                Status = "Labs"
            },
            new LibraryVersionStatus
            {
                LibraryVersionStatusId = 4,
                Status = "End of life"
            }
        );
    }

    /// <summary>
    /// Database entry for users of the Compute API
    /// </summary>
    public DbSet<User> Users { get; set; }

    /// <summary>
    /// Database entry for BannedFileTypes
    /// </summary>
    public DbSet<BannedFileType> BannedFileTypes { get; set; }

    /// <summary>
    /// Database entry for CalcVerse clients who are allowed to create outputs for CalcVerse
    /// </summary>
    public DbSet<Client> Clients { get; set; }

    /// <summary>
    /// Database entry for CalcVerse Calcs
    /// </summary>
    public DbSet<Calc> Calcs { get; set; }

    /// <summary>
    /// Database entry for CalcVerse Calc calls
    /// </summary>
    public DbSet<CalcRecord> CalcRecords { get; set; }

    /// <summary>
    /// Database entry for CalcVerse Libraries
    /// </summary>
    public DbSet<Library> Libraries { get; set; }

    /// <summary>
    /// Database entry for CalcVerse LibraryVersions for Libraries
    /// </summary>
    public DbSet<LibraryVersion> LibraryVersions { get; set; }

    /// <summary>
    /// Database entry for Inputs
    /// </summary>
    public DbSet<Input> Inputs { get; set; }

    /// <summary>
    /// Database entry for Outputs
    /// </summary>
    public DbSet<Output> Outputs { get; set; }

    /// <summary>
    /// Database entry for CalcVerse's Library Statuses
    /// </summary>
    public DbSet<LibraryVersionStatus> LibraryVersionStatus { get; set; }

    /// <summary>
    /// Database entry for CalcVerse's PersistentCalcs
    /// </summary>
    public DbSet<PersistentCalc> PersistentCalcs { get; set; }

    /// <summary>
    /// Database entry for CalcVerse's Likes
    /// </summary>
    public DbSet<Like> Likes { get; set; }

    /// <summary>
    /// Database entry for CalcVerse's Samples
    /// </summary>
    public DbSet<CalcSample> CalcSamples { get; set; }

    /// <summary>
    /// Database entry for CalcVerse's SampleInputs
    /// </summary>
    public DbSet<CalcSampleInput> CalcSampleInputs { get; set; }

    /// <summary>
    /// Database entry for CalcVerse's InputGroups
    /// </summary>
    public DbSet<InputGroup> InputGroups { get; set; }
}
