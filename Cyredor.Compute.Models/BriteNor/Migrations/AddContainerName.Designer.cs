using System;
using Cyredor.Compute.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace BriteNor.Migrations
{
    partial class AddContainerName
    {
        /// <summary>
        /// Target model after this migration, which EF compares with the next model to work out the
        /// following migration's changes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Identity columns become the default key generation strategy, and 128 limits the
            // length of identifiers on SQL Server.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

                    // Limited to 64 characters so the column can be indexed together with
                    // LibraryVersionId below.
                    b.Property<string>("PersistentCalcID")
                        .HasMaxLength(64);

                    b.Property<string>("Revision");

                    b.Property<string>("Revisions");

                    b.Property<string>("Tags");

                    b.Property<string>("Version");

                    b.HasKey("CalcId");

                    b.HasIndex("Api");

                    b.HasIndex("LibraryVersionId");

                    // This composite index serves lookups of the same persistent calc within one
                    // library version; it is not unique, so duplicates are allowed.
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

                    // An insert with no value stores an empty string rather than NULL.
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

                    // Unique, so two clients cannot share a name, and inserting a duplicate fails
                    // at the database.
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

                    b.Property<string>("DefaultValue");

                    b.Property<string>("Description");

                    b.Property<int>("Index");

                    // Nullable, so an input can exist without belonging to a group.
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

            modelBuilder.Entity("Cyredor.Compute.Models.InputGroup", b =>
                {
                    b.Property<int>("InputGroupId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Nullable, so a group can exist without a calc.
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

                    // Slug is unique across all libraries, and inserting a duplicate slug fails.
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

                    // Seeded rows with fixed ids; code that refers to these ids depends on them
                    // staying the same.
                    b.HasData(
                        new { LibraryStatusId = 1, Status = "Published" },
                        new { LibraryStatusId = 2, Status = "Failed" },
                        new { LibraryStatusId = 3, Status = "InProgress" },
                        new { LibraryStatusId = 4, Status = "Deleted" },
                        new { LibraryStatusId = 5, Status = "Parsing" }
                    );
                });

            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersion", b =>
                {
                    b.Property<int>("LibraryVersionId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // The column added by this migration; it is nullable because it is a string
                    // with no IsRequired.
                    b.Property<string>("ContainerName");

                    b.Property<DateTimeOffset>("Date");

                    b.Property<string>("Description");

                    b.Property<string>("Framework")
                        .HasMaxLength(150);

                    b.Property<string>("InvokeUrl");

                    b.Property<bool>("IsPrerelease");

                    b.Property<int>("LibraryId");

                    b.Property<int>("LibraryStatusId");

                    b.Property<int?>("LibraryVersionPublishingStatusId");

                    // New rows with no value take status 3, which is "Labs" in the
                    // LibraryVersionStatus seed data.
                    b.Property<int?>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(3);

                    // Has no foreign key in the shown relationships, so any integer or NULL is
                    // accepted.
                    b.Property<int?>("LocalStatus");

                    b.Property<int>("Major");

                    b.Property<int>("Minor");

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

                    // Uses the same ids and names as the LibraryStatus seed, but it is a separate
                    // table with its own key.
                    b.HasData(
                        new { LibraryVersionPublishingStatusId = 1, Status = "Published" },
                        new { LibraryVersionPublishingStatusId = 2, Status = "Failed" },
                        new { LibraryVersionPublishingStatusId = 3, Status = "InProgress" },
                        new { LibraryVersionPublishingStatusId = 4, Status = "Deleted" },
                        new { LibraryVersionPublishingStatusId = 5, Status = "Parsing" }
                    );
                });

            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersionStatus", b =>
                {
                    b.Property<int>("LibraryVersionStatusId")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

                    // Unique pair, so a user can like a given calc only once, and a second insert
                    // fails.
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
                    // String key with a length limit of 64; no identity strategy is set, so
                    // ValueGeneratedOnAdd here does not give an identity column.
                    b.Property<string>("PersistentCalcID")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(64);

                    b.Property<int>("CalcId");

                    // PersistentCalcs has no relationships configured below, so CalcId and
                    // LibraryVersionId are not enforced as foreign keys.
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

                    b.HasIndex("Username")
                        .IsUnique();

                    b.ToTable("Users");

                    // Seeded user with id 1; the DateTimeOffset values are DateTimeOffset.MinValue
                    // at offset zero.
                    b.HasData(
                        new { UserId = 1, DateUsedDesktop = new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), First = "Jane", HasUsedDesktop = false, Last = "Doe", LastAccess = new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), UserSince = new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), Username = "jane.doe@company.example" }
                    );
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Calc", b =>
                {
                    // Deleting a library version also deletes its calcs.
                    b.HasOne("Cyredor.Compute.Models.LibraryVersion", "LibraryVersion")
                        .WithMany("Calcs")
                        .HasForeignKey("LibraryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Cyredor.Compute.Models.CalcRecord", b =>
                {
                    // Deleting a calc, client or user also deletes the matching usage records.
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

                    // No delete behaviour is set on this optional key, so it is left to EF's
                    // default for optional relationships.
                    b.HasOne("Cyredor.Compute.Models.InputGroup", "InputGroup")
                        .WithMany("Inputs")
                        .HasForeignKey("InputGroupId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.InputGroup", b =>
                {
                    // Optional relationship; the delete behaviour is left to EF's default.
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("InputGroups")
                        .HasForeignKey("CalcId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Library", b =>
                {
                    // UserId is a non-nullable int, so this relationship is required even though
                    // no cascade is written here.
                    b.HasOne("Cyredor.Compute.Models.User", "User")
                        .WithMany("Libraries")
                        .HasForeignKey("UserId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.LibraryVersion", b =>
                {
                    // Deleting a library deletes its versions, and that in turn removes their
                    // calcs through the Calc relationship.
                    b.HasOne("Cyredor.Compute.Models.Library", "Library")
                        .WithMany("LibraryVersions")
                        .HasForeignKey("LibraryId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Both status links are optional keys to lookup tables and have no cascade
                    // set.
                    b.HasOne("Cyredor.Compute.Models.LibraryVersionPublishingStatus", "LibraryVersionPublishingStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionPublishingStatusId");

                    b.HasOne("Cyredor.Compute.Models.LibraryVersionStatus", "LibraryVersionStatus")
                        .WithMany()
                        .HasForeignKey("LibraryVersionStatusId");
                });

            modelBuilder.Entity("Cyredor.Compute.Models.Like", b =>
                {
                    // Deleting a calc or a user also removes the related likes.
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
                    b.HasOne("Cyredor.Compute.Models.Calc", "Calc")
                        .WithMany("Outputs")
                        .HasForeignKey("CalcId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
