/*
 * Adds two non-nullable columns to the Users table, a desktop-use date and a desktop-use flag, and
 * removes them again on rollback. Up and Down are the only methods that change the database, and
 * they mirror each other: applying Up and then Down returns Users to its earlier shape, but any
 * values stored in the two columns are lost. BuildTargetModel describes the whole entity model as
 * it stands once Up has run. That model covers calcs with their inputs, outputs and run records,
 * clients, libraries and library versions, three seeded status lookup tables, users, and the
 * foreign keys that join them.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Cyredor.Compute.Models;

namespace BriteNor.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to ComputeContext. The Migration attribute
    /// gives the id that the migrations history table records, and pending migrations are applied
    /// in id order.
    /// </summary>
    [DbContext(typeof(ComputeContext))]
    [Migration("20210921063026_HasUsedDesktop")]
    public class HasUsedDesktop : Migration
    {
        /// <summary>
        /// Both columns are declared nullable: false, so each needs a defaultValue. Without one,
        /// existing Users rows would have no value to fill the new NOT NULL columns.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get year 1, midnight, zero offset. That is the smallest DateTimeOffset
            // value, and it marks a user with no recorded desktop date. The seeded user in
            // BuildTargetModel carries the same value.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "DateUsedDesktop",
                table: "Users",
                nullable: false,
                defaultValue: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));

            // Every existing user starts with the flag false, which matches the default bool value
            // on the entity side.
            migrationBuilder.AddColumn<bool>(
                name: "HasUsedDesktop",
                table: "Users",
                nullable: false,
                defaultValue: false);
        }

        /// <summary>
        /// Reverses Up by dropping the same two columns from Users. The stored dates and flags are
        /// discarded, and running Up again only restores the defaults.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The columns are independent, so the two drops could run in either order. Neither one
            // is part of an index or a key.
            migrationBuilder.DropColumn(
                name: "DateUsedDesktop",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "HasUsedDesktop",
                table: "Users");
        }

        /// <summary>
        /// This method builds the model EF Core compares against when it works out what the
        /// migration means. It does not touch the database; only the operations in Up and Down do.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // These model-wide annotations apply to every entity below. Identifiers are capped at
            // 128 characters, and integer keys marked with the identity strategy become SQL Server
            // IDENTITY columns, so the database assigns them on insert.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

            // A calc row belongs to one library version through LibraryVersionId; the relationship
            // is configured further down. LevelOfReviewId is a plain int here and has no
            // relationship declared in this model.
            modelBuilder.Entity("Cyredor.Compute.Models.Calc", b =>
                {
                    // ValueGeneratedOnAdd together with the identity annotation means the key is
                    // left to the database. An insert that sets CalcId explicitly would conflict
                    // with the IDENTITY column.
                    b.Property<int>("CalcId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("AdditionalAuthors");

                    b.Property<string>("AdditionalInformationLinks");

                    b.Property<string>("Api");

                    b.Property<string>("Assumptions");

                    b.Property<string>("AuthorEmail");

                    b.Property<string>("Description");

                    b.Property<string>("Fullname");

                    b.Property<bool>("IsCtor");

                    b.Property<bool>("IsStatic");

                    b.Property<string>("LevelOfReview");

                    b.Property<int>("LevelOfReviewId");

                    b.Property<int>("LibraryVersionId");

                    // IsRequired makes Name NOT NULL. Every other string property on this entity
                    // may be null.
                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<string>("PersistentCalcID");

                    b.Property<string>("Revisions");

                    b.Property<string>("Tags");

                    b.Property<string>("Version");

                    b.HasKey("CalcId");

                    // Both indexes are non-unique. Several calcs may share an Api value, and many
                    // calcs point at the same library version.
                    b.HasIndex("Api");

                    b.HasIndex("LibraryVersionId");

                    b.ToTable("Calcs");
                });

            // Each calc record ties one calc to one client and one user, with a count, a date and
            // free-text body and output columns.
            modelBuilder.Entity("Cyredor.Compute.Models.CalcRecord", b =>
                {
                    b.Property<int>("CalcRecordId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Body");

                    b.Property<int>("CalcId");

                    b.Property<int>("ClientId");

                    b.Property<int>("Count");

                    b.Property<DateTimeOffset>("Date");

                    // ValueGeneratedOnAdd with HasDefaultValue lets the database fill JobNumber
                    // when an insert leaves it out, so older insert paths that know nothing of the
                    // column keep working.
                    b.Property<string>("JobNumber")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue("");

                    b.Property<string>("Output");

                    b.Property<int>("UserId");

                    b.HasKey("CalcRecordId");

                    b.HasIndex("CalcId");

                    b.HasIndex("ClientId");

                    // Date is indexed alongside the three foreign keys, which supports lookups of
                    // records by time range as well as by calc, client or user.
                    b.HasIndex("Date");

                    b.HasIndex("UserId");

                    b.ToTable("CalcRecords");
                });

            // Name is both required and unique, so two clients cannot share a name. Inserting a
            // duplicate fails at the database with a unique index violation.
            modelBuilder.Entity("Cyredor.Compute.Models.Client", b =>
                {
                    b.Property<int>("ClientId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("ClientId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Clients");
                });

            // Inputs hang off a calc through CalcId. Index is an ordinary int column and carries
            // no uniqueness rule, so nothing here stops two inputs of one calc from sharing a
            // position.
            modelBuilder.Entity("Cyredor.Compute.Models.Input", b =>
                {
                    b.Property<int>("InputId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    b.Property<string>("Description");

                    b.Property<int>("Index");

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

                    b.ToTable("Inputs");
                });

            // Assembly, Name and Slug are required, and Slug alone is unique across all libraries.
            modelBuilder.Entity("Cyredor.Compute.Models.Library", b =>
                {
                    b.Property<int>("LibraryId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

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

                    // The unique index on Slug is what enforces that rule. Two libraries may share
                    // a Name, but a second library with an existing Slug is rejected.
                    b.HasIndex("Slug")
                        .IsUnique();

                    b.HasIndex("UserId");

                    b.ToTable("Libraries");
                });

            // This is a small lookup table whose rows come only from HasData, so its ids are fixed
            // values rather than IDENTITY-assigned ones.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryStatus", b =>
                {
                    b.Property<int>("LibraryStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryStatusId");

                    b.ToTable("LibraryStatus");

                    // Seed rows with ids 1 to 4 are part of the model. Changing or removing one in
                    // a later model yields update or delete operations in the next migration.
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
                        });
                });

            // A library version records its semantic parts (Major, Minor, Patch and a required
            // Suffix) beside a required Version string and links to three status tables.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersion", b =>
                {
                    b.Property<int>("LibraryVersionId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTimeOffset>("Date");

                    b.Property<string>("Description");

                    b.Property<string>("InvokeUrl");

                    b.Property<bool>("IsPrerelease");

                    b.Property<int>("LibraryId");

                    // LibraryStatusId is a required int with an index, but no relationship to
                    // LibraryStatus is declared in this model, so no foreign key constraint backs
                    // it.
                    b.Property<int>("LibraryStatusId");

                    // This column is a nullable int, so a version may have no publishing status.
                    // Its relationship is optional and sets no delete behavior.
                    b.Property<int?>("LibraryVersionPublishingStatusId");

                    // The database supplies 3 when an insert omits the column. Traced through the
                    // LibraryVersionStatus seed data below, id 3 is the "Labs" row, so a version
                    // created without a status lands in Labs.
                    b.Property<int?>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(3);

                    b.Property<int>("Major");

                    b.Property<int>("Minor");

                    b.Property<int>("Patch");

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

                    // Version is indexed but not unique, because different libraries can publish
                    // the same version string.
                    b.HasIndex("Version");

                    b.ToTable("LibraryVersions");
                });

            // This table is seeded with the same four status names and ids as LibraryStatus, but
            // it is a separate table with its own key.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersionPublishingStatus", b =>
                {
                    b.Property<int>("LibraryVersionPublishingStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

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
                        });
                });

            // This lookup table gives each library version its visibility tier. Its seeded ids
            // include 3, the default for LibraryVersions.LibraryVersionStatusId.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersionStatus", b =>
                {
                    b.Property<int>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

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

            // Outputs mirror Inputs: they hang off a calc through CalcId with an Index ordering
            // field, but they have no IsOptional, IsSelf or Values columns.
            modelBuilder.Entity("Cyredor.Compute.Models.Output", b =>
                {
                    b.Property<int>("OutputId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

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

            modelBuilder.Entity("Cyredor.Compute.Models.User", b =>
                {
                    b.Property<int>("UserId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    // Both desktop properties appear here because this is the model after Up has
                    // run. They match the columns added there in type and nullability.
                    b.Property<DateTimeOffset>("DateUsedDesktop");

                    b.Property<string>("First");

                    b.Property<bool>("HasUsedDesktop");

                    b.Property<string>("Last");

                    b.Property<DateTimeOffset>("LastAccess");

                    b.Property<DateTimeOffset>("UserSince");

                    b.Property<string>("Username")
                        .IsRequired();

                    b.HasKey("UserId");

                    // Username is required and unique, so it is the natural lookup key for a user.
                    // A second user with the same username is rejected by the database.
                    b.HasIndex("Username")
                        .IsUnique();

                    b.ToTable("Users");

                    // One user with key 1 is seeded. Its DateUsedDesktop, LastAccess and UserSince
                    // all hold the year-1, zero-offset value, and HasUsedDesktop is false, so it
                    // agrees with the defaults Up gives existing rows.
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

            // Relationships are declared after all entities so that every referenced entity
            // already exists in the model.
            modelBuilder.Entity("Cyredor.Compute.Models.Calc", b =>
                {
                    // Cascade means that deleting a library version deletes its calcs. Those
                    // deletes cascade on to the calcs' inputs, outputs and calc records.
                    b.HasOne("Cyredor.Compute.Models.LibraryVersion", "LibraryVersion")
                        .WithMany("Calcs")
                        .HasForeignKey("LibraryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Cyredor.Compute.Models.CalcRecord", b =>
                {
                    // WithMany() with no name means Calc has no collection navigation back to its
                    // records. The foreign key and its cascade still apply.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Cyredor.Compute.Models.Client", "Client")
                        .WithMany()
                        .HasForeignKey("ClientId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // User exposes the CalcRecords collection. With cascade set, deleting a user
                    // removes every calc record that user owns.
                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany("CalcRecords")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Each input belongs to exactly one calc and is removed with it.
            modelBuilder.Entity("Cyredor.Compute.Models.Input", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("Inputs")
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // No OnDelete is specified here, unlike the other required relationships in this
            // model, so EF Core's default for this relationship applies.
            modelBuilder.Entity("Cyredor.Compute.Models.Library", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany("Libraries")
                        .HasForeignKey("UserId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersion", b =>
                {
                    // Deleting a library removes its versions. Through the cascades above, that
                    // also removes their calcs and the calcs' inputs, outputs and records.
                    b.HasOne("Cyredor.Compute.Models.Library", "Library")
                        .WithMany("LibraryVersions")
                        .HasForeignKey("LibraryId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Both status relationships use nullable foreign keys and specify no OnDelete,
                    // so a version can exist with either status unset.
                    b.HasOne("Cyredor.Compute.Models.LibraryVersionPublishingStatus", "LibraryVersionPublishingStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionPublishingStatusId");

                    b.HasOne("Cyredor.Compute.Models.LibraryVersionStatus", "LibraryVersionStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionStatusId");
                });

            // Each output belongs to exactly one calc and is removed with it, the same as inputs.
            modelBuilder.Entity("Cyredor.Compute.Models.Output", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("Outputs")
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
