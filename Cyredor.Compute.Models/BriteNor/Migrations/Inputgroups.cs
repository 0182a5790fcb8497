/*
 * Adds optional grouping of a calc's inputs to the database: a new InputGroups table, each row
 * optionally tied to a calc, and a nullable InputGroupId on Inputs that points at a group. Up
 * applies the changes in dependency order: first the column, then the table, then the indexes, and
 * last the foreign key joining them. Down undoes them, removing that foreign key before the table
 * it references. BuildTargetModel records the whole entity model as it stands once this step is
 * applied, and EF Core tooling compares it with the current model when scaffolding the next
 * migration. Existing inputs start out ungrouped, because the new column is nullable and no data
 * is moved.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

namespace BriteNor.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to ComputeContext, so migration commands run
    /// for that context pick it up. The Migration attribute's identifier fixes its place in the
    /// migration history: it is applied after every migration whose identifier sorts earlier, and
    /// it is recorded under that identifier once applied.
    /// </summary>
    [DbContext(typeof(Cyredor.Compute.Models.ComputeContext))]
    [Migration("20240122161912_Input-groups")]
    public class Inputgroups : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Each call becomes one schema operation, executed in the order written, so a later step
        /// may depend on objects created by an earlier one.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable so that it can be added to a table that already holds rows.
            // Existing inputs get null, meaning no group, and no default value has to be supplied.
            migrationBuilder.AddColumn<int>(
                name: "InputGroupId",
                table: "Inputs",
                nullable: true);

            // InputGroupId is an identity column, so SQL Server assigns each new group's key on
            // insert. CalcId is nullable, so a group may exist without belonging to any calc.
            migrationBuilder.CreateTable(
                name: "InputGroups",
                columns: table => new
                {
                    InputGroupId = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    GroupReference = table.Column<string>(maxLength: 100, nullable: true),
                    Title = table.Column<string>(nullable: true),
                    Description = table.Column<string>(nullable: true),
                    CalcId = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InputGroups", x => x.InputGroupId);
                    // Restrict makes the database refuse to delete a Calcs row while any group
                    // still references it. Such a group must be deleted, or its CalcId cleared,
                    // before the calc can go, and this also applies when the delete arrives
                    // through a cascade from a library version.
                    table.ForeignKey(
                        name: "FK_InputGroups_Calcs_CalcId",
                        column: x => x.CalcId,
                        principalTable: "Calcs",
                        principalColumn: "CalcId",
                        onDelete: ReferentialAction.Restrict);
                });

            // Indexes the new foreign key column so that finding a group's inputs, and checking
            // the constraint when a group is deleted, do not scan the whole Inputs table.
            migrationBuilder.CreateIndex(
                name: "IX_Inputs_InputGroupId",
                table: "Inputs",
                column: "InputGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_InputGroups_CalcId",
                table: "InputGroups",
                column: "CalcId");

            // Created last because it needs both the InputGroupId column on Inputs and the
            // InputGroups primary key to exist already. With Restrict, a group that still has
            // inputs cannot be deleted until those inputs are removed or their InputGroupId is set
            // to null.
            migrationBuilder.AddForeignKey(
                name: "FK_Inputs_InputGroups_InputGroupId",
                table: "Inputs",
                column: "InputGroupId",
                principalTable: "InputGroups",
                principalColumn: "InputGroupId",
                onDelete: ReferentialAction.Restrict);
        }

        /// <summary>
        /// Reverses Up. The steps run in an order that lets each drop succeed: a constraint before
        /// the table it references, and an index before the column it covers.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Must come first, because SQL Server will not drop a table that another table's
            // foreign key still references.
            migrationBuilder.DropForeignKey(
                name: "FK_Inputs_InputGroups_InputGroupId",
                table: "Inputs");

            // Dropping the table also removes its primary key, its foreign key to Calcs and
            // IX_InputGroups_CalcId, so none of these needs a separate call.
            migrationBuilder.DropTable(
                name: "InputGroups");

            // Dropped before the column, since SQL Server refuses to drop a column that an index
            // still depends on.
            migrationBuilder.DropIndex(
                name: "IX_Inputs_InputGroupId",
                table: "Inputs");

            // Every input's group assignment is discarded at this point, and the groups themselves
            // were removed with the table above.
            migrationBuilder.DropColumn(
                name: "InputGroupId",
                table: "Inputs");
        }

        /// <summary>
        /// Describes every entity, property, index, key, seed row and relationship as they stand
        /// after this migration. The description must match the schema that Up produces, or the
        /// next scaffolded migration will try to repeat or undo these changes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Model-wide settings: identity columns are the default key generation strategy, and
            // 128 is SQL Server's identifier length limit, which generated key and index names
            // must fit within.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Entities are declared by type name string rather than by CLR type, so the snapshot
            // keeps working even when model classes are later renamed or removed.
            modelBuilder.Entity("Cyredor.Compute.Models.Calc", b =>
                {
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

                    // Capped at 64 characters, the same as the PersistentCalcs key, so any
                    // persistent id fits in either column.
                    b.Property<string>("PersistentCalcID")
                        .HasMaxLength(64);

                    b.Property<string>("Revision");

                    b.Property<string>("Revisions");

                    b.Property<string>("Tags");

                    b.Property<string>("Version");

                    b.HasKey("CalcId");

                    b.HasIndex("Api");

                    b.HasIndex("LibraryVersionId");

                    // The composite index serves lookups that filter on a persistent id together
                    // with a library version. Because PersistentCalcID is its leading column, it
                    // also serves lookups on PersistentCalcID alone.
                    b.HasIndex("PersistentCalcID", "LibraryVersionId");

                    b.ToTable("Calcs");
                });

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

                    // ValueGeneratedOnAdd together with HasDefaultValue means that an insert which
                    // leaves JobNumber unset takes the column's database default instead of
                    // storing null.
                    b.Property<string>("JobNumber")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue("");

                    b.Property<string>("Output");

                    b.Property<int>("UserId");

                    b.HasKey("CalcRecordId");

                    b.HasIndex("CalcId");

                    b.HasIndex("ClientId");

                    b.HasIndex("Date");

                    b.HasIndex("UserId");

                    b.ToTable("CalcRecords");
                });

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

            // Each row is one named value belonging to a sample. Both Name and Value are required,
            // so the column for each is NOT NULL.
            modelBuilder.Entity("Cyredor.Compute.Models.CalcSampleInput", b =>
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

            modelBuilder.Entity("Cyredor.Compute.Models.Client", b =>
                {
                    b.Property<int>("ClientId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("ClientId");

                    // The unique index makes the database reject a second client with a name that
                    // already exists.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Clients");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Input", b =>
                {
                    b.Property<int>("InputId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    b.Property<string>("Description");

                    b.Property<int>("Index");

                    // Nullable, mirroring the column added in Up. Of the Input entity's
                    // properties, this is the only change this migration introduces.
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

            // New in this migration. Its properties, key length limit and index must match the
            // InputGroups table created in Up.
            modelBuilder.Entity("Cyredor.Compute.Models.InputGroup", b =>
                {
                    b.Property<int>("InputGroupId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Nullable, so a group may exist with no calc, matching the nullable CalcId
                    // column in Up.
                    b.Property<int?>("CalcId");

                    b.Property<string>("Description");

                    b.Property<string>("GroupReference")
                        .HasMaxLength(100);

                    b.Property<string>("Title");

                    b.HasKey("InputGroupId");

                    b.HasIndex("CalcId");

                    b.ToTable("InputGroups");
                });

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

                    b.Property<int>("UserId");

                    b.Property<string>("Visibility");

                    b.HasKey("LibraryId");

                    // Slug is required and unique, so two libraries can never share a slug.
                    b.HasIndex("Slug")
                        .IsUnique();

                    b.HasIndex("UserId");

                    b.ToTable("Libraries");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.LibraryStatus", b =>
                {
                    b.Property<int>("LibraryStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryStatusId");

                    b.ToTable("LibraryStatus");

                    // HasData seeds fixed rows with explicit keys. Later migrations compare these
                    // rows with the next snapshot and emit inserts, updates or deletes for any
                    // difference, so changing an id or label here only takes effect through a new
                    // migration.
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

            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersion", b =>
                {
                    b.Property<int>("LibraryVersionId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTimeOffset>("Date");

                    b.Property<string>("Description");

                    b.Property<string>("Framework")
                        .HasMaxLength(150);

                    b.Property<string>("InvokeUrl");

                    b.Property<bool>("IsPrerelease");

                    b.Property<int>("LibraryId");

                    b.Property<int>("LibraryStatusId");

                    // Nullable, so a version may have no publishing status. The relationship to
                    // LibraryVersionPublishingStatus is configured further down.
                    b.Property<int?>("LibraryVersionPublishingStatusId");

                    // When a new version leaves this null, EF Core omits the column from the
                    // insert and the database default of 3 applies. Tracing that id through the
                    // seed data for LibraryVersionStatus gives the row labelled Labs.
                    b.Property<int?>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(3);

                    b.Property<int?>("LocalStatus");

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

                    b.HasIndex("Version");

                    b.ToTable("LibraryVersions");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersionPublishingStatus", b =>
                {
                    b.Property<int>("LibraryVersionPublishingStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryVersionPublishingStatusId");

                    b.ToTable("LibraryVersionPublishingStatus");

                    // Seeds the same five labels as LibraryStatus under the same ids, but in a
                    // separate table with its own keys.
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

            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersionStatus", b =>
                {
                    b.Property<int>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryVersionStatusId");

                    b.ToTable("LibraryVersionStatus");

                    // Ids 1 to 4. Id 3, Labs, is the default that LibraryVersionStatusId takes on
                    // new versions.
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

                    // The unique index over (UserId, CalcId) allows one like per user per calc, so
                    // inserting the same pair a second time fails at the database.
                    b.HasIndex("UserId", "CalcId")
                        .IsUnique();

                    b.ToTable("Likes");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Output", b =>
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

            modelBuilder.Entity("Cyredor.Compute.Models.PersistentCalc", b =>
                {
                    // Unlike the other entities, the key is a string of up to 64 characters with
                    // no identity annotation, so SQL Server does not number it. Its length matches
                    // Calc.PersistentCalcID.
                    b.Property<string>("PersistentCalcID")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(64);

                    b.Property<int>("CalcId");

                    b.Property<string>("CalcIds");

                    b.Property<int>("LibraryVersionId");

                    b.Property<int>("LibraryVersionMajor");

                    b.Property<int>("LibraryVersionMinor");

                    b.Property<int>("LibraryVersionPatch");

                    b.HasKey("PersistentCalcID");

                    b.ToTable("PersistentCalcs");
                });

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

                    // Username is required and unique, so no two users can share one.
                    b.HasIndex("Username")
                        .IsUnique();

                    b.ToTable("Users");

                    // Seeds one user row. The three dates are built as year 1, midnight, at zero
                    // offset, the smallest DateTimeOffset, because these properties are
                    // non-nullable and every seeded row needs a value.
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

            // Relationships are configured in a second pass, after every entity has been declared,
            // so each type name referenced below resolves.
            modelBuilder.Entity("Cyredor.Compute.Models.Calc", b =>
                {
                    // Cascade: deleting a LibraryVersion deletes its calcs. Combined with the
                    // cascades below, deleting a Library removes its versions, then their calcs,
                    // then those calcs' inputs, outputs, samples with their sample inputs, records
                    // and likes. An input group that references a calc still blocks the delete
                    // through its Restrict key.
                    b.HasOne("Cyredor.Compute.Models.LibraryVersion", "LibraryVersion")
                        .WithMany("Calcs")
                        .HasForeignKey("LibraryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Cyredor.Compute.Models.CalcRecord", b =>
                {
                    // WithMany() with no name means Calc has no collection of records, so the
                    // relationship can be followed only from the record side.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Cyredor.Compute.Models.Client", "Client")
                        .WithMany()
                        .HasForeignKey("ClientId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // User does expose a CalcRecords collection, and deleting a user deletes that
                    // user's records.
                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany("CalcRecords")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Cyredor.Compute.Models.CalcSample", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Cyredor.Compute.Models.CalcSampleInput", b =>
                {
                    // Cascade: deleting a sample deletes its sample inputs. Since samples cascade
                    // from calcs, deleting a calc removes both levels.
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

                    // No OnDelete is given, so this optional relationship keeps EF Core's default
                    // for a nullable foreign key. That default matches the Restrict action Up
                    // creates in the database.
                    b.HasOne("Cyredor.Compute.Models.InputGroup", "InputGroup")
                        .WithMany("Inputs")
                        .HasForeignKey("InputGroupId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.InputGroup", b =>
                {
                    // Also optional and without OnDelete. Calc exposes an InputGroups collection,
                    // and the database side is the Restrict key on InputGroups.CalcId.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("InputGroups")
                        .HasForeignKey("CalcId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Library", b =>
                {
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

                    // Both status lookups are optional and have no collection on the status side.
                    // A version refers to a status row only by id, and the seeded rows supply the
                    // values those ids can take.
                    b.HasOne("Cyredor.Compute.Models.LibraryVersionPublishingStatus", "LibraryVersionPublishingStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionPublishingStatusId");

                    b.HasOne("Cyredor.Compute.Models.LibraryVersionStatus", "LibraryVersionStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionStatusId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Like", b =>
                {
                    // Likes cascade from both sides: deleting either the calc or the user removes
                    // the matching likes.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Output", b =>
                {
                    // Cascade: deleting a calc deletes its outputs, which are reachable from the
                    // calc through its Outputs collection.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("Outputs")
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
