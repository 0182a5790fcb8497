/*
 * Adds a table of likes, each tying one user to one calc with a timestamp, and removes it again on
 * rollback. Up creates the Like table with an identity key, cascading foreign keys to Calcs and
 * Users, and three non-unique single-column indexes. Down reverses all of that with one DropTable.
 * BuildTargetModel records the full entity model as it stands once this migration is applied. It
 * first declares each entity's properties, keys, indexes and seed rows, then wires the
 * relationships in a second pass over the same entities.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace BriteNor.Migrations
{
    /// <summary>
    /// The context attribute binds this migration to ComputeContext, and the migration id string is
    /// what Entity Framework Core sorts to order migrations and stores in its history table, so
    /// changing it makes an applied database treat this migration as not yet applied.
    /// </summary>
    [DbContext(typeof(global::Cyredor.Compute.Models.ComputeContext))]
    [Migration("20230615135949_likes-table")]
    public class likestable : Migration
    {
        /// <summary>
        /// Runs when the database is moved forward past this migration; every step here is undone
        /// by the single table drop in Down.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // LikeId is an identity column, so the database assigns it on insert, while
            // PersistentCalcID is the only nullable column, letting a like exist with just the
            // integer calc reference.
            migrationBuilder.CreateTable(
                name: "Like",
                columns: table => new
                {
                    LikeId = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn),
                    CalcId = table.Column<int>(nullable: false),
                    PersistentCalcID = table.Column<string>(nullable: true),
                    UserId = table.Column<int>(nullable: false),
                    Date = table.Column<DateTimeOffset>(nullable: false)
                },
                constraints: table =>
                {
                    // LikeId alone is the key, so nothing at the table level ties a key to a
                    // particular user and calc pair.
                    table.PrimaryKey("PK_Like", x => x.LikeId);
                    // Cascade means deleting a row in Calcs deletes every like pointing at it in
                    // the same statement, rather than blocking the delete.
                    table.ForeignKey(
                        name: "FK_Like_Calcs_CalcId",
                        column: x => x.CalcId,
                        principalTable: "Calcs",
                        principalColumn: "CalcId",
                        onDelete: ReferentialAction.Cascade);
                    // Likewise deleting a user removes all of that user's likes, so likes never
                    // outlive either side of the pair.
                    table.ForeignKey(
                        name: "FK_Like_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "UserId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Lets lookups of likes by calc avoid scanning the table; the index is not unique, so
            // several likes may share a calc.
            migrationBuilder.CreateIndex(
                name: "IX_Like_CalcId",
                table: "Like",
                column: "CalcId");

            // Indexes the persistent id separately from CalcId, so likes can be found by the id
            // that stays stable across calc rows without joining through Calcs.
            migrationBuilder.CreateIndex(
                name: "IX_Like_PersistentCalcID",
                table: "Like",
                column: "PersistentCalcID");

            // Non-unique like the others, so the schema itself allows the same user to appear on
            // many rows, including more than one row for the same calc.
            migrationBuilder.CreateIndex(
                name: "IX_Like_UserId",
                table: "Like",
                column: "UserId");
        }

        /// <summary>
        /// Dropping the table also removes its key, both foreign keys and the three indexes, so
        /// they need no separate steps; all stored likes are lost on rollback.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Like");
        }

        /// <summary>
        /// Describes every entity as configured after Up has run, including tables this migration
        /// does not touch, so the snapshot stays complete for comparing against the next model
        /// change.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The 128-character limit caps the key, index and constraint names the model
            // generates, and the identity strategy makes integer keys database-generated unless an
            // entity says otherwise.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

            // Calc keeps its version numbers both as separate Major, Minor and Patch integers and
            // as string fields, and carries the foreign key to LibraryVersion that is wired
            // further down.
            modelBuilder.Entity("Cyredor.Compute.Models.Calc", b =>
                {
                    b.Property<int>("CalcId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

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

                    // IsRequired makes Name a non-nullable column; the other string properties
                    // have no such call and stay nullable.
                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("Patch");

                    // The 64-character cap matches the length of the PersistentCalcs key, so a
                    // value copied from that key always fits here.
                    b.Property<string>("PersistentCalcID")
                        .HasMaxLength(64);

                    b.Property<string>("Revision");

                    b.Property<string>("Revisions");

                    b.Property<string>("Tags");

                    b.Property<string>("Version");

                    b.HasKey("CalcId");

                    b.HasIndex("Api");

                    b.HasIndex("LibraryVersionId");

                    // The composite index orders by PersistentCalcID first, so it serves lookups
                    // by that id alone as well as by id plus library version; it is not unique, so
                    // one persistent id may recur for the same version.
                    b.HasIndex("PersistentCalcID", "LibraryVersionId");

                    b.ToTable("Calcs");
                });

            // CalcRecord stores one run of a calc, with Body and Output as plain strings and
            // foreign keys to Calc, Client and User wired further down.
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

                    // ValueGeneratedOnAdd with a default value means an insert that leaves
                    // JobNumber unset omits the column and the database fills in the configured
                    // default instead of null.
                    b.Property<string>("JobNumber")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue("");

                    b.Property<string>("Output");

                    b.Property<int>("UserId");

                    b.HasKey("CalcRecordId");

                    b.HasIndex("CalcId");

                    b.HasIndex("ClientId");

                    // Indexing Date lets queries that filter or order records by time use the
                    // index rather than a scan.
                    b.HasIndex("Date");

                    b.HasIndex("UserId");

                    b.ToTable("CalcRecords");
                });

            // Client names must be present and unique, so inserting a second client with an
            // existing name fails at the database.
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

            // Input describes one parameter of a calc, with Index giving its position; nothing
            // here makes Index unique per calc.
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

            // Library requires Assembly, Name and Slug, and the unique Slug index means two
            // libraries can never share a slug.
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

                    b.HasIndex("Slug")
                        .IsUnique();

                    b.HasIndex("UserId");

                    b.ToTable("Libraries");
                });

            // LibraryStatus is a lookup table whose five rows are part of the model through
            // HasData; because the ids are given explicitly, later migrations insert, update or
            // delete these exact rows when the seed list changes.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryStatus", b =>
                {
                    b.Property<int>("LibraryStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryStatusId");

                    b.ToTable("LibraryStatus");

                    b.HasData(
                        new { LibraryStatusId = 1, Status = "Published" },
                        new { LibraryStatusId = 2, Status = "Failed" },
                        new { LibraryStatusId = 3, Status = "InProgress" },
                        new { LibraryStatusId = 4, Status = "Deleted" },
                        new { LibraryStatusId = 5, Status = "Parsing" }
                    );
                });

            // LibraryVersion carries three status references: LibraryStatusId is a non-nullable
            // integer, and the other two are nullable and tied to their lookup tables below.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersion", b =>
                {
                    b.Property<int>("LibraryVersionId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTimeOffset>("Date");

                    b.Property<string>("Description");

                    b.Property<string>("Framework")
                        .HasMaxLength(150);

                    b.Property<string>("InvokeUrl");

                    b.Property<bool>("IsPrerelease");

                    b.Property<int>("LibraryId");

                    b.Property<int>("LibraryStatusId");

                    // Nullable, so a version may have no publishing status; its relationship below
                    // sets no delete behaviour.
                    b.Property<int?>("LibraryVersionPublishingStatusId");

                    // When a version is inserted with this left null, the insert omits the column
                    // and the database default of 3 applies, which is the id seeded as Labs in
                    // LibraryVersionStatus below.
                    b.Property<int?>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(3);

                    b.Property<int?>("LocalStatus");

                    b.Property<int>("Major");

                    b.Property<int>("Minor");

                    b.Property<int>("Patch");

                    // Suffix and Version are both required, so a version with no suffix has to
                    // store a non-null value here.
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

                    // Version is indexed but not unique, so the same version string can appear
                    // under different libraries or repeat within one.
                    b.HasIndex("Version");

                    b.ToTable("LibraryVersions");
                });

            // Seeded with the same five id and status pairs as LibraryStatus, so id 2 means Failed
            // in both tables.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersionPublishingStatus", b =>
                {
                    b.Property<int>("LibraryVersionPublishingStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryVersionPublishingStatusId");

                    b.ToTable("LibraryVersionPublishingStatus");

                    b.HasData(
                        new { LibraryVersionPublishingStatusId = 1, Status = "Published" },
                        new { LibraryVersionPublishingStatusId = 2, Status = "Failed" },
                        new { LibraryVersionPublishingStatusId = 3, Status = "InProgress" },
                        new { LibraryVersionPublishingStatusId = 4, Status = "Deleted" },
                        new { LibraryVersionPublishingStatusId = 5, Status = "Parsing" }
                    );
                });

            // Four fixed rows; id 3 is the target of the LibraryVersionId default above, so
            // removing or renumbering it would leave new versions pointing at a missing status.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersionStatus", b =>
                {
                    b.Property<int>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Status");

                    b.HasKey("LibraryVersionStatusId");

                    b.ToTable("LibraryVersionStatus");

                    b.HasData(
                        new { LibraryVersionStatusId = 1, Status = "Public" },
                        new { LibraryVersionStatusId = 2, Status = "Background" },
                        new { LibraryVersionStatusId = 3, Status = "Labs" },
                        new { LibraryVersionStatusId = 4, Status = "End of life" }
                    );
                });

            // Mirrors the table that Up creates, property for property and index for index, so the
            // next comparison sees no difference for Like.
            modelBuilder.Entity("Cyredor.Compute.Models.Like", b =>
                {
                    b.Property<int>("LikeId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("CalcId");

                    b.Property<DateTimeOffset>("Date");

                    b.Property<string>("PersistentCalcID");

                    b.Property<int>("UserId");

                    b.HasKey("LikeId");

                    b.HasIndex("CalcId");

                    b.HasIndex("PersistentCalcID");

                    b.HasIndex("UserId");

                    b.ToTable("Like");
                });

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

            // PersistentCalc is keyed by a string of up to 64 characters rather than an identity
            // integer, and the snapshot defines no relationship from it to Calcs or Like, so those
            // tables match it only by equal PersistentCalcID values.
            modelBuilder.Entity("Cyredor.Compute.Models.PersistentCalc", b =>
                {
                    b.Property<string>("PersistentCalcID")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(64);

                    b.Property<int>("CalcId");

                    // CalcIds sits beside the single CalcId as a plain string, and the library
                    // version numbers are stored as separate integers rather than looked up
                    // through LibraryVersionId.
                    b.Property<string>("CalcIds");

                    b.Property<int>("LibraryVersionId");

                    b.Property<int>("LibraryVersionMajor");

                    b.Property<int>("LibraryVersionMinor");

                    b.Property<int>("LibraryVersionPatch");

                    b.HasKey("PersistentCalcID");

                    b.ToTable("PersistentCalcs");
                });

            // Username is required and unique, so it identifies a user independently of the
            // identity key.
            modelBuilder.Entity("Cyredor.Compute.Models.User", b =>
                {
                    b.Property<int>("UserId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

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

                    // Seeds user 1 with every date set to DateTimeOffset's minimum of year 1 at
                    // zero offset, because non-nullable date properties need some value in seed
                    // data.
                    b.HasData(
                        new { UserId = 1, DateUsedDesktop = new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), First = "Jane", HasUsedDesktop = false, Last = "Doe", LastAccess = new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), UserSince = new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), Username = "jane.doe@company.example" }
                    );
                });

            // From here on the same entities are revisited only to add relationships; a Calc
            // belongs to one LibraryVersion, and deleting that version cascades to its calcs.
            modelBuilder.Entity("Cyredor.Compute.Models.Calc", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.LibraryVersion", "LibraryVersion")
                        .WithMany("Calcs")
                        .HasForeignKey("LibraryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Each record depends on its calc, client and user, and each of the three foreign keys
            // cascades on delete.
            modelBuilder.Entity("Cyredor.Compute.Models.CalcRecord", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // WithMany with no argument means Client has no collection of records; only
                    // the record navigates to its client.
                    b.HasOne("Cyredor.Compute.Models.Client", "Client")
                        .WithMany()
                        .HasForeignKey("ClientId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany("CalcRecords")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Input and Output both cascade from Calc, so deleting a calc also removes its
            // parameters along with its records and likes.
            modelBuilder.Entity("Cyredor.Compute.Models.Input", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("Inputs")
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Library points at its owning user and gives User a Libraries collection, but the
            // call sets no delete behaviour of its own.
            modelBuilder.Entity("Cyredor.Compute.Models.Library", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany("Libraries")
                        .HasForeignKey("UserId");
                });

            // The chain traced through these cascades: deleting a Library deletes its versions,
            // that deletes their calcs, and that in turn deletes the inputs, outputs, records and
            // likes of those calcs.
            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersion", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Library", "Library")
                        .WithMany("LibraryVersions")
                        .HasForeignKey("LibraryId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Both status links are optional because their foreign keys are nullable, and
                    // neither sets a delete behaviour.
                    b.HasOne("Cyredor.Compute.Models.LibraryVersionPublishingStatus", "LibraryVersionPublishingStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionPublishingStatusId");

                    b.HasOne("Cyredor.Compute.Models.LibraryVersionStatus", "LibraryVersionStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionStatusId");
                });

            // Both navigations use WithMany without a collection name, so Calc and User expose no
            // list of likes; queries must start from Like or filter on its keys.
            modelBuilder.Entity("Cyredor.Compute.Models.Like", b =>
                {
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany()
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The last cascade: deleting a calc deletes its outputs, matching the handling of
            // inputs above.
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
