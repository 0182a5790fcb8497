/*
 * Records the full database model that the Entity Framework Core migrations tooling compares
 * against when a new migration is added. It covers each entity's columns, keys, indexes, seeded
 * rows and foreign keys for the catalogue of libraries, versions, calculations and their usage.
 * The first half declares tables entity by entity, and the second half revisits entities to wire
 * relationships onto the foreign-key columns declared above. Cascade deletes run from Library to
 * LibraryVersion to Calc and on to inputs, outputs, samples, records and likes, while the group
 * and status links are optional. Editing this model by hand makes the next migration diff against
 * the wrong baseline.
 */
using System;
using Cyredor.Compute.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace BriteNor.Migrations
{
    [DbContext(typeof(ComputeContext))]
    partial class ComputeContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // Model-wide settings: identifiers up to 128 characters, and SQL Server identity
            // columns as the default way keys get values, which is why each int key below also
            // carries ValueGeneratedOnAdd with the identity annotation.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Banned extensions table; Type is NOT NULL, matching the Required attribute on the
            // class, and holds whatever normalised string the BannedFileType constructor produced.
            modelBuilder.Entity("Cyredor.Compute.Models.BannedFileType", b =>
                {
                    b.Property<int>("BannedFileTypeId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Type")
                        .IsRequired();

                    b.HasKey("BannedFileTypeId");

                    b.ToTable("BannedFileTypes");
                });

            // Calculation table. Its key is an identity int, while PersistentCalcID is a separate
            // length-limited string used together with LibraryVersionId in a composite index.
            modelBuilder.Entity("Cyredor.Compute.Models.Calc", b =>
                {
                    b.Property<int>("CalcId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // AdditionalAuthors, AdditionalInformationLinks, Assumptions, ChangeLog,
                    // Revisions and Tags are each a single string column here, although the Calc
                    // class declares them as lists, so a row stores each list as one text value.
                    b.Property<string>("AdditionalAuthors");

                    b.Property<string>("AdditionalInformationLinks");

                    b.Property<string>("Api");

                    b.Property<string>("Assumptions");

                    b.Property<string>("AuthorEmail");

                    b.Property<string>("ChangeLog");

                    b.Property<string>("Description");

                    b.Property<string>("Fullname");

                    // Nullable bit, so the three states of HasFileOutputs survive a round trip;
                    // IsCtor and IsStatic below are plain NOT NULL bits.
                    b.Property<bool?>("HasFileOutputs");

                    b.Property<bool>("IsCtor");

                    b.Property<bool>("IsStatic");

                    b.Property<string>("LevelOfReview");

                    // LevelOfReviewId is a NOT NULL int with no relationship recorded in this
                    // model, stored beside the free-text LevelOfReview.
                    b.Property<int>("LevelOfReviewId");

                    // Foreign key to LibraryVersion; the relationship itself is configured in the
                    // second half, with cascade delete.
                    b.Property<int>("LibraryVersionId");

                    b.Property<int>("Major");

                    b.Property<int>("Minor");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("Patch");

                    // Max length 64 matches the StringLength attribute on Calc and the key length
                    // of PersistentCalcs, so a value that fits one column fits the other.
                    b.Property<string>("PersistentCalcID")
                        .HasMaxLength(64);

                    b.Property<string>("Revision");

                    b.Property<string>("Revisions");

                    b.Property<string>("Tags");

                    b.Property<string>("Version");

                    b.HasKey("CalcId");

                    // Plain non-unique index, so several calcs may share the same Api value.
                    b.HasIndex("Api");

                    b.HasIndex("LibraryVersionId");

                    // Composite, non-unique index: the same PersistentCalcID may appear in several
                    // library versions and even twice in one version, since nothing here enforces
                    // uniqueness.
                    b.HasIndex("PersistentCalcID", "LibraryVersionId");

                    b.ToTable("Calcs");
                });

            // Usage log rows tied to a calc, a client and a user; Body and Output are strings with
            // no length limit.
            modelBuilder.Entity("Cyredor.Compute.Models.CalcRecord", b =>
                {
                    b.Property<int>("CalcRecordId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Body");

                    b.Property<int>("CalcId");

                    b.Property<int>("ClientId");

                    b.Property<int>("Count");

                    b.Property<DateTimeOffset>("Date");

                    // The database default is an empty string: on insert EF Core leaves the column
                    // out when JobNumber is still null, so the row gets the default instead of
                    // NULL; an explicitly set value is sent as is.
                    b.Property<string>("JobNumber")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue("");

                    b.Property<string>("Output");

                    b.Property<int>("UserId");

                    b.HasKey("CalcRecordId");

                    b.HasIndex("CalcId");

                    b.HasIndex("ClientId");

                    // Date, ClientId, UserId and CalcId each get their own single-column index, so
                    // filtering by any one of them alone can use an index.
                    b.HasIndex("Date");

                    b.HasIndex("UserId");

                    b.ToTable("CalcRecords");
                });

            // Sample scenarios for a calc; Title and Description are NOT NULL, and each sample
            // owns its input rows in CalcSampleInputs.
            modelBuilder.Entity("Cyredor.Compute.Models.CalcSample", b =>
                {
                    b.Property<int>("CalcSampleId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    b.Property<string>("Description")
                        .IsRequired();

                    b.Property<string>("Title")
                        .IsRequired();

                    b.HasKey("CalcSampleId");

                    b.HasIndex("CalcId");

                    b.ToTable("CalcSamples");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.CalcSampleInput", b =>
                {
                    b.Property<int>("CalcSampleInputId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Points at the owning sample; Name and Value are both required, so every
                    // sample input row carries both a name and a value.
                    b.Property<int>("CalcSampleId");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<string>("Value")
                        .IsRequired();

                    b.HasKey("CalcSampleInputId");

                    b.HasIndex("CalcSampleId");

                    b.ToTable("CalcSampleInputs");
                });

            // Client names are required and unique: inserting a second client with an existing
            // Name fails at the database with a unique-index violation.
            modelBuilder.Entity("Cyredor.Compute.Models.Client", b =>
                {
                    b.Property<int>("ClientId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("ClientId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Clients");
                });

            // Input definitions of a calc; each belongs to one calc and may optionally sit in an
            // InputGroup.
            modelBuilder.Entity("Cyredor.Compute.Models.Input", b =>
                {
                    b.Property<int>("InputId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    b.Property<string>("DefaultValue");

                    b.Property<string>("Description");

                    b.Property<string>("FileTypes");

                    // Index is a NOT NULL int stored per input; nothing here makes it unique
                    // within a calc.
                    b.Property<int>("Index");

                    // Nullable, so an input with no group stores NULL here.
                    b.Property<int?>("InputGroupId");

                    // Nullable bit like HasFileOutputs; IsOptional and IsSelf below are NOT NULL.
                    b.Property<bool?>("IsFile");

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

            // Groups of inputs; CalcId is nullable here, so a group row can exist without a calc,
            // and GroupReference is capped at 100 characters.
            modelBuilder.Entity("Cyredor.Compute.Models.InputGroup", b =>
                {
                    b.Property<int>("InputGroupId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int?>("CalcId");

                    b.Property<string>("Description");

                    b.Property<string>("GroupReference")
                        .HasMaxLength(100);

                    b.Property<string>("Title");

                    b.HasKey("InputGroupId");

                    b.HasIndex("CalcId");

                    b.ToTable("InputGroups");
                });

            // Library table; Slug is required and unique, so two libraries can never share a slug,
            // while Name may repeat. Assembly is required too.
            modelBuilder.Entity("Cyredor.Compute.Models.Library", b =>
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

                    // Owner; non-nullable, and the relationship to User below records no delete
                    // behaviour.
                    b.Property<int>("UserId");

                    b.Property<string>("Visibility");

                    b.HasKey("LibraryId");

                    b.HasIndex("Slug")
                        .IsUnique();

                    b.HasIndex("UserId");

                    b.ToTable("Libraries");
                });

            // Lookup table with five seeded rows whose keys are fixed in the model; adding,
            // removing or editing an entry must be done in the model so the next migration emits
            // matching insert, delete or update statements.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryStatus", b =>
                {
                    b.Property<int>("LibraryStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryStatusId");

                    b.ToTable("LibraryStatus");

                    b.HasData(
                        new
                        {
                            LibraryStatusId = 1,
                            Status = "Published"
                        },
                        new
                        {
                            LibraryStatusId = 2,
                            Status = "Failed"
                        },
                        new
                        {
                            LibraryStatusId = 3,
                            Status = "InProgress"
                        },
                        new
                        {
                            LibraryStatusId = 4,
                            Status = "Deleted"
                        },
                        new
                        {
                            LibraryStatusId = 5,
                            Status = "Parsing"
                        });
                });

            // Published versions of a library, each with its own major, minor and patch numbers,
            // the Version string and a required Suffix.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersion", b =>
                {
                    b.Property<int>("LibraryVersionId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("ContainerName");

                    b.Property<DateTimeOffset>("Date");

                    b.Property<string>("Description");

                    // Framework is capped at 150 characters; the other strings here have no length
                    // limit.
                    b.Property<string>("Framework")
                        .HasMaxLength(150);

                    b.Property<string>("InvokeUrl");

                    b.Property<bool>("IsPrerelease");

                    b.Property<int>("LibraryId");

                    // LibraryStatusId is NOT NULL and indexed, but no relationship to the
                    // LibraryStatus table is recorded below, so the database does not check its
                    // values against the seeded rows.
                    b.Property<int>("LibraryStatusId");

                    b.Property<int?>("LibraryVersionPublishingStatusId");

                    // Database default 3: a version inserted with this left null gets status 3,
                    // which the LibraryVersionStatus seed names Labs. Setting it explicitly,
                    // including to another id, bypasses the default.
                    b.Property<int?>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(3);

                    // LocalStatus is a nullable int with no table or relationship behind it.
                    b.Property<int?>("LocalStatus");

                    b.Property<int>("Major");

                    b.Property<int>("Minor");

                    b.Property<string>("OS");

                    b.Property<int>("Patch");

                    b.Property<string>("PublishLocation");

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

                    // The Version index is not unique, so two library versions may share a Version
                    // string.
                    b.HasIndex("Version");

                    b.ToTable("LibraryVersions");
                });

            // Same five seeded statuses and keys as LibraryStatus, kept as a separate table; a
            // version points at it through the optional LibraryVersionPublishingStatusId.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersionPublishingStatus", b =>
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
                            LibraryVersionPublishingStatusId = 1,
                            Status = "Published"
                        },
                        new
                        {
                            LibraryVersionPublishingStatusId = 2,
                            Status = "Failed"
                        },
                        new
                        {
                            LibraryVersionPublishingStatusId = 3,
                            Status = "InProgress"
                        },
                        new
                        {
                            LibraryVersionPublishingStatusId = 4,
                            Status = "Deleted"
                        },
                        new
                        {
                            LibraryVersionPublishingStatusId = 5,
                            Status = "Parsing"
                        });
                });

            // Four seeded statuses; key 3 is the default that
            // LibraryVersions.LibraryVersionStatusId receives on insert.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersionStatus", b =>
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
                            LibraryVersionStatusId = 1,
                            Status = "Public"
                        },
                        new
                        {
                            LibraryVersionStatusId = 2,
                            Status = "Background"
                        },
                        new
                        {
                            LibraryVersionStatusId = 3,
                            Status = "Labs"
                        },
                        new
                        {
                            LibraryVersionStatusId = 4,
                            Status = "End of life"
                        });
                });

            // Likes of a calc by a user, also stamped with the calc's PersistentCalcID and a date.
            modelBuilder.Entity("Cyredor.Compute.Models.Like", b =>
                {
                    b.Property<int>("LikeId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    b.Property<DateTimeOffset>("Date");

                    b.Property<string>("PersistentCalcID");

                    b.Property<int>("UserId");

                    b.HasKey("LikeId");

                    b.HasIndex("CalcId");

                    b.HasIndex("PersistentCalcID");

                    // Unique pair: one user can like a given calc only once, and a second insert
                    // with the same UserId and CalcId fails. The same user may still like another
                    // calc sharing the same PersistentCalcID.
                    b.HasIndex("UserId", "CalcId")
                        .IsUnique();

                    b.ToTable("Likes");
                });

            // Output definitions of a calc, mirroring Input but with a single FileType string and
            // no group, default value or optional flag.
            modelBuilder.Entity("Cyredor.Compute.Models.Output", b =>
                {
                    b.Property<int>("OutputId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    b.Property<string>("Description");

                    b.Property<string>("FileType");

                    b.Property<int>("Index");

                    b.Property<bool?>("IsFile");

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

            // Table keyed by the string PersistentCalcID rather than an identity int, capped at 64
            // characters like the matching Calc column; no foreign key links the two tables in
            // this model.
            modelBuilder.Entity("Cyredor.Compute.Models.PersistentCalc", b =>
                {
                    b.Property<string>("PersistentCalcID")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(64);

                    b.Property<int>("CalcId");

                    // CalcIds is a single string with no length limit beside the single CalcId
                    // int; the three LibraryVersion number columns are plain ints with no
                    // relationship.
                    b.Property<string>("CalcIds");

                    b.Property<int>("LibraryVersionId");

                    b.Property<int>("LibraryVersionMajor");

                    b.Property<int>("LibraryVersionMinor");

                    b.Property<int>("LibraryVersionPatch");

                    b.HasKey("PersistentCalcID");

                    b.ToTable("PersistentCalcs");
                });

            // Users; Username is required and unique, so a second user with the same Username is
            // rejected by the database.
            modelBuilder.Entity("Cyredor.Compute.Models.User", b =>
                {
                    b.Property<int>("UserId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTimeOffset>("DateUsedDesktop");

                    b.Property<string>("First");

                    b.Property<bool>("HasUsedDesktop");

                    b.Property<string>("Last");

                    b.Property<DateTimeOffset>("LastAccess");

                    b.Property<DateTimeOffset>("UserSince");

                    b.Property<string>("Username")
                        .IsRequired();

                    b.HasKey("UserId");

                    b.HasIndex("Username")
                        .IsUnique();

                    b.ToTable("Users");

                    // Seeds one user with key 1; its three date columns hold
                    // default(DateTimeOffset) with zero offset, since all three are NOT NULL and
                    // need some value.
                    b.HasData(
                        new
                        {
                            UserId = 1,
                            DateUsedDesktop = new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            First = "Jane",
                            HasUsedDesktop = false,
                            Last = "Doe",
                            LastAccess = new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            UserSince = new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Username = "jane.doe@company.example"
                        });
                });

            // Relationships start here. Deleting a LibraryVersion cascades to its Calcs, and
            // through the rules below on to their Inputs, Outputs, CalcSamples with their
            // CalcSampleInputs, CalcRecords and Likes; deleting a Library cascades to its versions
            // first.
            modelBuilder.Entity("Cyredor.Compute.Models.Calc", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.LibraryVersion", "LibraryVersion")
                        .WithMany("Calcs")
                        .HasForeignKey("LibraryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // A run record is removed when its calc, its client or its user is deleted, since all
            // three links cascade; only User exposes the records back as a CalcRecords collection.
            modelBuilder.Entity("Cyredor.Compute.Models.CalcRecord", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Cyredor.Compute.Models.Client", "Client")
                        .WithMany()
                        .HasForeignKey("ClientId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany("CalcRecords")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Cyredor.Compute.Models.CalcSample", b =>
                {
                    // WithMany() with no name: Calc has no collection of samples, so samples are
                    // reached only by querying on CalcId.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Cyredor.Compute.Models.CalcSampleInput", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.CalcSample", "CalcSample")
                        .WithMany("CalcSampleInputs")
                        .HasForeignKey("CalcSampleId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Input", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("Inputs")
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Optional link with no cascade, so deleting a group leaves its inputs in
                    // place; for inputs that EF Core is tracking, their InputGroupId is set to
                    // null.
                    b.HasOne("Cyredor.Compute.Models.InputGroup", "InputGroup")
                        .WithMany("Inputs")
                        .HasForeignKey("InputGroupId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.InputGroup", b =>
                {
                    // Optional, non-cascading link from a group to its calc, exposed on Calc as
                    // InputGroups; deleting a calc does not cascade to its groups the way it does
                    // to Inputs.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("InputGroups")
                        .HasForeignKey("CalcId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Library", b =>
                {
                    // Owner link of a library, shown on User as Libraries; no delete behaviour is
                    // recorded for it.
                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany("Libraries")
                        .HasForeignKey("UserId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersion", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Library", "Library")
                        .WithMany("LibraryVersions")
                        .HasForeignKey("LibraryId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Both status links are optional and non-cascading; deleting a status row does
                    // not delete the versions that use it.
                    b.HasOne("Cyredor.Compute.Models.LibraryVersionPublishingStatus", "LibraryVersionPublishingStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionPublishingStatusId");

                    b.HasOne("Cyredor.Compute.Models.LibraryVersionStatus", "LibraryVersionStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionStatusId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Like", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Likes cascade from both sides: deleting either the calc or the user removes
                    // the like.
                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Output", b =>
                {
                    // Outputs belong to exactly one calc and go with it when it is deleted,
                    // exposed on Calc as Outputs.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("Outputs")
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
