/*
 * Adds a nullable ContainerName column to LibraryVersions on upgrade and drops it on rollback; the
 * attributes bind it to ComputeContext and order it by its timestamped id.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore; 
using Cyredor.Compute.Models;

namespace BriteNor.Migrations
{
    [DbContext(typeof(ComputeContext))]
    [Migration("20250318044916_Add-Container-Name")]
    public partial class AddContainerName : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows take null and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "ContainerName",
                table: "LibraryVersions",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any container names stored after Up ran are lost here.
            migrationBuilder.DropColumn(
                name: "ContainerName",
                table: "LibraryVersions");
        }
    }
}
