/*
 * Adds a nullable PublishLocation text column to the LibraryVersions table and describes the full
 * entity model as it stands once that column exists. Up and Down are exact inverses: Up adds the
 * column, and Down drops it along with any values stored in it. BuildTargetModel creates nothing
 * in the database. It hands EF Core the post-migration model: every entity's columns, keys,
 * indexes and seed rows first, then a second pass that wires the foreign keys. The relationships
 * come last so that each one names entities already declared above it.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace BriteNor.Migrations
{
    /// <summary>
    /// Binds the migration to ComputeContext, so the EF tooling applies it only for that context.
    /// The migration id sets its place in the ordering, and once applied it is recorded in the
    /// migrations history table, so renaming it would make EF treat it as unapplied.
    /// </summary>
    [DbContext(typeof(Cyredor.Compute.Models.ComputeContext))]
    [Migration("20250306103328_add-publish-location-to-library-versions")]
    public class addpublishlocationtolibraryversions : Migration
    {
        /// <summary>
        /// Runs when the database is moved forward past this migration; the only schema change it
        /// makes is this single column.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Arguments are positional, with the column name first and the table second. Because
            // the column is nullable, existing LibraryVersions rows simply get NULL and no default
            // value is needed. With no max length, a string column maps to an unbounded nvarchar
            // on SQL Server.
            migrationBuilder.AddColumn<string>(
            "PublishLocation",
            "LibraryVersions",
            nullable: true);
        }

        /// <summary>
        /// Rolls the schema back to the state before this migration by undoing exactly what Up
        /// added.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored publish location. Rolling back and then
            // forward again leaves the column NULL on all rows.
            migrationBuilder.DropColumn(
            "PublishLocation",
            "LibraryVersions");
        }

        /// <summary>
        /// Only describes the model after Up has run, covering every entity and not just
        /// LibraryVersion; it executes no SQL of its own.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The 128 limit matches SQL Server's identifier length, so EF shortens generated key
            // and index names to fit. IdentityColumn makes integer keys use IDENTITY unless an
            // entity overrides it.
            modelBuilder
            .HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
            .HasAnnotation("Relational:MaxIdentifierLength", 128)
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Calc rows belong to a library version through LibraryVersionId; the foreign key
            // itself is configured in the relationship pass further down.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.Calc",
            b =>
                {
                    // ValueGeneratedOnAdd plus the identity annotation means the database assigns
                    // CalcId on insert, and EF reads it back into the entity.
                    b.Property<int>("CalcId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("AdditionalAuthors");

                    b.Property<string>("AdditionalInformationLinks");

                    b.Property<string>("Api");

                    b.Property<string>("Assumptions");

                    b.Property<string>("AuthorEmail");

                    b.Property<string>("ChangeLog");

                    b.Property<string>("Description");

                    b.Property<string>("Fullname");

                    b.Property<bool>("IsCtor");

                    b.Property<bool>("IsStatic");

                    b.Property<string>("LevelOfReview");

                    b.Property<int>("LevelOfReviewId");

                    b.Property<int>("LibraryVersionId");

                    b.Property<int>("Major");

                    b.Property<int>("Minor");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("Patch");

                    // The 64-character limit matches the PersistentCalcID key of PersistentCalcs
                    // declared below.
                    b.Property<string>("PersistentCalcID")
                        .HasMaxLength(64);

                    b.Property<string>("Revision");

                    b.Property<string>("Revisions");

                    b.Property<string>("Tags");

                    b.Property<string>("Version");

                    b.HasKey("CalcId");

                    b.HasIndex("Api");

                    b.HasIndex("LibraryVersionId");

                    // This composite index is not unique, so the same PersistentCalcID may appear
                    // more than once for one library version. Because PersistentCalcID is the
                    // leading column, lookups by PersistentCalcID alone can also use it.
                    b.HasIndex("PersistentCalcID", "LibraryVersionId");

                    // Without ToTable the table name would come from the context's property names.
                    // Here it is fixed to Calcs, which is the name the relationship pass and other
                    // migrations rely on.
                    b.ToTable("Calcs");
                });

            // Each CalcRecord references a Calc, a Client and a User, and each of those foreign
            // key columns has its own index below.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.CalcRecord",
            b =>
                {
                    b.Property<int>("CalcRecordId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Body");

                    b.Property<int>("CalcId");

                    b.Property<int>("ClientId");

                    b.Property<int>("Count");

                    b.Property<
                        DateTimeOffset
                    >("Date");

                    // With HasDefaultValue, an insert that leaves JobNumber at its CLR default
                    // omits the column, so the database default applies; ValueGeneratedOnAdd tells
                    // EF that the store may supply the value.
                    b.Property<string>("JobNumber")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue("");

                    b.Property<string>("Output");

                    b.Property<int>("UserId");

                    b.HasKey("CalcRecordId");

                    b.HasIndex("CalcId");

                    b.HasIndex("ClientId");

                    // An index on Date lets queries filter or sort records by time without
                    // scanning the whole table.
                    b.HasIndex("Date");

                    b.HasIndex("UserId");

                    b.ToTable("CalcRecords");
                });

            // A CalcSample has no collection navigation on Calc (see WithMany() in the
            // relationship pass), so samples are reached by querying on CalcId.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.CalcSample",
            b =>
                {
                    b.Property<int>("CalcSampleId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    // IsRequired makes Description and Title NOT NULL, so an insert with either
                    // one null fails in the database.
                    b.Property<string>("Description")
                        .IsRequired();

                    b.Property<string>("Title")
                        .IsRequired();

                    b.HasKey("CalcSampleId");

                    b.HasIndex("CalcId");

                    b.ToTable("CalcSamples");
                });

            // A CalcSampleInput stores one named value for a sample; both Name and Value are NOT
            // NULL.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.CalcSampleInput",
            b =>
                {
                    b.Property<int>("CalcSampleInputId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcSampleId");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<string>("Value")
                        .IsRequired();

                    b.HasKey("CalcSampleInputId");

                    b.HasIndex("CalcSampleId");

                    b.ToTable("CalcSampleInputs");
                });

            // Clients are referenced by CalcRecords through ClientId.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.Client",
            b =>
                {
                    b.Property<int>("ClientId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("ClientId");

                    // A unique index on Name means inserting a second client with an existing name
                    // fails with a constraint violation rather than creating a duplicate.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Clients");
                });

            // Inputs always belong to a Calc and can optionally belong to an InputGroup.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.Input",
            b =>
                {
                    b.Property<int>("InputId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    b.Property<string>("DefaultValue");

                    b.Property<string>("Description");

                    // Index is an ordinary integer column stored on the row, not a database index.
                    b.Property<int>("Index");

                    // InputGroupId is int?, so an input without a group stores NULL here and the
                    // InputGroup relationship is optional.
                    b.Property<int?>("InputGroupId");

                    b.Property<bool>("IsOptional");

                    b.Property<bool>("IsSelf");

                    b.Property<string>("Latex");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<string>("Type");

                    b.Property<string>("Units");

                    b.Property<string>("Values");

                    b.Property<string>("VariableName");

                    b.HasKey("InputId");

                    b.HasIndex("CalcId");

                    b.HasIndex("InputGroupId");

                    b.ToTable("Inputs");
                });

            // InputGroup.CalcId is nullable as well, so a group can exist without a Calc.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.InputGroup",
            b =>
                {
                    b.Property<int>("InputGroupId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int?>("CalcId");

                    b.Property<string>("Description");

                    // The 100-character cap produces a bounded nvarchar(100), unlike the unbounded
                    // text columns around it.
                    b.Property<string>("GroupReference")
                        .HasMaxLength(100);

                    b.Property<string>("Title");

                    b.HasKey("InputGroupId");

                    b.HasIndex("CalcId");

                    b.ToTable("InputGroups");
                });

            // A Library is owned by a User through UserId and parents its LibraryVersions.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.Library",
            b =>
                {
                    b.Property<int>("LibraryId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Assembly")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<string>("Provider");

                    b.Property<string>("Repository");

                    b.Property<string>("Slug")
                        .IsRequired();

                    b.Property<int>("UserId");

                    b.Property<string>("Visibility");

                    b.HasKey("LibraryId");

                    // A unique index on Slug makes the slug a second identifier for a library; a
                    // duplicate slug is rejected on insert or update.
                    b.HasIndex("Slug")
                        .IsUnique();

                    b.HasIndex("UserId");

                    b.ToTable("Libraries");
                });

            // LibraryStatus is a lookup table whose rows are defined by the seed data below rather
            // than by application inserts.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.LibraryStatus",
            b =>
                {
                    b.Property<int>("LibraryStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryStatusId");

                    b.ToTable("LibraryStatus");

                    // Seed rows carry explicit keys so EF can match them across migrations.
                    // Editing a key or a Status here makes the next migration emit updates,
                    // inserts or deletes for these rows.
                    b.HasData(
                        new
                        {
                            LibraryStatusId = 1, Status = "Published"
                        },
                        new
                        {
                            LibraryStatusId = 2, Status = "Failed"
                        },
                        new
                        {
                            LibraryStatusId = 3, Status = "InProgress"
                        },
                        new
                        {
                            LibraryStatusId = 4, Status = "Deleted"
                        },
                        new
                        {
                            LibraryStatusId = 5, Status = "Parsing"
                        });
                });

            // LibraryVersion carries the version numbers and three status references, plus the
            // PublishLocation column that Up adds.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.LibraryVersion",
            b =>
                {
                    b.Property<int>("LibraryVersionId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // DateTimeOffset keeps the UTC offset together with the time, so values with
                    // different offsets still compare by the actual instant.
                    b.Property<
                        DateTimeOffset
                    >("Date");

                    b.Property<string>("Description");

                    b.Property<string>("Framework")
                        .HasMaxLength(150);

                    b.Property<string>("InvokeUrl");

                    b.Property<bool>("IsPrerelease");

                    b.Property<int>("LibraryId");

                    // LibraryStatusId is a non-nullable int with an index but no relationship
                    // declared in this model, so it behaves as a plain column here.
                    b.Property<int>("LibraryStatusId");

                    b.Property<int?>("LibraryVersionPublishingStatusId");

                    // When LibraryVersionStatusId is null on insert, EF omits it and the database
                    // fills in 3, which the LibraryVersionStatus seed below maps to "Labs". A
                    // version created without a status therefore starts as Labs.
                    b.Property<int?>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(
                            3
                        );

                    b.Property<int?>("LocalStatus");

                    b.Property<int>("Major");

                    b.Property<int>("Minor");

                    b.Property<int>("Patch");

                    // This is the column Up creates; it is nullable with no length cap, matching
                    // the AddColumn call.
                    b.Property<string>("PublishLocation");

                    // Suffix and Version are NOT NULL, so every version row must supply both
                    // strings even when Major, Minor and Patch already identify it.
                    b.Property<string>("Suffix")
                        .IsRequired();

                    b.Property<int>("UserId");

                    b.Property<string>("Version")
                        .IsRequired();

                    b.HasKey("LibraryVersionId");

                    b.HasIndex("LibraryId");

                    b.HasIndex("LibraryStatusId");

                    b.HasIndex("LibraryVersionPublishingStatusId");

                    b.HasIndex("LibraryVersionStatusId");

                    // The index on Version lets lookups by the version string avoid a scan; it is
                    // not unique, so two libraries can share a version string.
                    b.HasIndex("Version");

                    b.ToTable("LibraryVersions");
                });

            // The seed rows repeat the same five status names and keys as LibraryStatus, so ids
            // 1–5 mean the same thing in both tables.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.LibraryVersionPublishingStatus",
            b =>
                {
                    b.Property<int>("LibraryVersionPublishingStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryVersionPublishingStatusId");

                    b.ToTable("LibraryVersionPublishingStatus");

                    b.HasData(
                        new
                        {
                            LibraryVersionPublishingStatusId = 1, Status = "Published"
                        },
                        new
                        {
                            LibraryVersionPublishingStatusId = 2, Status = "Failed"
                        },
                        new
                        {
                            LibraryVersionPublishingStatusId = 3, Status = "InProgress"
                        },
                        new
                        {
                            LibraryVersionPublishingStatusId = 4, Status = "Deleted"
                        },
                        new
                        {
                            LibraryVersionPublishingStatusId = 5, Status = "Parsing"
                        });
                });

            // This table seeds four visibility-like statuses, ids 1–4. Id 3 is the database
            // default used by LibraryVersion.LibraryVersionStatusId above.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.LibraryVersionStatus",
            b =>
                {
                    b.Property<int>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryVersionStatusId");

                    b.ToTable("LibraryVersionStatus");

                    b.HasData(
                        new
                        {
                            LibraryVersionStatusId = 1, Status = "Public"
                        },
                        new
                        {
                            LibraryVersionStatusId = 2, Status = "Background"
                        },
                        new
                        {
                            LibraryVersionStatusId = 3, Status = "Labs"
                        },
                        new
                        {
                            LibraryVersionStatusId = 4, Status = "End of life"
                        });
                });

            // A Like links a User to a Calc and also stores the PersistentCalcID as a separate
            // indexed column.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.Like",
            b =>
                {
                    b.Property<int>("LikeId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    b.Property<
                        DateTimeOffset
                    >("Date");

                    b.Property<string>("PersistentCalcID");

                    b.Property<int>("UserId");

                    b.HasKey("LikeId");

                    b.HasIndex("CalcId");

                    b.HasIndex("PersistentCalcID");

                    // This unique index on (UserId, CalcId) allows one like per user per calc, so
                    // a second like for the same pair fails. With UserId leading, it also serves
                    // lookups by user, while the separate CalcId index serves lookups by calc.
                    b.HasIndex("UserId", "CalcId")
                        .IsUnique();

                    b.ToTable("Likes");
                });

            // Outputs mirror Inputs without the group, default-value and optional fields, and
            // always belong to a Calc.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.Output",
            b =>
                {
                    b.Property<int>("OutputId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    b.Property<string>("Description");

                    b.Property<int>("Index");

                    b.Property<string>("Latex");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<string>("Type");

                    b.Property<string>("Units");

                    b.Property<string>("VariableName");

                    b.HasKey("OutputId");

                    b.HasIndex("CalcId");

                    b.ToTable("Outputs");
                });

            // PersistentCalcs is keyed by a string of up to 64 characters instead of an identity
            // integer, so no IDENTITY annotation appears here.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.PersistentCalc",
            b =>
                {
                    // ValueGeneratedOnAdd on a string key tells EF that a value may be produced on
                    // insert; no database default is configured for it here.
                    b.Property<string>("PersistentCalcID")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(64);

                    b.Property<int>("CalcId");

                    b.Property<string>("CalcIds");

                    b.Property<int>("LibraryVersionId");

                    b.Property<int>("LibraryVersionMajor");

                    b.Property<int>("LibraryVersionMinor");

                    b.Property<int>("LibraryVersionPatch");

                    // The key PersistentCalcID is the same length as Calc.PersistentCalcID and
                    // Like.PersistentCalcID, though no foreign key links them in this model.
                    b.HasKey("PersistentCalcID");

                    b.ToTable("PersistentCalcs");
                });

            // Users own Libraries and CalcRecords through the collections named in the
            // relationship pass.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.User",
            b =>
                {
                    b.Property<int>("UserId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // DateUsedDesktop, LastAccess and UserSince are non-nullable DateTimeOffset
                    // columns, so every row, including seeded ones, needs a concrete value.
                    b.Property<
                        DateTimeOffset
                    >("DateUsedDesktop");

                    b.Property<string>("First");

                    b.Property<bool>("HasUsedDesktop");

                    b.Property<string>("Last");

                    b.Property<
                        DateTimeOffset
                    >("LastAccess");

                    b.Property<
                        DateTimeOffset
                    >("UserSince");

                    b.Property<string>("Username")
                        .IsRequired();

                    b.HasKey("UserId");

                    // A unique index on Username rejects a second account with the same username.
                    b.HasIndex("Username")
                        .IsUnique();

                    b.ToTable("Users");

                    // One user is seeded with the fixed key 1. Its three timestamps are the
                    // smallest value DateTimeOffset can hold, with a zero offset, which fills the
                    // non-nullable date columns without a real time. Changing any of these fields
                    // produces a data update in the next migration.
                    b.HasData(
                        new
                        {
                            UserId = 1,
                            DateUsedDesktop = new DateTimeOffset(
                                new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                                new TimeSpan(
                                    0,
                                    0,
                                    0,
                                    0,
                                    0)),
                            First = "Alex",
                            HasUsedDesktop = false,
                            Last = "Sample",
                            LastAccess = new DateTimeOffset(
                                new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                                new TimeSpan(
                                    0,
                                    0,
                                    0,
                                    0,
                                    0)),
                            UserSince = new DateTimeOffset(
                                new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                                new TimeSpan(
                                    0,
                                    0,
                                    0,
                                    0,
                                    0)),
                            Username = "alex.sample@company.example"
                        });
                });

            // The relationship pass starts here, so that every entity referenced by a foreign key
            // has already been declared above.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.Calc",
            b =>
                {
                    // Deleting a LibraryVersion cascades to its Calcs. The "Calcs" argument names
                    // the collection navigation on LibraryVersion.
                    b.HasOne("Cyredor.Compute.Models.LibraryVersion", "LibraryVersion")
                        .WithMany("Calcs")
                        .HasForeignKey("LibraryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity(
            "Cyredor.Compute.Models.CalcRecord",
            b =>
                {
                    // WithMany() with no argument means Calc has no collection of records; the
                    // relationship is navigable only from CalcRecord.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Deleting a Client removes every CalcRecord that references it.
                    b.HasOne("Cyredor.Compute.Models.Client", "Client")
                        .WithMany()
                        .HasForeignKey("ClientId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Deleting a User cascades to its CalcRecords, reachable from User through the
                    // CalcRecords collection.
                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany("CalcRecords")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity(
            "Cyredor.Compute.Models.CalcSample",
            b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Removing a CalcSample cascades to its inputs, so a sample's inputs never outlive the
            // sample.
            modelBuilder.Entity(
            "Cyredor.Compute.Models.CalcSampleInput",
            b =>
                {
                    b.HasOne("Cyredor.Compute.Models.CalcSample", "CalcSample")
                        .WithMany("CalcSampleInputs")
                        .HasForeignKey("CalcSampleId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity(
            "Cyredor.Compute.Models.Input",
            b =>
                {
                    // Deleting a Calc removes its Inputs.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("Inputs")
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // No OnDelete is set and InputGroupId is nullable, so this relationship is
                    // optional and is not marked for cascade in the model.
                    b.HasOne("Cyredor.Compute.Models.InputGroup", "InputGroup")
                        .WithMany("Inputs")
                        .HasForeignKey("InputGroupId");
                });

            modelBuilder.Entity(
            "Cyredor.Compute.Models.InputGroup",
            b =>
                {
                    // Calc exposes its groups as the InputGroups collection; the nullable CalcId
                    // lets a group stand alone.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("InputGroups")
                        .HasForeignKey("CalcId");
                });

            modelBuilder.Entity(
            "Cyredor.Compute.Models.Library",
            b =>
                {
                    // The Libraries collection on User is the inverse navigation; no delete
                    // behaviour is specified for it here.
                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany("Libraries")
                        .HasForeignKey("UserId");
                });

            modelBuilder.Entity(
            "Cyredor.Compute.Models.LibraryVersion",
            b =>
                {
                    // Cascades chain from here. Deleting one Library deletes its LibraryVersions;
                    // each of those deletes its Calcs, and each Calc deletes its Inputs, Outputs,
                    // CalcSamples (with their CalcSampleInputs), CalcRecords and Likes, because
                    // every one of those links is configured with Cascade.
                    b.HasOne("Cyredor.Compute.Models.Library", "Library")
                        .WithMany("LibraryVersions")
                        .HasForeignKey("LibraryId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Both status links are optional foreign keys with no collection on the status
                    // side; a null id means the version references no status row.
                    b.HasOne("Cyredor.Compute.Models.LibraryVersionPublishingStatus", "LibraryVersionPublishingStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionPublishingStatusId");

                    b.HasOne("Cyredor.Compute.Models.LibraryVersionStatus", "LibraryVersionStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionStatusId");
                });

            modelBuilder.Entity(
            "Cyredor.Compute.Models.Like",
            b =>
                {
                    // Likes are removed when either the liked Calc or the liking User is deleted,
                    // through the two cascades configured here.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity(
            "Cyredor.Compute.Models.Output",
            b =>
                {
                    // Deleting a Calc removes its Outputs. This is the last relationship
                    // configured for the target model.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("Outputs")
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
