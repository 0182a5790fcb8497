using System;
using Cyredor.Compute.Local.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Cyredor.Compute.Local.Models.Migrations
{
    [DbContext(typeof(ComputeLocalContext))]
    [Migration("20220913145238_init-db")]
    public partial class initdb : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "LocalLibraryVersions",
                columns: table => new
                {
                    LocalLibraryVersionId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LocalFilePath = table.Column<string>(type: "TEXT", maxLength: 1024, nullable: false)
                        .Annotation("Relational:ColumnType", "varchar(1024)"),
                    LocalHash = table.Column<string>(type: "TEXT", maxLength: 20000, nullable: false)
                        .Annotation("Relational:ColumnType", "char(20000)"),
                    LibraryVersionId = table.Column<int>(type: "INTEGER", nullable: false),
                    LibraryVersionHash = table.Column<string>(type: "TEXT", maxLength: 20000, nullable: false)
                        .Annotation("Relational:ColumnType", "char(20000)"),
                    LibraryVersionGuid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalLibraryVersions", x => x.LocalLibraryVersionId);
                    table.ForeignKey(
                        name: "FK_LocalLibraryVersions_LibraryVersions_LibraryVersionId_ServerId",
                        columns: x => new { x.LibraryVersionId, x.ServerId },
                        principalTable: "LibraryVersions",
                        principalColumns: new[] { "LibraryVersionId", "ServerId" });
                    table.ForeignKey(
                        name: "FK_LocalLibraryVersions_RemoteServers_ServerId",
                        column: x => x.ServerId,
                        principalTable: "RemoteServers",
                        principalColumn: "ServerId");
                });
        }
    }
}
