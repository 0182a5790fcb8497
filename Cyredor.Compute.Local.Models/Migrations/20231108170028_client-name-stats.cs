using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Cyredor.Compute.Local.Models.Migrations
{
    /// <inheritdoc />
    public partial class clientnamestats : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // init-db's table has an older shape: it is made again below
            migrationBuilder.DropTable(name: "LocalLibraryVersions");

            migrationBuilder.CreateTable(
                name: "DownloadQueue",
                columns: table => new
                {
                    CalcId = table.Column<int>(type: "INTEGER", nullable: false),
                    ServerUrl = table.Column<string>(type: "TEXT", nullable: false),
                    Time = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DownloadQueue", x => new { x.CalcId, x.ServerUrl });
                });

            migrationBuilder.CreateTable(
                name: "LocalConfig",
                columns: table => new
                {
                    ParameterId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ParameterName = table.Column<string>(type: "TEXT", nullable: true),
                    ParameterValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalConfig", x => x.ParameterId);
                });

            migrationBuilder.CreateTable(
                name: "RemoteServers",
                columns: table => new
                {
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerUrl = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RemoteServers", x => x.ServerId);
                });

            migrationBuilder.CreateTable(
                name: "Libraries",
                columns: table => new
                {
                    LibraryId = table.Column<int>(type: "INTEGER", nullable: false),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Slug = table.Column<string>(type: "TEXT", nullable: true),
                    Assembly = table.Column<string>(type: "TEXT", nullable: true),
                    Repository = table.Column<string>(type: "TEXT", nullable: true),
                    Provider = table.Column<string>(type: "TEXT", nullable: true),
                    Visibility = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Libraries", x => new { x.LibraryId, x.ServerId });
                    table.ForeignKey(
                        name: "FK_Libraries_RemoteServers_ServerId",
                        column: x => x.ServerId,
                        principalTable: "RemoteServers",
                        principalColumn: "ServerId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "LibraryVersions",
                columns: table => new
                {
                    LibraryVersionId = table.Column<int>(type: "INTEGER", nullable: false),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false),
                    Date = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    Major = table.Column<int>(type: "INTEGER", nullable: false),
                    Minor = table.Column<int>(type: "INTEGER", nullable: false),
                    Patch = table.Column<int>(type: "INTEGER", nullable: false),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    InvokeUrl = table.Column<string>(type: "TEXT", nullable: true),
                    LibraryId = table.Column<int>(type: "INTEGER", nullable: false),
                    LibraryStatusId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    IsPrerelease = table.Column<bool>(type: "INTEGER", nullable: false),
                    Suffix = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    LibraryVersionPublishingStatusId = table.Column<int>(type: "INTEGER", nullable: true),
                    LibraryVersionStatusId = table.Column<int>(type: "INTEGER", nullable: false),
                    Framework = table.Column<string>(type: "TEXT", nullable: true),
                    LocalStatus = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LibraryVersions", x => new { x.LibraryVersionId, x.ServerId });
                    table.ForeignKey(
                        name: "FK_LibraryVersions_Libraries_LibraryId_ServerId",
                        columns: x => new { x.LibraryId, x.ServerId },
                        principalTable: "Libraries",
                        principalColumns: new[] { "LibraryId", "ServerId" },
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_LibraryVersions_RemoteServers_ServerId",
                        column: x => x.ServerId,
                        principalTable: "RemoteServers",
                        principalColumn: "ServerId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "LocalLibraryUsage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DateUsed = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Username = table.Column<string>(type: "TEXT", nullable: true),
                    JobNumber = table.Column<string>(type: "TEXT", nullable: true),
                    ClientName = table.Column<string>(type: "TEXT", nullable: true),
                    CalcId = table.Column<int>(type: "INTEGER", nullable: false),
                    LibraryId = table.Column<int>(type: "INTEGER", nullable: false),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false),
                    Transmitted = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalLibraryUsage", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LocalLibraryUsage_Libraries_LibraryId_ServerId",
                        columns: x => new { x.LibraryId, x.ServerId },
                        principalTable: "Libraries",
                        principalColumns: new[] { "LibraryId", "ServerId" },
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_LocalLibraryUsage_RemoteServers_ServerId",
                        column: x => x.ServerId,
                        principalTable: "RemoteServers",
                        principalColumn: "ServerId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Calcs",
                columns: table => new
                {
                    CalcId = table.Column<int>(type: "INTEGER", nullable: false),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Fullname = table.Column<string>(type: "TEXT", nullable: true),
                    Api = table.Column<string>(type: "TEXT", nullable: true),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    IsCtor = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsStatic = table.Column<bool>(type: "INTEGER", nullable: false),
                    AuthorEmail = table.Column<string>(type: "TEXT", nullable: true),
                    AdditionalAuthors = table.Column<string>(type: "TEXT", nullable: true),
                    Assumptions = table.Column<string>(type: "TEXT", nullable: true),
                    AdditionalInformationLinks = table.Column<string>(type: "TEXT", nullable: true),
                    LevelOfReviewId = table.Column<int>(type: "INTEGER", nullable: false),
                    LevelOfReview = table.Column<string>(type: "TEXT", nullable: true),
                    Tags = table.Column<string>(type: "TEXT", nullable: true),
                    ChangeLog = table.Column<string>(type: "TEXT", nullable: true),
                    LibraryVersionId = table.Column<int>(type: "INTEGER", nullable: false),
                    PersistentCalcID = table.Column<string>(type: "TEXT", nullable: true),
                    Revisions = table.Column<string>(type: "TEXT", nullable: true),
                    HasFileOutputs = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Calcs", x => new { x.CalcId, x.ServerId });
                    table.ForeignKey(
                        name: "FK_Calcs_LibraryVersions_LibraryVersionId_ServerId",
                        columns: x => new { x.LibraryVersionId, x.ServerId },
                        principalTable: "LibraryVersions",
                        principalColumns: new[] { "LibraryVersionId", "ServerId" },
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Calcs_RemoteServers_ServerId",
                        column: x => x.ServerId,
                        principalTable: "RemoteServers",
                        principalColumn: "ServerId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "LocalLibraryVersions",
                columns: table => new
                {
                    LibraryVersionGuid = table.Column<string>(type: "TEXT", nullable: false),
                    LibraryVersionId = table.Column<int>(type: "INTEGER", nullable: false),
                    InvokeSocketFile = table.Column<string>(type: "TEXT", nullable: true),
                    InvokeProcessRoute = table.Column<string>(type: "TEXT", nullable: true),
                    InstallationDirectory = table.Column<string>(type: "TEXT", nullable: true),
                    InstallationStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalLibraryVersions", x => x.LibraryVersionGuid);
                    table.ForeignKey(
                        name: "FK_LocalLibraryVersions_LibraryVersions_LibraryVersionId_ServerId",
                        columns: x => new { x.LibraryVersionId, x.ServerId },
                        principalTable: "LibraryVersions",
                        principalColumns: new[] { "LibraryVersionId", "ServerId" },
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_LocalLibraryVersions_RemoteServers_ServerId",
                        column: x => x.ServerId,
                        principalTable: "RemoteServers",
                        principalColumn: "ServerId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Inputs",
                columns: table => new
                {
                    InputId = table.Column<int>(type: "INTEGER", nullable: false),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Type = table.Column<string>(type: "TEXT", nullable: true),
                    CalcId = table.Column<int>(type: "INTEGER", nullable: false),
                    Values = table.Column<string>(type: "TEXT", nullable: true),
                    Index = table.Column<int>(type: "INTEGER", nullable: false),
                    VariableName = table.Column<string>(type: "TEXT", nullable: true),
                    IsFile = table.Column<bool>(type: "INTEGER", nullable: true),
                    FileTypes = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Inputs", x => new { x.InputId, x.ServerId });
                    table.ForeignKey(
                        name: "FK_Inputs_Calcs_CalcId_ServerId",
                        columns: x => new { x.CalcId, x.ServerId },
                        principalTable: "Calcs",
                        principalColumns: new[] { "CalcId", "ServerId" },
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Inputs_RemoteServers_ServerId",
                        column: x => x.ServerId,
                        principalTable: "RemoteServers",
                        principalColumn: "ServerId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.InsertData(
                table: "RemoteServers",
                columns: new[] { "ServerId", "ServerUrl" },
                values: new object[,]
                {
                    { 1, "https://dev-compute.example/" },
                    { 2, "https://compute.example/" }
                });

            migrationBuilder.CreateIndex(
                name: "IX_Calcs_LibraryVersionId_ServerId",
                table: "Calcs",
                columns: new[] { "LibraryVersionId", "ServerId" });

            migrationBuilder.CreateIndex(
                name: "IX_Calcs_ServerId",
                table: "Calcs",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_Inputs_CalcId_ServerId",
                table: "Inputs",
                columns: new[] { "CalcId", "ServerId" });

            migrationBuilder.CreateIndex(
                name: "IX_Inputs_ServerId",
                table: "Inputs",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_Libraries_ServerId",
                table: "Libraries",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_LibraryVersions_LibraryId_ServerId",
                table: "LibraryVersions",
                columns: new[] { "LibraryId", "ServerId" });

            migrationBuilder.CreateIndex(
                name: "IX_LibraryVersions_ServerId",
                table: "LibraryVersions",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_LocalLibraryUsage_LibraryId_ServerId",
                table: "LocalLibraryUsage",
                columns: new[] { "LibraryId", "ServerId" });

            migrationBuilder.CreateIndex(
                name: "IX_LocalLibraryUsage_ServerId",
                table: "LocalLibraryUsage",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_LocalLibraryVersions_LibraryVersionId_ServerId",
                table: "LocalLibraryVersions",
                columns: new[] { "LibraryVersionId", "ServerId" });

            migrationBuilder.CreateIndex(
                name: "IX_LocalLibraryVersions_ServerId",
                table: "LocalLibraryVersions",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_RemoteServers_ServerUrl",
                table: "RemoteServers",
                column: "ServerUrl",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "DownloadQueue");

            migrationBuilder.DropTable(
                name: "Inputs");

            migrationBuilder.DropTable(
                name: "LocalConfig");

            migrationBuilder.DropTable(
                name: "LocalLibraryUsage");

            migrationBuilder.DropTable(
                name: "LocalLibraryVersions");

            migrationBuilder.DropTable(
                name: "Calcs");

            migrationBuilder.DropTable(
                name: "LibraryVersions");

            migrationBuilder.DropTable(
                name: "Libraries");

            migrationBuilder.DropTable(
                name: "RemoteServers");
        }
    }
}
